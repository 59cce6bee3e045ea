// Stand-in for the game's server and data server: console entry point (port from GAME_SERVER_PORT or the first argument, default 18080).
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			string p = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
			int port = int.TryParse(p, out int n) ? n : 18080;
			var server = Server.Start(port, null);
			var done = new ManualResetEvent(false);
			using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.Set(); });
			using var stop = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; done.Set(); });
			done.WaitOne();
			server.Stop();
		}
	}
}
