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

	public Play (string data = null, string platform = null) {
		Data = data ?? NewData ();
		Environment.SetEnvironmentVariable ("GAME_DATA", Data);
		Environment.SetEnvironmentVariable ("GAME_PLATFORM", platform);
		Console.SetOut (Printed);
		EngineLoop.ResetWorld ();
		Controller.gameModeType = GameModeType.kOffline;
		UnityEngine.Random.InitState (1);
		Host = new GameHost ();
		Host.Start ();
		Host.Changes ();
	}

	/// A fresh saved-data folder, not yet made.
	public static string NewData () {
		return Path.Combine (Path.GetTempPath (), "game-test-" + Guid.NewGuid ().ToString ("N"));
	}

	/// A game started offline and run past the camera intro.
	public static Play Started (string data = null) {
		Play play = new Play (data);
		play.Do ("offline", "wait 3");
		return play;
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

	/// The player's health as the health bar shows it.
	public float Health { get { return Game.uiController.healthSlider.CurrentValue; } }

	public T Find<T> (string name) where T : Component {
		return GameObject.Find (name).GetComponent<T> ();
	}

	/// Moves the player to (x, 0, z) at once, as if it had walked there; returns what the screen showed in the next moment.
	public string PlaceAt (float x, float z, float seconds = 0.1f) {
		Player.transform.position = new Vector3 (x, 0, z);
		return Do ("wait " + seconds.ToString (System.Globalization.CultureInfo.InvariantCulture));
	}

	/// Finds the enemy and stands it that far in front of the player (behind, if negative).
	public Enemy InFront (string name, float distance) {
		Enemy enemy = Find<Enemy> (name);
		enemy.transform.position = Player.transform.position + Player.transform.forward * distance;
		return enemy;
	}

	public void Dispose () {
		Console.SetOut (console);
	}
}
