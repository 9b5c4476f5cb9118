using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IxviVio;
using UnityEngine;
using Xunit;

// The engine stand-in keeps its scene in static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>A fresh engine and data folder for each test; frames are stepped until a result shows.</summary>
	public abstract class EngineTest : IDisposable
	{
		protected readonly string DataFolder = Directory.CreateTempSubdirectory("app-test-").FullName;
		protected readonly List<string> Logs = new List<string>();

		protected EngineTest()
		{
			EngineHost.Reset();
			EngineHost.DataFolder = DataFolder;
			Application.logMessageReceived += OnLog;
		}

		void OnLog(string condition, string stackTrace, LogType type)
		{
			lock (Logs) Logs.Add(type + ": " + condition);
		}

		protected bool Logged(string text)
		{
			lock (Logs) return Logs.Any(l => l.Contains(text));
		}

		protected static void Step(int frames = 1, float deltaTime = 1f / 60)
		{
			for (int i = 0; i < frames; i++) EngineHost.Step(deltaTime);
		}

		protected void StepUntil(Func<bool> condition, double seconds = 15)
		{
			var clock = Stopwatch.StartNew();
			while (!condition())
			{
				if (clock.Elapsed.TotalSeconds > seconds)
					lock (Logs) Assert.Fail("Timed out; log:\n" + string.Join("\n", Logs.TakeLast(30)));
				EngineHost.Step(1f / 60);
				Thread.Sleep(1);
			}
		}

		protected static void StepFor(double seconds)
		{
			var clock = Stopwatch.StartNew();
			while (clock.Elapsed.TotalSeconds < seconds)
			{
				EngineHost.Step(1f / 60);
				Thread.Sleep(5);
			}
		}

		public virtual void Dispose()
		{
			Application.logMessageReceived -= OnLog;
			EngineHost.Reset();
			try { Directory.Delete(DataFolder, true); } catch (IOException) { }
			lock (Logs) Assert.DoesNotContain(Logs, l => l.StartsWith("Exception"));
		}
	}

	/// <summary>An engine test with the backend replacement on a free port of this machine.</summary>
	public abstract class BackendTest : EngineTest
	{
		protected readonly Backend.Server Server;
		protected readonly string Url;

		protected BackendTest()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Server = new Backend.Server(port);
			Server.Start();
			Url = "http://127.0.0.1:" + port + "/";
			ServerProtocol.urlBase = Url;
		}

		public override void Dispose()
		{
			Server.Dispose();
			base.Dispose();
		}
	}

	/// <summary>The player's scene and prefabs, run against the backend replacement.</summary>
	public abstract class AppTest : BackendTest
	{
		protected readonly Player.Commands Commands = new Player.Commands(TextWriter.Null);

		/// <summary>Builds the scene as the player does; PlayerPrefs set before it are seen at start.</summary>
		protected void StartApp()
		{
			Player.Scene.RegisterPrefabs();
			Player.Scene.Build();
			Step();
		}

		protected IxviVioView Top { get { return Commands.TopView(); } }

		/// <summary>Opens a view from the side menu and waits until its lists have loaded.</summary>
		protected T Open<T>(string view) where T : IxviVioView
		{
			SideMenu.Instance.openView(view);
			StepUntil(() => Top is T);
			Step(2);
			StepUntil(() => !ServerProtocol.Instance.loadingBG.activeSelf);
			return (T)Top;
		}

		/// <summary>
		/// Slides the side menu in, then out through openView when a view is named, and waits for
		/// the reload that the open list view starts once the menu has closed.
		/// </summary>
		protected void MenuInAndOut(string view = null)
		{
			SideMenu menu = SideMenu.Instance;
			menu.ShowMenu();
			StepUntil(() => menu.closeButton.gameObject.activeSelf);
			if (view != null) menu.openView(view);
			else menu.HideMenu();
			StepUntil(() => !menu.closeButton.gameObject.activeSelf);
			Step(2);
			StepUntil(() => !ServerProtocol.Instance.loadingBG.activeSelf);
		}

		/// <summary>The text of the named field of each item under a layout, in order.</summary>
		protected static List<string> Texts<T>(Transform layout, Func<T, UnityEngine.UI.Text> field) where T : Component
		{
			return layout.Cast<Transform>().Select(t => t.GetComponent<T>()).Where(i => i != null).Select(i => field(i).text).ToList();
		}
	}
}
