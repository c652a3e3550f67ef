/*
 * Runs the game without a screen and turns typed commands into the calls a touch or button would
 * make. Start reads settings from environment variables, builds the prefabs, registers the scene
 * builder and loads the scene. Execute dispatches one command, then steps frames. Frames collects
 * newly started sounds and blinking message texts, and Changes compares a fresh Snapshot with the
 * previous one. The shown, playing, sounds and flashes fields carry this state from call to call,
 * so Start must run before Execute, and only Changes empties the collected sounds and flashes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EnergyBarToolkit;
using Object = UnityEngine.Object;

namespace Host {
	/// <summary>
	/// Does the engine's part: settings from the environment, the scene and prefabs, frames, and each
	/// typed command turned into the touch the player would make. Execute returns what changed on screen.
	/// </summary>
	public class GameHost {
		/// <summary>
		/// Returned as the whole answer when the first word matches no command; no frames run in
		/// that case.
		/// </summary>
		const string Usage = "commands: offline | online | move X Y | stop | attack | jump | invincible | lightning | fireball | frostball | eat | drink | stopdrink | help | fly | land | port | menu | resume | map | restart | home | upgrades | edit | closeedit | adventure | buy PRODUCT | restore | volume MUSIC SFX | chat | say TEXT | closechat | leave | close | share TEXT | pause | unpause | wait SECONDS | quit";

		/// <summary>
		/// Set at the end of every Frames call from the engine loop's quit flag; the reading loop
		/// in Program stops on it.
		/// </summary>
		public bool Quit;
		/// <summary>
		/// The previous Snapshot, keyed by kind and name (for example "bar WaterSlider"). Changes
		/// reports only entries that are new, changed or gone since then.
		/// </summary>
		Dictionary<string, string> shown = new Dictionary<string, string> ();
		/// <summary>
		/// Source and clip pairs playing at the end of the last stepped frame. A pair missing from
		/// this set counts as a sound that has just started, so a source that switches clips is
		/// reported again.
		/// </summary>
		HashSet<(AudioSource, AudioClip)> playing = new HashSet<(AudioSource, AudioClip)> ();
		/// <summary>
		/// Filled frame by frame in Frames and emptied only in Changes, so they cover everything
		/// since the last report.
		/// </summary>
		List<string> sounds = new List<string> (), flashes = new List<string> ();
		/// <summary>
		/// Whether OnBeginDrag has been sent to the joystick; stop clears it so the next move
		/// begins a new drag.
		/// </summary>
		bool dragging;

		/// <summary>
		/// An empty variable counts as unset, so GAME_DATA="" still gives the fallback.
		/// </summary>
		static string Env (string name, string fallback) {
			string v = Environment.GetEnvironmentVariable (name);
			return string.IsNullOrEmpty (v) ? fallback : v;
		}

		/// <summary>
		/// The order matters. The data path is set before anything can read saves. Layer names come
		/// before any use of Parts.L. Prefabs come before the scene, which loads them through
		/// Resources and points at Prefabs.MapIcon.
		/// </summary>
		public void Start () {
			Application.persistentDataPath = Path.GetFullPath (Env ("GAME_DATA", "./gamedata"));
			Directory.CreateDirectory (Application.persistentDataPath);
			// The name is parsed without regard to case; an unknown name throws and stops Start.
			Application.platform = (RuntimePlatform)Enum.Parse (typeof(RuntimePlatform), Env ("GAME_PLATFORM", "LinuxPlayer"), true);
			PhotonNetwork.PhotonServerSettings.ServerAddress = Env ("PHOTON_HOST", "127.0.0.1");
			// A non-numeric port or room size throws FormatException here, before any scene
			// exists.
			PhotonNetwork.PhotonServerSettings.ServerPort = int.Parse (Env ("PHOTON_PORT", "5055"));
			int roomSize = int.Parse (Env ("ROOM_SIZE", "2"));
			LayerMask.SetLayerNames (Parts.Layers);
			Prefabs.Make ();
			// Both scene names run the same builder, so loading the menu scene builds the full
			// game scene again, with the room size captured here.
			SceneManager.AddScene (Scene.Name, () => Scene.Make (roomSize));
			SceneManager.AddScene ("MenuScene", () => Scene.Make (roomSize));
			// The tracker keeps itself across scene loads, so it is added once a run.
			new GameObject ("FBTracker").AddComponent<FBTracker> ();
			SceneManager.LoadScene (Scene.Name);
			// These frames let the new scene's components start up before the first Changes call
			// prints the opening screen.
			Frames (60);
		}

		/// Runs one typed command, a couple of frames, and returns what changed on screen since the last call.
		public string Execute (string line) {
			// Splits into at most two parts, the command and the rest. For example "say hello
			// there" gives ["say", "hello there"], and "  move 1 -0.5 " gives ["move", "1 -0.5"].
			string[] words = (line ?? "").Trim ().Split (new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			// A blank line steps no frames and only reports what has changed since the last call.
			if (words.Length == 0) return Changes ();
			string arg = words.Length > 1 ? words[1].Trim () : "";
			// Before a scene is up, gc is null, so ui and player are null too. A command that uses
			// them then throws, and the catch below logs the error.
			GameController gc = GameController.SharedController ();
			UIController ui = gc ? gc.uiController : null;
			KTPlayer player = gc ? gc.player : null;
			try {
				switch (words[0].ToLowerInvariant ()) {
				case "offline": ui.PlayOfflinePressed (); break;
				case "online": ui.PlayOnlinePressed (); break;
				case "move": Drag (gc.joystick, arg); break;
				case "stop": gc.joystick.OnEndDrag (null); dragging = false; break;
				case "attack": player.Attack (); break;
				case "jump": player.Jump (); break;
				case "invincible": player.MagicInvincible (); break;
				case "lightning": player.MagicLightening (); break;
				case "fireball": player.MagicFireball (); break;
				case "frostball": player.MagicFrostBall (); break;
				case "eat": player.Eat (); break;
				case "drink": player.Drink (); break;
				case "stopdrink": player.StopDrinking (); break;
				case "help": gc.AskForHelp (); break;
				case "fly": gc.StartFly (); break;
				case "land": gc.EndFly (); break;
				case "port": gc.PortPressed (); break;
				case "menu": gc.MenuPressed (); break;
				case "resume": ui.ResumePressed (); break;
				case "map": gc.MapPressed (); break;
				case "restart": gc.RestartPressed (); break;
				case "home": gc.HomePressed (); break;
				case "upgrades": gc.UpgradesPressed (); break;
				case "edit": gc.ShowEditScreen (); break;
				case "closeedit": gc.HideEditScreen (); break;
				case "adventure": gc.AdventuresPlayClicked (); break;
				// A product name without a dot gets the game's fixed product-id prefix, so "buy x"
				// buys the prefix followed by "x". A name with a dot is passed through unchanged.
				case "buy": KTInApp.SharedController ().PurchaseProduct (arg.Contains (".") ? arg : "com.quatalin.owl.multiplayer." + arg); break;
				case "restore": KTInApp.SharedController ().RestorePurchases (); break;
				case "volume":
					// Needs two numbers. With only one, v[1] throws IndexOutOfRangeException and
					// nothing is persisted, because the catch skips the rest.
					string[] v = arg.Split (' ', StringSplitOptions.RemoveEmptyEntries);
					ui.musicSlider.value = Num (v[0]);
					ui.sfxSlider.value = Num (v[1]);
					ui.PersistSoundValues ();
					break;
				case "chat": ui.ChatPressed (); break;
				case "say": Say (ui.chatPanel, arg); break;
				case "closechat": ui.chatPanel.CloseButtonPressed (); break;
				case "leave": Popup (gc).OnLeavePressed (); break;
				case "close": Popup (gc).OnClosePressed (); break;
				case "share": Share (arg); break;
				case "pause": EngineLoop.SendApplicationPause (true); break;
				case "unpause": EngineLoop.SendApplicationPause (false); break;
				// Converts seconds to a frame count by dividing by the frame time and rounding.
				// For example 0.5 s at a frame time of 0.1 gives 5 frames; the usual two frames
				// below follow as well.
				case "wait": Frames ((int)Math.Round (Num (arg) / EngineLoop.FrameTime)); break;
				// Quitting goes through the Escape key like a player's press. Quit only turns true
				// if the game then asks the engine loop to quit.
				case "quit": Input.PressKey (KeyCode.Escape); break;
				default: return Usage + "\n";
				}
			} catch (Exception e) {
				// A bad argument, or a touch the game cannot take now: reported as the engine reports exceptions.
				Debug.LogException (e);
			}
			// Two frames after every command, failed ones included, so the command's effects can
			// show up in the report.
			Frames (2);
			return Changes ();
		}

		/// <summary>
		/// Uses the invariant culture so "0.5" parses whatever the machine's locale; bad text
		/// throws FormatException, which Execute's catch logs.
		/// </summary>
		static float Num (string s) { return float.Parse (s, CultureInfo.InvariantCulture); }

		/// <summary>
		/// The popup is reached through the PhotonMatchMaker component that sits on the
		/// GameController's object.
		/// </summary>
		static MatchMakerPopup Popup (GameController gc) { return gc.GetComponent<PhotonMatchMaker> ().matchMakerPopup; }

		/// The joystick dragged to its centre plus (X, Y) radii.
		void Drag (UIJoystick joystick, string arg) {
			string[] xy = arg.Split (' ', StringSplitOptions.RemoveEmptyEntries);
			Vector2 centre = new Vector2 (joystick.transform.position.x, joystick.transform.position.y);
			// The pointer lands at centre + (X, Y) × radius. With the joystick at (150, 150) and a
			// radius of 50, "move 1 0" puts it at (200, 150).
			PointerEventData e = new PointerEventData (null) { position = centre + new Vector2 (Num (xy[0]), Num (xy[1])) * joystick.radius };
			// Only the first move of a drag sends OnBeginDrag; later moves just drag on until
			// "stop".
			if (!dragging) joystick.OnBeginDrag (e);
			joystick.OnDrag (e);
			dragging = true;
		}

		/// Types the text into the chat field, ends editing and presses send, as a person would.
		static void Say (ChatUIPanel panel, string text) {
			// Written to the console rather than returned, so it appears outside the Changes
			// report.
			if (!panel.gameObject.activeInHierarchy) { Console.WriteLine ("(the chat panel is closed: type chat first)"); return; }
			panel.inputField.text = text;
			// The panel's own handlers are called in typing order, value change then editing end.
			// Send is pressed only if they left the send button interactable; it starts not
			// interactable.
			panel.OnInputFieldValueChanged (text);
			panel.OnInputFieldEditingEnd (panel.inputField.text);
			if (panel.sendButton.interactable) panel.SendButtonPressed ();
		}

		static void Share (string text) {
			ShareController share = ShareController.SharedController ();
			// The callback's result goes straight to the console, not into the change report.
			share.SharingCompleteCallback = done => Console.WriteLine ("SharingCompleteCallback(" + done + ")");
			// No renderer draws a screenshot: a blank placeholder image of 64 by 64 pixels (RGBA).
			share.ShowView (text, new byte[64 * 64 * 4], 64, 64);
		}

		/// Runs frames, noting every sound that starts meanwhile; ends early once the game quits.
		void Frames (int count) {
			// Stops as soon as the game asks to quit, so a long wait does not step frames past the
			// end.
			for (int i = 0; i < count && !EngineLoop.QuitRequested; i++) {
				EngineLoop.Step ();
				HashSet<(AudioSource, AudioClip)> now = new HashSet<(AudioSource, AudioClip)> (Object.FindObjectsOfType<AudioSource> ().Where (s => s.isPlaying).Select (s => (s, s.clip)));
				// Each new pair is noted as, for example, "clipName (loop) vol 0.8". A sound that
				// starts and stops between two steps is never seen.
				foreach ((AudioSource s, AudioClip c) in now) if (!playing.Contains ((s, c))) sounds.Add (c.name + (s.loop ? " (loop)" : "") + " vol " + F (s.volume));
				playing = now;
				// Messages blink on and off: each text shown meanwhile is noted, not only the last frame's.
				GameController gc = GameController.SharedController ();
				// Only the message and help texts are watched between frames. A line is kept once,
				// however many frames showed it.
				if (gc) foreach (Text t in new[] { gc.uiController.messageText, gc.uiController.helpText }) {
					// t.name matches the Snapshot key for these two texts because both sit
					// directly under the canvas, which PathOf leaves out.
					string flash = "text " + t.name + ": " + Quote (t.text);
					if (t.gameObject.activeInHierarchy && !flashes.Contains (flash)) flashes.Add (flash);
				}
			}
			Quit = EngineLoop.QuitRequested;
		}

		#region Screen
		/// What the screen shows that changed since the last call: texts, bars, panels, player, enemies, map, sounds.
		public string Changes () {
			Dictionary<string, string> now = Snapshot ();
			StringBuilder sb = new StringBuilder ();
			// Identical sound lines are merged with a count; three starts of the same clip print
			// once with " x3".
			foreach (var s in sounds.GroupBy (x => x)) sb.Append ("sound: " + s.Key + (s.Count () > 1 ? " x" + s.Count () : "") + "\n");
			// A flash is printed only if the final screen does not hold the same line. If it does,
			// the diff below reports it when it is new, and an unchanged line stays quiet.
			foreach (string f in flashes) if (!now.Any (kv => kv.Key + ": " + kv.Value == f)) sb.Append (f + "\n");
			sounds.Clear ();
			flashes.Clear ();
			foreach (var kv in now) if (!shown.TryGetValue (kv.Key, out string old) || old != kv.Value) sb.Append (kv.Key + ": " + kv.Value + "\n");
			// Keys that disappeared print "hidden" for panels and "-" for everything else.
			foreach (var kv in shown) if (!now.ContainsKey (kv.Key)) sb.Append (kv.Key + ": " + (kv.Key.StartsWith ("panel") ? "hidden" : "-") + "\n");
			shown = now;
			return sb.ToString ();
		}

		Dictionary<string, string> Snapshot () {
			Dictionary<string, string> s = new Dictionary<string, string> ();
			GameController gc = GameController.SharedController ();
			// No GameController yet gives an empty snapshot. Changes then reports each earlier
			// entry as gone.
			if (!gc) return s;
			UIController ui = gc.uiController;
			MatchMakerPopup popup = Popup (gc);
			// Only active objects get an entry; an inactive one is absent, and Changes turns that
			// absence into "hidden".
			foreach (GameObject p in new[] { gc.menuUI, gc.gameUI, ui.gameOverItems, gc.fullMiniMap, ui.chatPanel.gameObject, popup.gameObject,
				ui.eatButton, ui.chatButton, ui.chatPanel.counterParentObj, gc.removeAdsButtonRectTransform.gameObject, gc.cutSceneCamera.gameObject })
				if (p.activeInHierarchy) s["panel " + p.name] = "shown";
			if (gc.gameUI.activeInHierarchy) {
				// The two buttons are reported only while the game UI is active, so both vanish
				// from the report when it closes.
				s["button CallButton"] = ui.callButton.interactable ? "enabled" : "disabled";
				s["button QuitButton"] = ui.gameQuitButton.interactable ? "enabled" : "disabled";
			}
			foreach (Text t in Object.FindObjectsOfType<Text> ())
				if (t.GetComponentInParent<bl_IconItem> () == null) s["text " + PathOf (t.transform)] = Quote (t.text);
			if (ui.healthSlider.gameObject.activeInHierarchy) s["bar HealthSlider"] = F (ui.healthSlider.CurrentValue) + "/" + F (ui.healthSlider.MaxValue);
			foreach (Slider sl in Object.FindObjectsOfType<Slider> ()) s["bar " + sl.name] = F (sl.value) + "/" + F (sl.maxValue);
			foreach (EnergyBar b in Object.FindObjectsOfType<EnergyBar> ()) {
				FilledRendererUGUI r = b.GetComponent<FilledRendererUGUI> ();
				// Every bar object is named HealthBar, so the parent's path is used as the key,
				// for example "bar Nests/Nest[0]". The colour is added only when a
				// FilledRendererUGUI is present.
				s["bar " + PathOf (b.transform.parent)] = b.valueCurrent + "/" + b.valueMax + (r ? " " + ColourName (r.spriteBarColor) : "");
			}
			if (gc.isGameStarted && gc.player) {
				Transform p = gc.player.transform;
				// Position is shown to one decimal and heading as a whole-degree y angle. The
				// state name loses its first seven characters and is lower-cased. "flying at" is
				// added only while the model sits more than 0.05 above the body.
				s["player"] = "(" + F (p.position.x) + ", " + F (p.position.y) + ", " + F (p.position.z) + ") heading " + Mathf.RoundToInt (p.eulerAngles.y) + " " + gc.player.State.ToString ().Substring (7).ToLowerInvariant ()
					+ (gc.player.model && gc.player.model.transform.localPosition.y > 0.05f ? " flying at " + F (gc.player.model.transform.localPosition.y) : "");
				Enemy[] enemies = Object.FindObjectsOfType<Enemy> ();
				if (enemies.Length > 0) {
					// Orders by distance to the player and takes the first, so a tie goes to
					// whichever came first from FindObjectsOfType.
					Enemy near = enemies.OrderBy (e => Vector3.Distance (e.transform.position, p.position)).First ();
					// Enemies are counted by state. The regex strips a leading "kEnemy" or
					// "kEnemey", so a state named kEnemyRun would be counted as "run".
					s["enemies"] = string.Join (", ", enemies.GroupBy (e => Regex.Replace (e.State.ToString (), "^kEneme?y", "").ToLowerInvariant ()).Select (g => g.Count () + " " + g.Key))
						+ "; nearest " + PathOf (near.transform) + " at " + F (Vector3.Distance (near.transform.position, p.position));
				}
			}
			if (gc.fullMiniMap.activeInHierarchy) {
				FullScreenMap map = gc.fullMiniMap.GetComponent<FullScreenMap> ();
				// Counts every child of the icon parent. The player marker's anchored position and
				// z turn are added only while the marker is active itself.
				s["map"] = map.iconsParent.childCount + " icons" + (map.playerIconRect.gameObject.activeSelf ? ", player marker at " + F (map.playerIconRect.anchoredPosition.x) + "," + F (map.playerIconRect.anchoredPosition.y) + " turned " + Mathf.RoundToInt (map.playerIconRect.eulerAngles.z) : "");
			}
			return s;
		}

		/// <summary>
		/// Removes rich-text tags and turns line breaks into spaces: "&lt;b&gt;Hi&lt;/b&gt;\nthere"
		/// becomes "\"Hi there\"". A null text gives "\"\"".
		/// </summary>
		static string Quote (string text) { return "\"" + Regex.Replace (text ?? "", "<[^>]*>", "").Replace ("\n", " ") + "\""; }

		/// <summary>
		/// Shows at most one decimal with a dot: 3.14 gives "3.1" and 2 gives "2".
		/// </summary>
		static string F (float f) { return f.ToString ("0.#", CultureInfo.InvariantCulture); }

		/// <summary>
		/// Colours are compared exactly; any colour other than the three named ones reads "white".
		/// </summary>
		static string ColourName (Color c) { return c == Color.red ? "red" : c == Color.yellow ? "yellow" : c == Color.green ? "green" : "white"; }

		/// The object's path from its root (the canvas left out), with a sibling index where names repeat.
		static string PathOf (Transform t) {
			List<string> parts = new List<string> ();
			// Stops at a root object named Canvas, so UI paths start below the canvas. Other roots
			// stay in the path.
			for (; t != null && !(t.parent == null && t.name == "Canvas"); t = t.parent) {
				string n = t.name;
				Transform p = t.parent, self = t;
				// The index is the position among all siblings, not among the same-named ones. The
				// four nests read "Nests/Nest[0]" to "Nests/Nest[3]".
				if (p != null && Enumerable.Range (0, p.childCount).Count (i => p.GetChild (i).name == n) > 1) n += "[" + Enumerable.Range (0, p.childCount).First (i => p.GetChild (i) == self) + "]";
				parts.Insert (0, n);
			}
			return string.Join ("/", parts);
		}
		#endregion Screen
	}
}
