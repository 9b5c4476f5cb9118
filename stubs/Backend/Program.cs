// Stands in for the app's backend server: serves it on 127.0.0.1 until the process is stopped.
using System;
using System.Threading;

namespace Backend
{
	static class Program
	{
		static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
			using (Server server = new Server(port))
			{
				server.Start();
				Console.WriteLine("Backend listening on http://127.0.0.1:" + port + "/");
				Thread.Sleep(Timeout.Infinite);
			}
		}
	}
}
