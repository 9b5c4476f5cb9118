/*
 * Sets the backend URL and data folder from environment variables, falling back to defaults,
 * registers prefabs and builds the scene, then steps frames of 1/60 s each. A background thread
 * queues standard-input lines so reading never blocks a frame. Between frames at most one line is
 * taken, echoed and run, and "wait S" holds later lines for S*60 frames while frames keep running.
 * The loop ends on "quit", or once input has closed and the queue is empty.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Player {
	/// <summary>
	/// Runs the app as Unity would: settings, prefabs, the scene, then frames at about 60 a second,
	/// with one typed command from standard input run between frames.
	/// </summary>
	static class Program {
		static void Main() {
			string url = Environment.GetEnvironmentVariable("APP_BACKEND_URL");
			if (string.IsNullOrEmpty(url)) url = "http://127.0.0.1:5080/";
			ServerProtocol.urlBase = url.EndsWith("/") ? url : url + "/";
			string data = Environment.GetEnvironmentVariable("APP_DATA_DIR");
			EngineHost.DataFolder = !string.IsNullOrEmpty(data) ? data
				: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "community-app-player");
			Scene.RegisterPrefabs();
			Scene.Build();

			var lines = new BlockingCollection<string>();
			var reader = new Thread(() => {
				string line;
				while ((line = Console.ReadLine()) != null) lines.Add(line);
				lines.CompleteAdding();
			});
			reader.IsBackground = true;
			reader.Start();

			Commands commands = new Commands(Console.Out);
			Stopwatch clock = Stopwatch.StartNew();
			long frame = 0, waitUntil = 0;
			while (true) {
				EngineHost.Step(1 / 60f);
				frame++;
				// Frame f is due at f*1000/60 ms of wall time. At frame 60 with 950 ms gone it
				// sleeps 50 ms; when running behind it skips sleeping so frames catch up.
				int ahead = (int)(frame * 1000 / 60 - clock.ElapsedMilliseconds);
				if (ahead > 0) Thread.Sleep(ahead);
				if (frame < waitUntil) continue;
				string command;
				if (!lines.TryTake(out command)) {
					if (lines.IsCompleted) break;
					continue;
				}
				Console.WriteLine("> " + command);
				string[] words = command.Trim().Split(' ');
				float seconds;
				if (words[0] == "quit") break;
				if (words[0] != "wait") commands.Run(command);
				else if (words.Length > 1 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) waitUntil = frame + (long)(seconds * 60);
				else Console.WriteLine("usage: wait SECONDS");
			}
		}
	}
}
