using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

/// <summary>
/// One game, started as the host starts it, in a fresh saved-data folder; the game's printed lines are kept.
/// </summary>
public class Play : IDisposable {
	public GameHost Host;
	public string Data;
	public StringWriter Printed = new StringWriter ();
	TextWriter console = Console.Out;

	public Play (string data = null, string platform = null, int seed = 1) {
		Data = data ?? Path.Combine (Path.GetTempPath (), "game-test-" + Guid.NewGuid ().ToString ("N"));
		Environment.SetEnvironmentVariable ("GAME_DATA", Data);
		Environment.SetEnvironmentVariable ("GAME_PLATFORM", platform);
		Console.SetOut (Printed);
		EngineLoop.ResetWorld ();
		Controller.gameModeType = GameModeType.kOffline;
		UnityEngine.Random.InitState (seed);
		Host = new GameHost ();
		Host.Start ();
		Host.Changes ();
	}

	public string Do (params string[] commands) {
		string screen = "";
		foreach (string command in commands) {
			screen += Host.Execute (command);
		}
		return screen;
	}

	public GameController Game { get { return GameController.SharedController (); } }

	public KTPlayer Player { get { return Game.player; } }

	public T Find<T> (string name) where T : Component {
		return GameObject.Find (name).GetComponent<T> ();
	}

	/// Moves the player to a place at once, as if it had walked there.
	public void PlaceAt (Vector3 position) {
		Player.transform.position = position;
		Host.Execute ("wait 0.1");
	}

	public void Dispose () {
		Console.SetOut (console);
	}
}
