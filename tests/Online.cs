using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Two games through the server stand-in on a free loopback port: the test's own game (Play) and a
/// second one, a host process fed typed commands. Waits are bounded; Dispose kills both processes.
/// </summary>
public class Online : IDisposable {
	public Play Play;
	/// The texts the test's match-maker popup showed, in order.
	public List<string> Statuses = new List<string> ();
	readonly Process server, host;
	readonly List<string> serverLines = new List<string> (), hostLines = new List<string> ();
	int read, marks;

	public Online (int roomSize = 2, string hostData = null) {
		TcpListener probe = new TcpListener (IPAddress.Loopback, 0);
		probe.Start ();
		string port = ((IPEndPoint)probe.LocalEndpoint).Port.ToString ();
		probe.Stop ();
		server = Run ("PhotonServer.dll", port, serverLines, null);
		Wait (() => { lock (serverLines) return serverLines.Any (l => l.Contains ("listening")); }, 10, "server start");
		hostData = hostData ?? Play.NewData ();
		host = Run ("Host.dll", "", hostLines, new Dictionary<string, string> { ["GAME_DATA"] = hostData, ["PHOTON_PORT"] = port, ["ROOM_SIZE"] = roomSize.ToString () });
		Environment.SetEnvironmentVariable ("PHOTON_PORT", port);
		Environment.SetEnvironmentVariable ("ROOM_SIZE", roomSize.ToString ());
		Play = new Play ();
	}

	/// Starts dotnet on a program beside the tests, with extra environment; each printed line is added to lines.
	public static Process Run (string dll, string args, List<string> lines, Dictionary<string, string> env) {
		ProcessStartInfo info = new ProcessStartInfo ("dotnet", Path.Combine (AppContext.BaseDirectory, dll) + " " + args) {
			RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
		};
		foreach (var kv in env ?? new Dictionary<string, string> ()) info.Environment[kv.Key] = kv.Value;
		Process p = Process.Start (info);
		p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add (e.Data); };
		p.BeginOutputReadLine ();
		return p;
	}

	static void Wait (Func<bool> done, double seconds, string what) {
		Stopwatch watch = Stopwatch.StartNew ();
		while (!done ()) {
			if (watch.Elapsed.TotalSeconds > seconds) throw new TimeoutException ("timed out waiting for " + what);
			Thread.Sleep (5);
		}
	}

	/// Types the commands into the host; returns what it printed for them.
	public string Send (params string[] commands) {
		foreach (string c in commands.Append ("wait 0")) host.StandardInput.WriteLine (c);
		int mark = ++marks, end = 0;
		Wait (() => { lock (hostLines) { end = Enumerable.Range (0, hostLines.Count).Where (i => hostLines[i] == "> wait 0").Skip (mark - 1).FirstOrDefault (-1); } return end >= 0; }, 30, "host: " + string.Join (", ", commands));
		lock (hostLines) {
			string said = string.Join ("\n", hostLines.Skip (read).Take (end - read));
			read = end + 1;
			return said;
		}
	}

	/// Lets the host run until it has printed the text (said: what it printed before); returns all it printed.
	public string Expect (string text, string said = "", double seconds = 10) {
		Stopwatch watch = Stopwatch.StartNew ();
		while (!said.Contains (text)) {
			Assert.True (watch.Elapsed.TotalSeconds < seconds, "host never printed " + text + ":\n" + said);
			said += Send ("wait 0.1") + "\n";
		}
		return said;
	}

	/// Runs the test's game frame by frame until done, noting each popup text.
	public void Until (Func<bool> done, double seconds = 10) {
		Stopwatch watch = Stopwatch.StartNew ();
		MatchMakerPopup popup = Popup;
		while (true) {
			if (popup.IsVisible () && Statuses.LastOrDefault () != popup.statusText.text) Statuses.Add (popup.statusText.text);
			if (done ()) return;
			Assert.True (watch.Elapsed.TotalSeconds < seconds, "timed out; popup texts: " + string.Join (" | ", Statuses));
			EngineLoop.Step ();
			Thread.Sleep (1);
		}
	}

	/// Runs both games for that much game time, in turns of 0.1 s; returns what the host printed.
	public string Both (double seconds) {
		string said = "";
		for (int i = 0; i < (int)Math.Round (seconds * 10); i++) {
			Play.Do ("wait 0.1");
			said += Send ("wait 0.1") + "\n";
		}
		return said;
	}

	/// Both join (the test's game first, as the master client, unless hostFirst) and run past the camera intro. Returns what the host printed.
	public string Join (bool enemies = false, bool hostFirst = false) {
		if (!enemies) UnityEngine.Object.Destroy (Play.Game.GetComponent<NetworkEnemyGenerator> ());
		string said = hostFirst ? Expect ("Waiting for 1 more Player!", Send ("online")) : "";
		Play.Do ("online");
		Until (() => PhotonNetwork.room != null);
		said = Expect ("panel GameUI: shown", hostFirst ? said : Send ("online"));
		Until (() => Others.Length > 0);
		Play.Do ("wait 3");
		said = Expect ("Player(Clone)/NameText", said) + Send ("wait 3");
		Play.Do ("wait 0.1");
		return said;
	}

	/// The test's match-maker popup.
	public MatchMakerPopup Popup { get { return Play.Game.GetComponent<PhotonMatchMaker> ().matchMakerPopup; } }

	/// The other players' copies in the test's game.
	public KTPlayer[] Others { get { return UnityEngine.Object.FindObjectsOfType<KTPlayer> ().Where (p => p != Play.Player && p.GetComponent<PhotonView> ()).ToArray (); } }

	public int OtherId { get { return PhotonNetwork.playerList.First (p => !p.IsLocal).ID; } }

	public void Dispose () {
		foreach (Process p in new[] { host, server }) {
			try { p.Kill (true); p.WaitForExit (5000); } catch (Exception) { }
			p.Dispose ();
		}
		Play.Dispose ();
		Environment.SetEnvironmentVariable ("PHOTON_PORT", null);
		Environment.SetEnvironmentVariable ("ROOM_SIZE", null);
	}
}
