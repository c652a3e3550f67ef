/*
 * Drives the offline game through Play's typed commands and static Controller calls. Each test
 * then checks the screen text that Do returns, the state of objects, or saved preferences.
 * PlacedEnemies filters the enemy pool down to its active children, which is how spawning and
 * removal are observed. RunHost starts the separate host program on a shared data location, so
 * persistence is checked across a real process restart. One test reaches private EnemyGenerator
 * members by reflection, which lets it test the type draw without waiting on spawns.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The start and the core of the offline game and the rules they rest on.
/// </summary>
public class CoreGameTests {

	/// <summary>
	/// Pooled enemies stay children of enemyPool, and inactive ones are skipped, so an enemy
	/// removed far away drops out of the result.
	/// </summary>
	static Enemy[] PlacedEnemies (Play play) {
		return play.Game.enemyGenerator.enemyPool.GetComponentsInChildren<Enemy> ().Where (e => e.gameObject.activeSelf).ToArray ();
	}

	[Fact]
	public void OfflineStartsThePlayerIntroPoolAmbushAndMusic () {
		using (Play play = new Play ()) {
			// Do returns the screen text printed while the commands ran, and the Contains checks
			// below search it.
			string screen = play.Do ("offline");
			KTPlayer player = play.Player;
			Assert.Equal ("Player(Clone)", player.name);
			// Offline, the player has no PhotonView, unlike the networked copies in OnlineTests.
			Assert.Null (player.GetComponent<PhotonView> ());
			Assert.False (player.IsCameraRotationComplete);
			// Starting health equals the saved strength.
			Assert.Equal (Controller.GetStrength (), play.Health);
			Assert.Contains ("Build your Magic and Skills in the Offline Map", screen);
			Assert.Contains ("BackgroundClip (loop)", screen);
			// At start there are seven pooled enemies, and both the placement and the ambush are
			// already scheduled through Invoke.
			Assert.Equal (7, play.Game.enemyGenerator.enemyPool.childCount);
			Assert.True (play.Game.enemyGenerator.IsInvoking ("PlaceRegularEnemies"));
			Assert.True (play.Game.amubshController.IsInvoking ("CreateAmbush"));
			// Three seconds covers the camera intro with nothing placed yet. By 21 seconds in
			// total, the first placement has run.
			play.Do ("wait 3");
			Assert.True (player.IsCameraRotationComplete);
			Assert.Null (GameObject.Find ("BonusWizard"));
			Assert.Empty (PlacedEnemies (play));
			play.Do ("wait 18");
			Assert.NotEmpty (PlacedEnemies (play));
		}
	}

	[Fact]
	public void StartingMessageShowsOnlyForTheFirstFiveStarts () {
		using (Play play = new Play ()) {
			// OfflineGameStart counts earlier starts. The message shows at 4 and not at 5, so it
			// appears for starts one to five.
			KTPlayerPrefs.SetInt ("OfflineGameStart", 4);
			Assert.Contains ("Build your Magic", play.Do ("offline"));
		}
		using (Play play = new Play ()) {
			KTPlayerPrefs.SetInt ("OfflineGameStart", 5);
			Assert.DoesNotContain ("Build your Magic", play.Do ("offline"));
		}
	}

	[Fact]
	public void MoveTurnsAndRunsOnlyAfterTheIntroAndWhilePlaying () {
		using (Play play = new Play ()) {
			// Move input given during the intro leaves the player at the origin.
			play.Do ("offline", "move 0 1", "wait 1");
			Assert.Equal (Vector3.zero, play.Player.transform.position);
			// Once stopped and past the intro, a stick of (0.5, 1) held for one second moves the
			// player more than 3 units and turns its heading off 0.
			play.Do ("stop", "wait 2", "move 0.5 1", "wait 1");
			Vector3 moved = play.Player.transform.position;
			Assert.True (moved.magnitude > 3f);
			Assert.NotEqual (0f, play.Player.transform.eulerAngles.y);
			Assert.Equal (Constants.PlayerState.kPlayerRunning, play.Player.State);
			// The menu pauses time, so a waited second leaves the position unchanged.
			play.Do ("menu", "wait 1");
			Assert.Equal (moved, play.Player.transform.position);
			play.Do ("resume", "stop", "wait 1");
			Assert.Equal (Constants.PlayerState.kPlayerIdle, play.Player.State);
		}
	}

	[Fact]
	public void AttackHurtsColoursAndKillsAnEnemyThatBecomesFood () {
		using (Play play = Play.Started ()) {
			// Experience is set just below the 1000 boundary, so the wolf's reward pushes it over,
			// which brings Level Up and the refill to the slider maximum.
			Controller.UpdateCurrency (950);
			Enemy wolf = play.InFront ("Wolf 1", 2);
			play.Player.ApplyDamage (30, false, false);
			play.Do ("attack", "attack");
			// Each attack takes 20 from the wolf's 80, leaving 40 (half, green) after two attacks
			// and 20 (a quarter, yellow) after three.
			Assert.Equal (40, wolf.health);
			Assert.Equal (Color.green, wolf.energyBar.GetComponent<EnergyBarToolkit.FilledRendererUGUI> ().spriteBarColor);
			play.Do ("attack");
			Assert.Equal (Color.yellow, wolf.energyBar.GetComponent<EnergyBarToolkit.FilledRendererUGUI> ().spriteBarColor);
			string screen = play.Do ("attack", "wait 1");
			Assert.Equal (Constants.EnemyState.kEnemyDead, wolf.State);
			Assert.Contains ("text GameUI/CurrencyText: \"" + wolf.rewardValue + "\"", screen);
			Assert.Contains ("Level Up", screen);
			Assert.Equal (play.Game.uiController.healthSlider.MaxValue, play.Health);
			// The dead wolf turns into food, with a Food component and the EatEnemy tag. A further
			// attack keeps its health at 0 rather than going below.
			Assert.NotNull (wolf.GetComponent<Food> ());
			Assert.Equal ("EatEnemy", wolf.tag);
			play.Do ("attack");
			Assert.Equal (0, wolf.health);

			Enemy boss = play.Find<Enemy> ("Bear Boss");
			// Leaves a tenth of max health: the bar is red but the boss is still alive.
			boss.ApplyDamage (boss.maxHealth - boss.maxHealth / 10, -1);
			Assert.Equal (Color.red, boss.energyBar.GetComponent<EnergyBarToolkit.FilledRendererUGUI> ().spriteBarColor);
			Assert.NotEqual (Constants.EnemyState.kEnemyDead, boss.State);
		}
	}

	[Fact]
	public void EnemiesArePlacedIdleThenChaseAttackGiveUpAndAreRemovedFarAway () {
		using (Play play = new Play ()) {
			// The 21 seconds pass the intro and the first PlaceRegularEnemies run.
			play.Do ("offline", "wait 21");
			Enemy[] placed = PlacedEnemies (play);
			Assert.NotEmpty (placed);
			foreach (Enemy e in placed) {
				// Every placed enemy is within 250 units of the player. Each flier sits over an
				// occupied nest within 5 units horizontally, with height ignored.
				Assert.True (Vector3.Distance (e.transform.position, play.Player.transform.position) < 250f);
				if (e.canFly) {
					Assert.Contains (GameObject.Find ("Nests").GetComponentsInChildren<Nest> (), n => !n.IsFree && Vector3.Distance (new Vector3 (n.transform.position.x, 0, n.transform.position.z), new Vector3 (e.transform.position.x, 0, e.transform.position.z)) < 5f);
				}
			}
			Enemy chaser = placed.First (e => !e.canFly);
			Assert.Equal (Constants.EnemyState.kEnemyIdle, chaser.State);
			// Six units ahead provokes the idle enemy within half a second. Four more seconds get
			// it attacking and take at least half its damageValue off health.
			chaser.transform.position = play.Player.transform.position + new Vector3 (0, 0, 6);
			play.Do ("wait 0.5");
			Assert.True (chaser.IsProvoked ());
			float health = play.Health;
			play.Do ("wait 4");
			Assert.Equal (Constants.EnemyState.kEnemyAttacking, chaser.State);
			Assert.True (play.Health <= health - chaser.damageValue / 2);
			// At 100 units it gives up and goes back to idle. An enemy put 320 units away is
			// deactivated within 5 seconds, while the nearer one stays.
			chaser.transform.position = play.Player.transform.position + new Vector3 (0, 0, 100);
			play.Do ("wait 0.5");
			Assert.Equal (Constants.EnemyState.kEnemyIdle, chaser.State);
			Enemy far = placed.First (e => e != chaser);
			far.transform.position = play.Player.transform.position + new Vector3 (0, 0, 320);
			play.Do ("wait 5");
			Assert.False (far.gameObject.activeSelf);
			Assert.True (chaser.gameObject.activeSelf);
		}
	}

	[Fact]
	public void AFlierWithNoFreeNestInReachIsNotCountedAndLandsOnceANestIs () {
		using (Play play = new Play ()) {
			// Only one enemy type, an eagle with maxCount 1, allowed in every area.
			play.Game.enemyGenerator.enemiesData = new[] { new EnemyData { prefab = Resources.Load<Enemy> ("Enemies/Eagle"), maxCount = 1, areaTypes = new[] { EnemyAreaType.AllArea }, exculdedAreaTypes = new EnemyAreaType[0] } };
			play.Do ("offline", "wait 3");
			// Facing 90 degrees leaves no free nest in reach, so placement adds nothing. Facing 0
			// again, a later run places the one eagle, which shows the failed try did not use up
			// maxCount.
			play.Player.transform.eulerAngles = new Vector3 (0, 90, 0);
			play.Do ("wait 18");
			Assert.Empty (PlacedEnemies (play));
			play.Player.transform.eulerAngles = Vector3.zero;
			play.Do ("wait 20");
			Assert.Single (PlacedEnemies (play));
		}
	}

	[Fact]
	public void PlayerDiesAtZeroHealthWithGameOverAndRestartReloads () {
		using (Play play = Play.Started ()) {
			play.Player.ApplyDamage (1000, false, true);
			// 1000 damage empties health, and three seconds let the death, the game-over panel,
			// its clip and the interstitial print.
			string screen = play.Do ("wait 3");
			Assert.Equal (Constants.PlayerState.kPlayerDead, play.Player.State);
			Assert.Contains ("panel GameOverItems: shown", screen);
			Assert.Contains ("gameOverClip", screen);
			Assert.Contains ("interstitial", play.Printed.ToString ());
			GameController before = play.Game;
			// restart reloads the scene: a new GameController is created and it waits at the menu.
			screen = play.Do ("restart");
			Assert.NotSame (before, play.Game);
			Assert.Contains ("panel MenuUI: shown", screen);
			Assert.False (play.Game.isGameStarted);
		}
	}

	[Fact]
	public void MenuResumeMapHomeUpgradesAndQuit () {
		using (Play play = new Play ()) {
			play.Do ("offline", "wait 1");
			Assert.Contains ("panel MenuUI: shown", play.Do ("menu"));
			// The menu sets timeScale to 0 and resume sets it back to 1.
			Assert.Equal (0f, Time.timeScale);
			Assert.Contains ("panel GameUI: shown", play.Do ("resume"));
			Assert.Equal (1f, Time.timeScale);
			Assert.Contains ("panel FullScreenMap: shown", play.Do ("map"));
			Assert.True (play.Game.ShowingMap);
			GameController before = play.Game;
			// home reloads the scene, upgrades only sets the shouldSwitchToUpgrades flag, and quit
			// is recorded on the test host.
			play.Do ("home");
			Assert.NotSame (before, play.Game);
			play.Do ("upgrades");
			Assert.True (Controller.shouldSwitchToUpgrades);
			play.Do ("quit");
			Assert.True (play.Host.Quit);
		}
	}

	[Fact]
	public void EditScreenHidesTheMenuAndClosingBringsItBackWithTheFirstMaterial () {
		using (Play play = new Play ()) {
			Assert.Contains ("panel MenuUI: hidden", play.Do ("edit"));
			// The mini map is hidden while editing and returns with the menu, and the model ends
			// on material skin0.
			Assert.False (play.Game.miniMap.activeSelf);
			Assert.Contains ("panel MenuUI: shown", play.Do ("closeedit"));
			Assert.True (play.Game.miniMap.activeSelf);
			Assert.Equal ("skin0", play.Player.model.GetComponent<Renderer> ().material.name);
		}
	}

	[Fact]
	public void AdventurePlayMovesOnUpToTwelveAndRestartsButOnlyMarksTheStartBeforeAGame () {
		using (Play play = Play.Started ()) {
			// From 11, adventure advances the number to 12 and reloads the scene.
			Controller.adventureNumber = 11;
			GameController before = play.Game;
			Assert.Contains ("panel MenuUI: shown", play.Do ("adventure"));
			Assert.NotSame (before, play.Game);
			Assert.Equal (12, Controller.adventureNumber);
			// Just loaded, before the menu pauses it, the scene has no game yet.
			before = play.Game;
			// A second adventure in the just-loaded scene does not reload; it only marks the game
			// as started.
			play.Do ("adventure");
			Assert.Same (before, play.Game);
			Assert.True (play.Game.HasGameStarted);
			// After an offline start, adventure reloads again but the number stays 12, its cap.
			play.Do ("offline", "wait 3", "adventure");
			Assert.NotSame (before, play.Game);
			Assert.Equal (12, Controller.adventureNumber);
		}
	}

	[Fact]
	public void SavedDataSurvivesARestartOfTheProgram () {
		// A fresh data location, shared by two host runs and the Play in between.
		string data = Play.NewData ();
		// The SFX value 0.25 is printed as 0.3 on the second run.
		string first = RunHost (data, "offline\nvolume 0.5 0.25\nquit\n");
		Assert.Contains ("Build your Magic", first);
		using (Play play = new Play (data)) {
			// Currency written here on the same data is what the second host run shows.
			Controller.UpdateCurrency (2500);
		}
		string second = RunHost (data, "quit\n");
		Assert.True (second.Contains ("MenuCurrencyText: \"2500\""), second);
		Assert.Contains ("MusicSlider: 0.5/1", second);
		Assert.Contains ("SFXSlider: 0.3/1", second);
		using (Play play = new Play (data)) {
			// One offline start is counted, and 2500 experience gives level 3: level 1 below 1000,
			// level 2 from 1000, level 3 from 2000.
			Assert.Equal (1, KTPlayerPrefs.GetInt ("OfflineGameStart"));
			Assert.Equal (3, Controller.GetLevel ());
		}
	}

	/// The game program run to its end on that saved data and input; returns what it printed.
	static string RunHost (string data, string input) {
		List<string> lines = new List<string> ();
		using (Process host = Online.Run ("Host.dll", "", lines, new Dictionary<string, string> { ["GAME_DATA"] = data })) {
			host.StandardInput.Write (input);
			// Closing standard input lets the host reach the end of its commands and exit, so
			// WaitForExit returns.
			host.StandardInput.Close ();
			host.WaitForExit ();
		}
		// Output lines are added on another thread, so the list is read under the same lock.
		lock (lines) return string.Join ("\n", lines);
	}

	[Fact]
	public void HealthSliderWarnsOncePerFallBelowTwentyPercentAndEmptiesIntoDeath () {
		using (Play play = Play.Started ()) {
			KTSlider health = play.Game.uiController.healthSlider;
			// 25 does not warn and 15 does. A further drop to 10 within the same fall does not
			// warn again, but climbing to 50 and dropping to 12 warns again.
			health.CurrentValue = 25;
			Assert.DoesNotContain ("Low Energy", play.Do ("wait 0.1"));
			health.CurrentValue = 15;
			Assert.Contains ("Low Energy", play.Do ("wait 0.1"));
			play.Do ("wait 7");
			health.CurrentValue = 10;
			Assert.DoesNotContain ("Low Energy", play.Do ("wait 0.1"));
			health.CurrentValue = 50;
			health.CurrentValue = 12;
			Assert.Contains ("Low Energy", play.Do ("wait 0.1"));
			// A negative value is clamped to 0, and empty health kills the player within a frame
			// or two.
			health.CurrentValue = -5;
			Assert.Equal (0f, health.CurrentValue);
			play.Do ("wait 0.1");
			Assert.Equal (Constants.PlayerState.kPlayerDead, play.Player.State);
		}
	}

	[Fact]
	public void EnemyTypeDrawReachesEveryEntryAndAreaExclusionKeepsATypeOut () {
		using (Play play = new Play ()) {
			EnemyGenerator generator = play.Game.enemyGenerator;
			Enemy wolf = Resources.Load<Enemy> ("Enemies/Wolf"), bear = Resources.Load<Enemy> ("Enemies/Bear");
			generator.enemiesData = new[] {
				new EnemyData { prefab = wolf, maxCount = 1, areaTypes = new[] { EnemyAreaType.AllArea }, exculdedAreaTypes = new EnemyAreaType[0] },
				new EnemyData { prefab = bear, maxCount = 1, areaTypes = new[] { EnemyAreaType.AllArea }, exculdedAreaTypes = new[] { EnemyAreaType.AllArea } }
			};
			// maxEnemies is private, so it is set to 2 by reflection to allow both entries.
			typeof(EnemyGenerator).GetField ("maxEnemies", BindingFlags.NonPublic | BindingFlags.Instance).SetValue (generator, 2);
			MethodInfo draw = typeof(EnemyGenerator).GetMethod ("GetEnemyTypeToAdd", BindingFlags.NonPublic | BindingFlags.Instance);
			// Forty draws with kEnemyNone as the argument must reach both entries and never return
			// none. The bear, excluded from every area, is still drawn, yet only wolves end up
			// placed, so the exclusion bites at placement.
			var drawn = Enumerable.Range (0, 40).Select (i => (Constants.EnemyType)draw.Invoke (generator, new object[] { Constants.EnemyType.kEnemyNone })).Distinct ().ToArray ();
			Assert.Contains (Constants.EnemyType.kEnemyWolf, drawn);
			Assert.Contains (Constants.EnemyType.kEnemyBear, drawn);
			Assert.DoesNotContain (Constants.EnemyType.kEnemyNone, drawn);
			play.Do ("offline", "wait 41");
			Assert.NotEmpty (PlacedEnemies (play));
			Assert.All (PlacedEnemies (play), e => Assert.Equal (Constants.EnemyType.kEnemyWolf, e.type));
		}
	}

	[Fact]
	public void LevelRisesEveryThousandPointsOfExperienceAndSpendingKeepsIt () {
		using (Play play = new Play ()) {
			Assert.Equal (1, Controller.GetLevel ());
			// 999 stays at level 1, and one more point reaches 1000 and level 2. Spending 600
			// drops currency to 400 but keeps level 2.
			Controller.UpdateCurrency (999);
			Assert.Equal (1, Controller.GetLevel ());
			Controller.UpdateCurrency (1);
			Assert.Equal (2, Controller.GetLevel ());
			Controller.UpdateCurrency (-600);
			Assert.Equal (400, Controller.GetCurrency ());
			Assert.Equal (2, Controller.GetLevel ());
		}
	}
}
