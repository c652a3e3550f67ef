/*
 * Runs the test's own game against a host process through Online and checks both sides: the test's
 * game by its state and popup statuses, the host by the text it prints. Join connects both and
 * passes the intro. HostSaved and Saved seed names, strength and looks so the two players can be
 * told apart. Until waits on the test's game and Expect waits on the host, because each side only
 * sees the other's actions after the network carries them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Online play between the test's game and a host process through the server stand-in,
/// and the rules it rests on.
/// </summary>
public class OnlineTests {

	[Fact]
	public void BothFindTheRoomStartAtDistinctSpawnPointsAndTheRoomCloses () {
		using (Online online = new Online ()) {
			online.Play.Game.uiController.PlayOnlinePressed ();
			// Statuses keeps each distinct popup text. The first is one of two connecting texts.
			// From Finding Games on, the order is fixed, because the test's game arrives first and
			// creates the room.
			online.Until (() => online.Statuses.Contains ("Joined Game. Waiting for 1 more Player!"));
			Assert.Contains (online.Statuses[0], new[] { "Connecting to Server...", "Joining Lobby..." });
			Assert.Equal (new[] { "Finding Games...", "Creating new Room...", "Joined Game. Waiting for 1 more Player!" }, online.Statuses.SkipWhile (s => s != "Finding Games..."));
			string host = online.Expect ("player:", online.Send ("online"));
			Assert.Contains ("panel GameUI: shown", host);
			// The host spawns at (8, 0, 0) and the test's player at the origin. Once the room is
			// full, it is closed.
			Assert.Contains ("player: (8, 0, 0)", host);
			online.Until (() => online.Others.Length == 1);
			Assert.Equal (Vector3.zero, online.Play.Player.transform.position);
			Assert.False (PhotonNetwork.room.IsOpen);
		}
	}

	[Fact]
	public void ABiggerRoomCountsDownAndStartsWithWhoeverIsThereWhileCloseAndLeaveLeave () {
		using (Online online = new Online (3)) {
			online.Expect ("Joined Game. Waiting for 2 more Players!", online.Send ("online"));
			MatchMakerPopup popup = online.Popup;
			// In a room of 3, the test's game joins the waiting host and sees the 14-second
			// countdown. Leave and close each take it out of the room, so the host goes back to
			// waiting for 2 and clears its timer. The empty string stays in the room.
			foreach (string button in new[] { "leave", "close", "" }) {
				online.Play.Do ("online");
				online.Until (() => PhotonNetwork.room != null && popup.timerText.gameObject.activeSelf);
				online.Play.Do ("wait 0.1");
				Assert.Equal ("Joined Game. Waiting for 1 more Player!", popup.statusText.text);
				Assert.Equal ("Starting Game in 0:14", popup.timerText.text);
				online.Expect ("Waiting for 1 more Player!");
				if (button == "") break;
				online.Play.Do (button);
				Assert.Null (PhotonNetwork.room);
				string host = online.Expect ("Waiting for 2 more Players!");
				Assert.Contains ("TimerText: -", host);
			}
			// After 15 s, the game starts with just the 2 players present, and the room is closed.
			Assert.Contains ("panel GameUI: shown", online.Send ("wait 15"));
			online.Play.Do ("wait 15");
			Assert.True (online.Play.Game.isGameStarted);
			Assert.Equal (2, PhotonNetwork.room.PlayerCount);
			Assert.False (PhotonNetwork.room.IsOpen);
		}
	}

	/// Saves a name, strength and look (skin and tattoo) in the running game's data.
	static void Saved (string name, int strength, int look) {
		KTPlayerPrefs.SetString ("UserName", name);
		KTPlayerPrefs.SetInt ("Strength", strength);
		KTPlayerPrefs.SetInt ("StrengthSaved", 1);
		// Skin and tattoo share the index, so a look of 1 gives skin1 and tattoo1.
		KTPlayerPrefs.SetInt ("TextureIndex0", look);
		KTPlayerPrefs.SetInt ("TatooIndex0", look);
	}

	/// A pair whose host game starts from saved data with that name, strength and look.
	static Online HostSaved (string name, int strength, int look) {
		string data = Play.NewData ();
		// The short Play writes into data and is disposed before the host starts on it.
		using (new Play (data)) Saved (name, strength, look);
		return new Online (hostData: data);
	}

	[Fact]
	public void EachPlayerAppearsWithItsLookAndTheMasterSpawnsEnemiesAtFreePlaces () {
		using (Online online = HostSaved ("Bea", 150, 1)) {
			Saved ("Ann", 120, 0);
			// Join(true) keeps the NetworkEnemyGenerator so that enemies spawn.
			string host = online.Join (true) + online.Send ("wait 0.1");
			KTPlayer me = online.Play.Player, other = online.Others.Single ();
			// The test's own strength of 120 sets its max health. Its own name is hidden and it
			// has no NetworkHealth, while the other player shows Bea and a maximum of 150.
			Assert.Equal (120f, online.Play.Game.uiController.healthSlider.MaxValue);
			Assert.False (me.GetComponent<NetworkCharacter> ().nameText.gameObject.activeSelf);
			Assert.Null (me.GetComponent<NetworkHealth> ());
			Assert.Equal ("Bea", other.GetComponent<NetworkCharacter> ().nameText.text);
			Assert.Equal (150, other.GetComponent<NetworkHealth> ().energyBar.valueMax);
			string[] Look (KTPlayer p) { return p.model.GetComponent<Renderer> ().materials.Select (m => m.name).ToArray (); }
			// Own skin0 and tattoo0, followed by the host's skin1 and tattoo1.
			Assert.Equal (new[] { "skin0", "tattoo0", "skin1", "tattoo1" }, Look (me).Concat (Look (other)));
			Assert.False (other.isControllable);
			Assert.Contains ("bar Giant_2(Clone): 400/400", host);
			Assert.Contains ("text Player(Clone)/NameText: \"Ann\"", host);
			Assert.Contains ("bar Player(Clone): 120/120", host);
			Assert.DoesNotContain ("failed", host);

			// Free places are active surprise objects with SurpriseObject disabled. Each one
			// expects an Eagle if its name contains Nest, else a Wolf, plus one Giant per spawn
			// point numbered from 1. Each expectation must match exactly one enemy within 10
			// units.
			Transform[] places = online.Play.Game.surpriseObjectController.transform.Cast<Transform> ().Where (m => m.gameObject.activeSelf && !m.GetComponent<SurpriseObject> ().enabled).ToArray ();
			Transform[] giants = online.Play.Game.GetComponent<NetworkEnemyGenerator> ().giantSpawnPoints;
			var expected = places.Select (p => (p.position, p.name.Contains ("Nest") ? "Eagle(Clone)" : "Wolf(Clone)"))
				.Concat (giants.Select ((g, i) => (g.position, "Giant_" + (i + 1) + "(Clone)"))).ToArray ();
			Enemy[] enemies = Object.FindObjectsOfType<Enemy> ();
			Assert.True (places.Length > 0 && expected.Length == enemies.Length);
			foreach (var (at, name) in expected) Assert.Single (enemies, e => e.name == name && Vector3.Distance (e.transform.position, at) < 10);
			Assert.All (online.Play.Game.GetComponent<NetworkFoodConfigurer> ().foodItemsParent.Cast<Transform> (), f => Assert.NotNull (f.GetComponent<NetworkFood> ()));
			Assert.NotNull (online.Play.Find<bl_MiniMapItem> ("BonusWizard"));
		}
	}

	[Fact]
	public void HitsLandThroughTheOwnersAndActionsShowOnBoth () {
		using (Online online = new Online ()) {
			online.Join ();
			KTPlayer other = online.Others.Single ();
			// A scene wolf next to the host at (8, 0, 3.5). The host's attack takes it from 80 to
			// 75, and the local copy follows.
			Enemy wolf = PhotonNetwork.InstantiateSceneObject ("NormalEnemies/Wolf", new Vector3 (8, 0, 3.5f), Quaternion.identity, 0, null).GetComponent<Enemy> ();
			online.Play.Do ("wait 0.1");
			online.Expect ("Wolf(Clone): 80/80");
			online.Expect ("bar Wolf(Clone): 75/80", online.Send ("attack"));
			online.Until (() => wolf.health == 75);
			PhotonNetwork.Destroy (wolf.gameObject);

			// Facing +x at (4, 0) puts the host 4 units ahead of the test's player.
			online.Play.Player.transform.rotation = Quaternion.Euler (0, 90, 0);
			online.Play.PlaceAt (4, 0);
			online.Both (1);
			online.Play.Do ("attack", "invincible");
			string host = online.Expect ("bar HealthSlider:") + online.Send ("wait 0.5");
			Assert.Contains ("invincibilityClip", host);
			// One bite of 20 / 4 counts once, however many clients see it land.
			Assert.Equal ("95", System.Text.RegularExpressions.Regex.Matches (host, @"HealthSlider: (\d+)/100").Last ().Groups[1].Value);
			online.Until (() => other.GetComponent<NetworkHealth> ().energyBar.valueCurrent == 95);

			// The host's flight lifts its model in the test's copy too.
			online.Send ("fly", "wait 0.5");
			online.Until (() => other.model.transform.localPosition.y > 1);
		}
	}

	[Fact]
	public void TheKilledPlayerLosesTheOtherWinsAndBothGoBackToTheMenuWithTheirScores () {
		// With host strength 5, one attack kills it and scores 7. The host is back at the menu
		// after 6 s. Once it has gone, the test's game wins, counts one victory, returns to the
		// menu and keeps 7 as its best score.
		using (Online online = HostSaved ("", 5, 0)) {
			online.Join ();
			online.Play.Player.transform.rotation = Quaternion.Euler (0, 90, 0);
			online.Play.PlaceAt (6, 0);
			online.Play.Do ("attack");
			Assert.Contains ("You Died! You lost the Game!", online.Expect ("You Died!"));
			online.Until (() => online.Play.Game.uiController.scoreText.text == "Score: 7");
			Assert.Contains ("panel MenuUI: shown", online.Send ("wait 6"));
			online.Until (() => PhotonNetwork.playerList.Length == 1);
			Assert.Contains ("You are the Last Survivor! You won the Game!", online.Play.Do ("wait 0.1"));
			Assert.Equal (1, KTPlayerPrefs.GetInt ("Victories"));
			online.Play.Do ("wait 6");
			Assert.True (online.Play.Game.menuUI.activeSelf);
			Assert.Equal (7, KTPlayerPrefs.GetInt ("BestScore"));
		}
	}

	[Fact]
	public void TheTouchersClientTakesBonfireWizardAndFoodAndGetsThePoints () {
		using (Online online = new Online ()) {
			online.Join ();
			PhotonView wizard = PhotonView.Find (2), bonfire = PhotonView.Find (1), food = PhotonView.Find (10);
			// The host walks into the wizard: it gets 500 points and takes ownership, and 2.5 s
			// later the wizard is gone with no currency added here.
			string host = online.Expect ("You got 500 free points!", online.Send ("move 0 1", "wait 0.5", "stop"));
			Assert.Contains ("Score: 500", host);
			online.Until (() => wizard.ownerId == online.OtherId);
			online.Send ("wait 2.5");
			online.Until (() => wizard == null);
			Assert.Equal (0, Controller.GetCurrency ());

			// At (0, -30), the test's game takes the bonfire: 200 points and ownership. The host
			// plays the start clip, but its currency does not change.
			online.Play.PlaceAt (0, -30);
			online.Until (() => online.Play.Game.uiController.scoreText.text == "Score: 200");
			Assert.Equal (PhotonNetwork.player.ID, bonfire.ownerId);
			host = online.Expect ("bonFireStartClip");
			Assert.DoesNotContain ("CurrencyText", host);

			online.Play.PlaceAt (0, -14);
			// Eating at (0, -14) destroys the networked food.
			online.Play.Do ("eat");
			online.Until (() => food == null);
		}
	}

	[Fact]
	public void ARandomJoinPassesOverAStartedRoomAndCreatesANewOne () {
		using (Online online = new Online ()) {
			online.Join ();
			string started = PhotonNetwork.room.Name;
			// home leaves the started, closed room. The next random join finds no open room, so it
			// creates a new one holding only this player.
			online.Play.Do ("home");
			online.Until (() => PhotonNetwork.room == null && PhotonNetwork.connectedAndReady);
			online.Statuses.Clear ();
			online.Play.Do ("online");
			online.Until (() => PhotonNetwork.room != null);
			Assert.Contains ("Creating new Room...", online.Statuses);
			Assert.NotEqual (started, PhotonNetwork.room.Name);
			Assert.Equal (1, PhotonNetwork.room.PlayerCount);
		}
	}

	[Fact]
	public void AViewTakenOverFromTheOtherIsMovedOnlyByItsNewOwner () {
		using (Online online = new Online ()) {
			// The host joins first and owns the giant. A position set locally is overwritten by
			// the owner's stream, so the giant ends up more than 30 units away. After ownership
			// moves here, the local position holds within 15.
			online.Join (true, true);
			NetworkEnemy giant = online.Play.Find<NetworkEnemy> ("Giant_1(Clone)");
			Vector3 away = new Vector3 (0, 0, -80);
			giant.transform.position = away;
			online.Both (1);
			Assert.True (Vector3.Distance (giant.transform.position, away) > 30);
			giant.CheckAndRequestOwnership ();
			online.Until (() => giant.photonView.isMine);
			Assert.Equal (PhotonNetwork.player.ID, giant.photonView.ownerId);
			giant.transform.position = away;
			online.Both (1);
			Assert.True (Vector3.Distance (giant.transform.position, away) < 15);
		}
	}

	[Fact]
	public void TheStreamCarriesPositionTurnSpeedsHealthAndHeightInOrder () {
		using (Online online = HostSaved ("", 150, 0)) {
			online.Join ();
			KTPlayer other = online.Others.Single ();
			// The host moves on a stick of (0.6, 0.8) and flies. Its last printed line gives
			// position, heading and flying height.
			string host = online.Send ("move 0.6 0.8", "wait 0.5", "fly", "wait 2");
			float[] v = System.Text.RegularExpressions.Regex.Matches (host, @"player: \((.+), (.+), (.+)\) heading (\d+) running flying at (.+)").Last ().Groups
				.Cast<System.Text.RegularExpressions.Group> ().Skip (1).Select (g => float.Parse (g.Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray ();
			online.Play.Do ("wait 2");
			Assert.True (Vector3.Distance (new Vector3 (v[0], v[1], v[2]), other.transform.position) < 2);
			// Adding 540 and taking the remainder by 360 lands near 180 when the headings agree: y
			// 30 against 35 gives 175.
			Assert.InRange ((other.transform.eulerAngles.y - v[3] + 540) % 360, 170f, 190f);
			Animator animator = other.model.GetComponent<Animator> ();
			Assert.Equal (24f, animator.GetFloat ("SpeedX"), 3);
			Assert.Equal (9.6f, animator.GetFloat ("SpeedY"), 3);
			Assert.Equal (150, other.GetComponent<NetworkHealth> ().energyBar.valueCurrent);
			Assert.Equal (v[4], other.targetModelYPos, 0);
		}
	}
}
