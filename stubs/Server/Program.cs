// Stand-in for the game's own server application: starts GameServer on loopback and runs it
// until Ctrl+C or SIGTERM.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Server
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 5055;
			if (args.Length > 0 && (!int.TryParse(args[0], out port) || port < 0 || port > 65535)) {
				Console.Error.WriteLine("usage: Server [port]   (default 5055)");
				return 2;
			}

			GameServer server = new GameServer(port);
			server.Start();
			Console.WriteLine("Game server stand-in listening on 127.0.0.1:" + server.Port + ". Ctrl+C stops it.");

			ManualResetEventSlim stop = new ManualResetEventSlim();
			using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); }))
			using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); })) {
				stop.Wait();
			}
			server.Stop();
			return 0;
		}
	}
}
