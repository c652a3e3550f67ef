/*
 * Each test starts one game through Play, drives it with host commands such as "move", "wait",
 * "eat" and "map", and checks both the screen text those commands return and live scene objects
 * found by name. Play.Started runs "offline" and "wait 3" first, so most tests begin in play. The
 * map, share and tracker tests use a bare Play so they can see the state before that. Tests share
 * static state such as Controller's currency and the scene reached through GameObject.Find, and
 * Play's assembly turns off parallel test runs.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The world: mushroom, eating and drinking, bonfire and fire, family, question marks, map,
/// out of view, props, share, tracking; and the rules they rest on.
/// </summary>
public class WorldTests {

	/// <summary>
	/// Checks the live audio sources rather than the screen text, so it can see that a looping
	/// sound is still on or has stopped.
	/// </summary>
	static bool Playing (string clip) {
		return Object.FindObjectsOfType<AudioSource> ().Any (s => s.isPlaying && s.clip.name == clip);
	}

	[Fact]
	public void WalkingIntoTheMushroomAndEatingItGivesAThousandAndRemovesIt () {
		using (Play play = Play.Started ()) {
			// One second of walking up puts the mushroom in reach, and "stop" halts the player
			// there so the eat that follows still reaches it.
			Assert.Contains ("panel EatButton: shown", play.Do ("move 0 1", "wait 1", "stop"));
			string screen = play.Do ("eat");
			Assert.Contains ("sound: mushroomClip", screen);
			Assert.Contains ("text GameUI/CurrencyText: \"1000\"", screen);
			Assert.Contains ("panel EatButton: hidden", screen);
			// GameObject.Find returns null for destroyed or inactive objects, so this passes
			// whichever way the mushroom is removed.
			Assert.Null (GameObject.Find ("Mushroom"));
			// A second eat with nothing in reach must not pay again: the currency stays at 1000.
			play.Do ("eat", "wait 1");
			Assert.Equal (1000, Controller.GetCurrency ());
		}
	}

	[Fact]
	public void EatButtonShowsWhileFoodOrMushroomIsInReachAndHidesOnLeaving () {
		using (Play play = Play.Started ()) {
			GameObject eat = play.Game.uiController.eatButton;
			Assert.Contains ("panel EatButton: shown", play.Do ("move 0 1", "wait 1"));
			// Half a second more of walking carries the player past the mushroom, so the button
			// hides and the uneaten mushroom stays.
			Assert.Contains ("panel EatButton: hidden", play.Do ("wait 0.5", "stop"));
			Assert.NotNull (GameObject.Find ("Mushroom"));
			// At (0, -14) food is in reach; at (0, -8) neither food nor mushroom is.
			play.PlaceAt (0, -14);
			Assert.True (eat.activeSelf);
			play.PlaceAt (0, -8);
			Assert.False (eat.activeSelf);
		}
	}

	[Fact]
	public void EatingFoodOrADeadEnemyHealsAndTheBodyIsRemovedAsEaten () {
		using (Play play = Play.Started ()) {
			// From full health 100, 40 damage leaves 60, and the food heals 25 to reach 85 once
			// the eat has run its 1.5 seconds.
			play.PlaceAt (0, -14);
			play.Player.ApplyDamage (40, false, false);
			Assert.Contains ("sound: eatClip", play.Do ("eat"));
			play.Do ("wait 1.5");
			Assert.Equal (85f, play.Health);
			Assert.False (play.Game.uiController.eatButton.activeSelf);

			play.PlaceAt (-40, 10);
			// The wolf stands 2 units ahead so that the four attacks reach and kill it.
			Enemy wolf = play.InFront ("Wolf 1", 2);
			play.Do ("attack", "attack", "attack", "attack", "wait 1");
			Assert.Equal (Constants.EnemyState.kEnemyDead, wolf.State);
			Assert.True (play.Game.uiController.eatButton.activeSelf);
			// 85 - 50 leaves 35, and eating the wolf brings it to 75, a gain of 40; CanBeEaten
			// turns false at once, before the eat ends.
			play.Player.ApplyDamage (50, false, false);
			Assert.Contains ("sound: eatClip", play.Do ("eat"));
			Assert.False (wolf.GetComponent<EnemyEatTransform> ().CanBeEaten ());
			play.Do ("wait 1.5");
			Assert.Equal (75f, play.Health);
			Assert.Equal (Constants.EnemyState.kEnemyEaten, wolf.State);
			Assert.False (wolf.gameObject.activeSelf);
		}
	}

	[Fact]
	public void DyingWhileEatingDropsTheFood () {
		using (Play play = Play.Started ()) {
			Food food = play.Find<Food> ("Food 1");
			play.PlaceAt (0, -14);
			play.Do ("eat");
			// The food's collider is off while it is being eaten, and dying mid-eat turns it back
			// on.
			Assert.False (food.GetComponent<Collider> ().enabled);
			play.Player.ApplyDamage (1000, false, false);
			play.Do ("wait 1.5");
			Assert.True (food.GetComponent<Collider> ().enabled);
			Assert.Equal (0f, play.Health);
		}
	}

	[Fact]
	public void DrinkingAtWaterLoopsTheSoundAndRefillsWaterUntilStopped () {
		using (Play play = Play.Started ()) {
			Slider water = play.Game.uiController.waterSlider;
			// Water is set low by hand; drinking away from water must neither play the sound nor
			// refill it.
			water.value = 10;
			play.Do ("drink", "wait 1");
			Assert.False (Playing ("drinkClip"));
			Assert.Equal (10f, water.value);
			// At (25, 0) the player is at water, where two seconds of drinking fills the slider
			// from 10 to 100 and the sound loops until "stopdrink".
			play.PlaceAt (25, 0);
			Assert.Contains ("sound: drinkClip (loop)", play.Do ("drink", "wait 2"));
			Assert.Equal (100f, water.value);
			Assert.True (Playing ("drinkClip"));
			play.Do ("stopdrink");
			Assert.False (Playing ("drinkClip"));
		}
	}

	[Fact]
	public void TouchingTheBonfirePaysPlaysStartThenLoopShowsTheCutSceneAndSavesTheUnlock () {
		using (Play play = Play.Started ()) {
			Bonfire bonfire = play.Find<Bonfire> ("Bonfire");
			// 2.45 seconds of walking down reaches the bonfire; the start sound comes first and
			// the loop sound only in the following second.
			string screen = play.Do ("move 0 -1", "wait 2.45", "stop");
			Assert.Contains ("You got 200 free points!", screen);
			Assert.Contains ("sound: bonFireStartClip", screen);
			Assert.DoesNotContain ("bonFireLoopClip", screen);
			Assert.Contains ("panel CutSceneCamera: shown", screen);
			Assert.True (bonfire.fireObj.activeSelf);
			Assert.Equal (200, Controller.GetCurrency ());
			Assert.Contains ("sound: bonFireLoopClip (loop)", play.Do ("wait 1"));
			Assert.Contains ("panel CutSceneCamera: hidden", play.Do ("wait 1"));
			// The unlock of bonfire 1 is saved once the cut scene ends, and the restart test below
			// reads it back.
			Assert.True (Controller.IsBonFireUnlocked (1));
		}
	}

	[Fact]
	public void StandingInTheFireBurnsTheFeetEveryTwoSecondsUntilLeaving () {
		using (Play play = Play.Started ()) {
			GameObject smoke = play.Player.transform.Find ("FeetSmoke").gameObject;
			// PlaceAt's 0.1 s plus 0.5 s gives 0.6 s with smoke but no damage; health is 95 at 2.2
			// s and 90 at 4.2 s, so 5 is taken every two seconds.
			play.PlaceAt (0, -30);
			play.Do ("wait 0.5");
			Assert.True (smoke.activeSelf);
			Assert.Equal (100f, play.Health);
			play.Do ("wait 1.6");
			Assert.Equal (95f, play.Health);
			play.Do ("wait 2");
			Assert.Equal (90f, play.Health);
			// Leaving stops both the smoke and the damage for the next 5 seconds.
			play.PlaceAt (0, -20);
			Assert.False (smoke.activeSelf);
			play.Do ("wait 5");
			Assert.Equal (90f, play.Health);
		}
	}

	[Fact]
	public void UnlockedBonfireIsLitAndPaysNothingAgainEvenAfterARestart () {
		string data;
		using (Play play = Play.Started ()) {
			data = play.Data;
			// Three seconds in the fire lets the unlock finish; stepping out to (0, -15) and back
			// must not start it again.
			play.PlaceAt (0, -30, 3);
			play.PlaceAt (0, -15);
			Assert.DoesNotContain ("bonFireStartClip", play.PlaceAt (0, -30, 3));
			Assert.Equal (200, Controller.GetCurrency ());
		}
		// The second game reuses the first one's data folder, so the saved unlock is read back:
		// the fire is lit at start and its minimap item is gone.
		using (Play play = Play.Started (data)) {
			Bonfire bonfire = play.Find<Bonfire> ("Bonfire");
			Assert.True (bonfire.fireObj.activeSelf);
			Assert.Null (bonfire.GetComponent<bl_MiniMapItem> ());
			string screen = play.PlaceAt (0, -30, 3);
			Assert.DoesNotContain ("free points", screen);
			Assert.DoesNotContain ("bonFireStartClip", screen);
			Assert.DoesNotContain ("CutSceneCamera", screen);
			Assert.Equal (200, Controller.GetCurrency ());
		}
	}

	[Fact]
	public void TouchingTheFamilyMemberPlaysTheSceneThenItIsFamilyAndLeavesOutOfView () {
		using (Play play = Play.Started ()) {
			Parent family = play.Find<Parent> ("FamilyMember");
			Transform cam = Camera.main.transform, head = play.Player.transform.Find ("TargetHead");
			// Walking left and then up reaches the family member and starts the scene, during
			// which the player can't be steered and the game camera is off.
			string screen = play.Do ("move -1 0", "wait 0.7", "stop", "move 0 1", "wait 1.5");
			Assert.Contains ("Playtime", screen);
			Assert.Contains ("sound: cubPlayClip", screen);
			Assert.Contains ("panel GameUI: hidden", screen);
			Assert.False (play.Player.isControllable);
			Assert.False (cam.GetComponent<KTCamera> ().enabled);
			// A dot product above 0.999 means the camera points at the player's head within about
			// 2.6 degrees.
			Assert.True (Vector3.Dot (cam.forward, (head.position - cam.position).normalized) > 0.999f);
			Vector3 at = play.Player.transform.position;
			Assert.Contains ("panel GameUI: shown", play.Do ("wait 4"));
			// The scene must leave the player where it stood.
			Assert.Equal (at, play.Player.transform.position);
			Assert.True (play.Player.isControllable);
			Assert.True (cam.GetComponent<KTCamera> ().enabled);
			Assert.Equal (LayerMask.NameToLayer ("Family"), family.gameObject.layer);
			// Unity objects convert to false once destroyed, so the family member is kept at 20
			// units away but removed once the player is 250 away.
			play.PlaceAt (0, 20);
			Assert.True (family);
			play.PlaceAt (250, 0);
			Assert.False (family);
		}
	}

	[Fact]
	public void HalfTheQuestionMarksShowAndTouchingOneGivesPointsWithItsSound () {
		using (Play play = Play.Started ()) {
			SurpriseObject[] shown = GameObject.Find ("QuestionMarks").GetComponentsInChildren<SurpriseObject> ();
			// Four question marks are active under QuestionMarks once the game is running.
			Assert.Equal (4, shown.Length);
			Vector3 at = shown[0].transform.position;
			// Standing on the first one touches it: 50 points, its sound, and the mark is
			// deactivated.
			string screen = play.PlaceAt (at.x, at.z);
			Assert.Contains ("sound: touchQuestionMarkClip", screen);
			Assert.Contains ("text GameUI/CurrencyText: \"50\"", screen);
			Assert.False (shown[0].gameObject.activeSelf);
		}
	}

	[Fact]
	public void MapShowsAnIconPerMinimapItemAndThePlayerMarkerOnlyOnceStarted () {
		using (Play play = new Play ()) {
			FullScreenMap map = play.Game.fullMiniMap.GetComponent<FullScreenMap> ();
			// Before "offline" the map lists no icons and hides the player marker.
			Assert.Contains ("map: 0 icons\n", play.Do ("map"));
			Assert.False (map.playerIconRect.gameObject.activeSelf);
			play.Do ("offline", "wait 3", "move 1 0", "wait 0.35", "stop", "map");
			int items = Object.FindObjectsOfType<bl_MiniMapItem> ().Length;
			Assert.True (items > 3);
			Assert.Equal (items, map.iconsParent.childCount);
			// Euler angles lie in [0, 360), so the sum mod 360 is near 0 or near 360 exactly when
			// the marker's z turn cancels the player's yaw.
			float turned = (map.playerIconRect.eulerAngles.z + play.Player.transform.eulerAngles.y) % 360f;
			Assert.True (turned < 0.5f || turned > 359.5f);
			// Opening the map again after "resume" must not add icons on top of the earlier ones.
			play.Do ("resume", "map");
			Assert.Equal (items, map.iconsParent.childCount);
		}
	}

	[Fact]
	public void MapIconsArePlacedAndSizedByTheMapCamera () {
		using (Play play = Play.Started ()) {
			// With the player at (50, 100) the marker lands at (100, 200), twice the world x and
			// z; on that scale the fire icon at (0, -60) matches the burning spot at z = -30 used
			// in the fire test.
			play.PlaceAt (50, 100);
			play.Do ("map");
			FullScreenMap map = play.Game.fullMiniMap.GetComponent<FullScreenMap> ();
			RectTransform fire = map.iconsParent.GetComponentsInChildren<Image> ().First (i => i.sprite.name == "map_fire").GetComponent<RectTransform> ();
			Assert.True ((fire.anchoredPosition - new Vector2 (0, -60)).magnitude < 0.01f);
			Assert.True ((fire.sizeDelta - Vector2.one * 18.75f).magnitude < 0.01f);
			Assert.True ((map.playerIconRect.anchoredPosition - new Vector2 (100, 200)).magnitude < 0.01f);
		}
	}

	[Fact]
	public void OutOfViewEnemiesPauseAndResumeDeadOnesLeaveTheCountAndFragmentsGo () {
		using (Play play = Play.Started ()) {
			Enemy idle = play.Find<Enemy> ("Bear Boss"), dead = play.Find<Enemy> ("Wolf 2");
			Assert.NotNull (GameObject.Find ("RockFragment"));
			// The enemy count is a private field, so it is read through reflection.
			FieldInfo total = typeof(EnemyGenerator).GetField ("totalEnemies", BindingFlags.NonPublic | BindingFlags.Instance);
			// The wolf is killed at the origin, 250 units from the player's next spot.
			dead.transform.position = Vector3.zero;
			dead.ApplyDamage (dead.maxHealth, -1);
			int count = (int)total.GetValue (play.Game.enemyGenerator);
			// At (0, 250) the dead wolf leaves the count and the rock fragment is gone while the
			// boss's bar stays shown; at (0, -130) the boss's bar is hidden and its body frozen,
			// and back at the origin it shows again, still idle.
			play.PlaceAt (0, 250);
			Assert.Equal (count - 1, (int)total.GetValue (play.Game.enemyGenerator));
			Assert.True (idle.energyBar.gameObject.activeSelf);
			Assert.Null (GameObject.Find ("RockFragment"));
			play.PlaceAt (0, -130);
			Assert.False (idle.energyBar.gameObject.activeSelf);
			Assert.Equal (RigidbodyConstraints.FreezeAll, idle.GetComponent<Rigidbody> ().constraints);
			play.PlaceAt (0, 0);
			Assert.True (idle.energyBar.gameObject.activeSelf);
			Assert.Equal (Constants.EnemyState.kEnemyIdle, idle.State);
		}
	}

	[Fact]
	public void BumpingThePropPlaysItsSound () {
		using (Play play = Play.Started ()) {
			// At (0, -40) the player is clear of the prop, and at (0, -45) it bumps it.
			Assert.DoesNotContain ("rockHitClip", play.PlaceAt (0, -40));
			Assert.Contains ("sound: rockHitClip", play.PlaceAt (0, -45));
		}
	}

	[Fact]
	public void ShareOnAndroidWritesTheImageAndCallsBackAndElsewhereDoesNothing () {
		using (Play play = new Play (platform: "Android")) {
			play.Do ("share Look at my owl");
			// The written file must be exactly 64 × 64 × 4 = 16384 zero bytes, and the callback
			// line reaches Printed through the console that Play redirected.
			Assert.Equal (new byte[64 * 64 * 4], File.ReadAllBytes (Path.Combine (play.Data, "sharingImage.png")));
			Assert.Contains ("SharingCompleteCallback(True)", play.Printed.ToString ());
		}
		using (Play play = new Play ()) {
			// With no platform set, sharing writes no file and prints no callback.
			play.Do ("share Look at my owl");
			Assert.False (File.Exists (Path.Combine (play.Data, "sharingImage.png")));
			Assert.DoesNotContain ("SharingCompleteCallback", play.Printed.ToString ());
		}
	}

	[Fact]
	public void TrackerActivatesTheAppAtStartAndOnResume () {
		using (Play play = new Play ()) {
			// Counts "app activated" in everything printed since Play redirected the console, so
			// the activation at start is already counted.
			int Activations () { return Regex.Matches (play.Printed.ToString (), "app activated").Count; }
			Assert.Equal (1, Activations ());
			// Pausing alone does not activate again, and each unpause adds one, including the one
			// after restart and home.
			play.Do ("pause", "wait 1");
			Assert.Equal (1, Activations ());
			play.Do ("unpause");
			Assert.Equal (2, Activations ());
			play.Do ("restart", "home", "unpause");
			Assert.Equal (3, Activations ());
		}
	}
}
