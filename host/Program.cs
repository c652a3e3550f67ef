using System;

namespace Host {
	/// <summary>
	/// Starts the game, then reads one command per line from standard input and prints what changed.
	/// </summary>
	static class Program {
		static void Main () {
			GameHost host = new GameHost ();
			host.Start ();
			Console.Write (host.Changes ());
			string line;
			while (!host.Quit && (line = Console.ReadLine ()) != null) {
				if (line.Trim ().Length == 0) continue;
				// Piped input is echoed so that each command's answer can be told apart.
				if (Console.IsInputRedirected) Console.WriteLine ("> " + line.Trim ());
				Console.Write (host.Execute (line));
			}
		}
	}
}
