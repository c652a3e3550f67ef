/*
 * Covers the rest of the offline world: spells, group triggers, ambushes, bosses and clans, help,
 * flight and portals, the store, volume and shadow quality. Most tests start from Play.Started and
 * move the player with PlaceAt or InFront instead of walking. Kill makes the player invincible and
 * casts lightning until a target dies, collecting the screen text so messages printed during the
 * fight can be checked. Tests of saved state pass play.Data to a second Play.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rest of the offline game and the rules they rest on.
/// </summary>
public class OfflineWorldTests {
	const string Store = "com.quatalin.owl.multiplayer.";

	/// Casts lightning until the enemy is dead; returns what the screen showed meanwhile.
	static string Kill (Play play, Enemy enemy) {
		// Invincibility keeps the player alive while standing by the target. The loop stops once
		// the target is dead, and the assert fails if ten casts were not enough.
		string screen = play.Do ("invincible");
		for (int i = 0; i < 10 && enemy.State != Constants.EnemyState.kEnemyDead; i++) {
			screen += play.Do ("lightning", "wait 1");
		}
		Assert.Equal (Constants.EnemyState.kEnemyDead, enemy.State);
		return screen;
	}

	[Fact]
	public void MagicInvincibleLastsByStaminaAndSpellsHitAroundOrAhead () {
		using (Play play = Play.Started ()) {
			play.PlaceAt (0, 55, 5);
			// The spot near (0, 55) leaves the player hurt, which the health checks below rely on.
			float hurt = play.Health;
			Assert.True (hurt < 100f);
			// Health holds fixed for at least 8.5 s and the effect ends by 9.2 s. Three seconds
			// later, health has dropped again.
			play.Do ("invincible", "wait 8.5");
			Assert.True (play.Player.IsInvincible);
			Assert.Equal (hurt, play.Health);
			play.Do ("wait 0.7");
			Assert.False (play.Player.IsInvincible);
			play.Do ("wait 3");
			Assert.True (play.Health < hurt);

			int damage = play.Player.damageValue;
			// Wolves 6 units ahead and behind. Fireball and frostball each take damageValue from
			// the wolf ahead only.
			Enemy ahead = play.InFront ("Wolf 1", 6), behind = play.InFront ("Wolf 2", -6);
			play.Do ("fireball", "wait 1");
			Assert.Equal ((80 - damage, 80), (ahead.health, behind.health));
			// Re-placed because the first hit can move them.
			play.InFront ("Wolf 1", 6);
			play.InFront ("Wolf 2", -6);
			play.Do ("frostball", "wait 1");
			Assert.Equal ((80 - 2 * damage, 80), (ahead.health, behind.health));
			play.InFront ("Wolf 2", -6);
			play.Do ("lightning", "wait 1");
			// Lightning hits all around, taking damageValue times stamina points over 4. For
			// example, damage 20 and 8 points gives 80 - 40 = 40.
			Assert.Equal (80 - play.Player.damageValue * Controller.GetStaminaPoints () / 4, behind.health);
			Assert.Equal (Constants.EnemyState.kEnemyDead, ahead.State);
		}
	}

	[Fact]
	public void WalkingIntoAnEnemyTriggerSetsItsGroupChasingAndEnablesTheCallButton () {
		using (Play play = Play.Started ()) {
			// Walking forward for 4.6 s enters the wolf pack's trigger. Both wolves are provoked,
			// while the boss, in another group, is not.
			string screen = play.Do ("move 0 1", "wait 4.6", "stop", "wait 0.5");
			Assert.Contains ("The Wolf Pack is after you!", screen);
			Assert.Contains ("button CallButton: enabled", screen);
			Assert.True (play.Find<Enemy> ("Wolf 1").IsProvoked () && play.Find<Enemy> ("Wolf 2").IsProvoked ());
			Assert.False (play.Find<Enemy> ("Bear Boss").IsProvoked ());
		}
	}

	[Fact]
	public void AmbushDropsAScaledEnemyBehindThatRunsAwayAndIsRemoved () {
		using (Play play = new Play ()) {
			AmbushController ambush = play.Game.amubshController;
			// Narrowing the ambush range to 0.1 to 0.2 makes one due soon. The loop polls for up
			// to 20 s in 0.1 s steps for an enemy flagged isAmbushEnemy.
			ambush.ambushStartingTimeRange = 0.1f;
			ambush.ambushEndingTimeRange = 0.2f;
			play.Do ("offline", "wait 3");
			string screen = "";
			Enemy owl = null;
			for (int i = 0; i < 200 && owl == null; i++) {
				screen += play.Do ("wait 0.1");
				owl = Object.FindObjectsOfType<Enemy> ().FirstOrDefault (e => e.isAmbushEnemy);
			}
			Assert.Contains ("Enemy Owl Attack!", screen);
			Assert.Contains ("sound: ambushClip", screen);
			// A negative local z means behind the player, and y 0 means on the ground.
			Assert.True (play.Player.transform.InverseTransformPoint (owl.transform.position).z < 0);
			Assert.Equal (0f, owl.transform.position.y);
			play.Do ("wait 14.7");
			Enemy prefab = Resources.Load<Enemy> ("Enemies/Owl");
			// Health and damage are 30% of the prefab's, truncated: a prefab with 55 health gives
			// 16.
			Assert.Equal (((int)(prefab.maxHealth * 0.3f), (int)(prefab.damageValue * 0.3f)), (owl.health, owl.damageValue));
			// Running away begins between 14.7 and 15.2 s after the ambush. The owl is destroyed
			// between 22.1 and 22.6 s, and Unity's == then reports it as null.
			Assert.NotEqual (Constants.EnemyState.kEnemyRunAway, owl.State);
			play.Do ("wait 0.5");
			Assert.Equal (Constants.EnemyState.kEnemyRunAway, owl.State);
			play.Do ("wait 6.9");
			Assert.True (owl != null);
			play.Do ("wait 0.5");
			Assert.True (owl == null);
		}
	}

	[Fact]
	public void BossWarnsOnceAndItsKillShowsTheTaskRecordsItAndHidesItsGroupNextStart () {
		string data;
		using (Play play = Play.Started ()) {
			data = play.Data;
			Enemy boss = play.Find<Enemy> ("Bear Boss");
			// At z 134, the boss warns within a second.
			play.Player.transform.position = new Vector3 (0, 0, 134);
			string screen = play.Do ("wait 1");
			Assert.Contains ("The Boss is After You!", screen);
			Assert.Contains ("sound: bossAttackClip", screen);
			screen = Kill (play, boss);
			// No second boss-attack clip plays during the fight, so the warning comes once.
			Assert.DoesNotContain ("bossAttackClip", screen);
			Assert.Contains ("Find the Enemy Clan in the East", screen);
			Assert.Contains ("sound: newQuestClip", screen);
			Assert.Contains ("Boss Defeated", screen);
			Assert.True (Controller.IsBossKilled (boss.GetComponent<EnemyBoss> ().bossType));
		}
		using (Play play = Play.Started (data)) {
			// Started again on the same data, the killed boss's group is gone while the wolf pack
			// remains.
			Assert.Null (GameObject.Find ("BossGroup"));
			Assert.NotNull (GameObject.Find ("WolfPack"));
		}
	}

	[Fact]
	public void ClanBossKillsReportEachClanAndWhenAllAreDown () {
		using (Play play = Play.Started ()) {
			play.PlaceAt (150, 0);
			string screen = Kill (play, play.Find<Enemy> ("Clan Boss 1"));
			Assert.Contains ("Clan Boss Defeated!", screen);
			Assert.True (Controller.IsEnemyClanKilled (1));
			Assert.False (Controller.AreAllEnemyClansDefeated ());
			// The second clan boss is near (-150, 0). Its kill prints the all-clans message in
			// place of the single-clan one.
			play.PlaceAt (-150, 0, 3);
			screen = Kill (play, play.Find<Enemy> ("Clan Boss 2"));
			Assert.Contains ("All Clans have been Defeated!!", screen);
			Assert.DoesNotContain ("Clan Boss Defeated!", screen);
			Assert.True (Controller.AreAllEnemyClansDefeated ());
		}
	}

	[Fact]
	public void HelpAnswersByChasersAndFamilyWithCallSoundAndHowl () {
		using (Play play = Play.Started ()) {
			// At the start, help prints no help text at all.
			Assert.DoesNotContain ("HelpText", play.Do ("help"));
			play.PlaceAt (0, 55);
			string screen = play.Do ("help");
			// Near (0, 55), help answers that there are no soldiers yet, plays a call clip and
			// sets the model howling.
			Assert.Contains ("text HelpText: \"You don't have any Soliders yet\"", screen);
			Assert.Contains ("sound: callClips", screen);
			Assert.True (play.Player.model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).IsName ("Howl"));
			// Placing at (-20, 0) prints Playtime and brings a FamilyMember, after which help
			// reports that help is coming.
			Assert.Contains ("Playtime", play.PlaceAt (-20, 0, 4.5f));
			Assert.NotNull (GameObject.Find ("FamilyMember"));
			Assert.Contains ("text HelpText: \"Help is on the Way\"", play.Do ("help"));
		}
	}

	[Fact]
	public void FlyRaisesAndLandsAndPortMovesFromPortalToPortal () {
		using (Play play = Play.Started ()) {
			Transform model = play.Player.model.transform;
			play.Do ("fly", "wait 3");
			// Flying lifts the model above 9 within 3 s, and landing brings it back below 0.1.
			Assert.True (model.localPosition.y > 9f);
			play.Do ("land", "wait 3");
			Assert.True (model.localPosition.y < 0.1f);

			// From the start, port jumps to the portal at (120, 0, -120) and then back to (0, 0,
			// -4). At (30, 30), away from any portal, nothing moves and no clip plays.
			string screen = play.Do ("port");
			Assert.Equal (new Vector3 (120, 0, -120), play.Player.transform.position);
			Assert.Contains ("sound: portalClip", screen);
			play.Do ("port");
			Assert.Equal (new Vector3 (0, 0, -4), play.Player.transform.position);
			play.PlaceAt (30, 30);
			Assert.DoesNotContain ("portalClip", play.Do ("port"));
			Assert.Equal (new Vector3 (30, 0, 30), play.Player.transform.position);
		}
	}

	[Fact]
	public void StoreRefusesPurchasesAndRestoreAndGrantsNothing () {
		using (Play play = new Play ()) {
			// Nothing approves these requests, so purchase and restore both fail and nothing is
			// granted.
			play.Do ("buy removeads", "buy adventurepoints30000", "restore", "offline");
			string printed = play.Printed.ToString ();
			Assert.Contains ("purchase failed with error", printed);
			Assert.Contains ("restore failed with error", printed);
			Assert.DoesNotContain ("success", printed);
			Assert.False (Controller.IsRemoveAdsPurchased ());
			Assert.Equal (0, Controller.GetCurrency ());
			play.Player.ApplyDamage (1000, false, false);
			// After death, the remove-ads button is shown.
			Assert.Contains ("panel RemoveAdsButton: shown", play.Do ("wait 3"));
		}
	}

	[Fact]
	public void ApprovedPurchasesGrantRemoveAdsAndThePointPacks () {
		using (Play play = Play.Started ()) {
			play.Player.ApplyDamage (1000, false, false);
			play.Do ("wait 3");
			// Approve grants by product id. Remove-ads hides its button and sets the pro flag.
			KTInApp.SharedController ().Approve (Store + "removeads");
			Assert.Contains ("panel RemoveAdsButton: hidden", play.Do ("wait 0.1"));
			Assert.True (Controller.isProVersion);
			KTInApp.SharedController ().Approve (Store + "adventurepoints30000");
			KTInApp.SharedController ().Approve (Store + "adventurepoints99000");
			// The two point packs add 30000 + 99000 = 129000 to a balance of 0.
			Assert.Equal (129000, Controller.GetCurrency ());
		}
	}

	[Fact]
	public void VolumeSetsMusicAndEffectsSourcesIncludingEnemiesAndIsSaved () {
		string data;
		using (Play play = Play.Started ()) {
			data = play.Data;
			play.PlaceAt (0, -30);
			Enemy wolf = play.Find<Enemy> ("Wolf 1");
			// Volume set from the menu. The background music gets 0.2, while enemy sources, the
			// bonfire loop and later effect clips get 0.6.
			play.Do ("wait 1", "menu", "volume 0.2 0.6", "resume");
			AudioSource[] sources = Object.FindObjectsOfType<AudioSource> ();
			Assert.All (sources.Where (s => s.clip.name.Contains ("BackgroundClip")), s => Assert.Equal (0.2f, s.volume));
			Assert.All (wolf.GetComponents<AudioSource> (), s => Assert.Equal (0.6f, s.volume));
			Assert.Equal (0.6f, sources.Single (s => s.clip.name == "bonFireLoopClip").volume);
			Assert.Contains ("sound: invincibilityClip vol 0.6", play.Do ("invincible"));
		}
		using (Play play = new Play (data)) {
			// The sliders reload with the saved values.
			Assert.Equal (0.2f, play.Game.uiController.musicSlider.value);
			Assert.Equal (0.6f, play.Game.uiController.sfxSlider.value);
		}
	}

	[Fact]
	public void ShadowsAreOffBelowHighQuality () {
		string data;
		using (Play play = new Play ()) {
			data = play.Data;
			// Default quality gives soft shadows. Saving low quality turns them off in the next
			// game on the same data.
			Assert.Equal (LightShadows.Soft, play.Game.shadowsLight.shadows);
			Controller.SetQuality (Constants.Quality.kQualityLow);
		}
		using (Play play = new Play (data)) {
			Assert.Equal (LightShadows.None, play.Game.shadowsLight.shadows);
		}
	}
}
