/*
 * Reads and writes the game's saved values through KTPlayerPrefs under fixed key strings, and
 * keeps session-wide statics such as the game mode, pro flag and adventure number. Settings whose
 * default is not zero go through the private GetInt and SetInt, which keep a second "Saved" key so
 * that a value never written reads as the default rather than 0. Floats are stored as
 * invariant-culture strings and fall back to their default when the text does not parse. Progress
 * flags are ints set to 1, under keys built by appending a number or an enum member name. Init
 * must run before isProVersion means anything.
 */
using System;
using System.Globalization;

/// <summary>
/// Saved game values (through KTPlayerPrefs) and the session's game mode.
/// </summary>
public static class Controller {

	#region Variables
	/// <summary>
	/// KTPlayer.Touch reads this to choose between the network bonfire and the local one.
	/// </summary>
	public static GameModeType gameModeType = GameModeType.kOffline;
	public static bool isProVersion;
	public static int adventureNumber;
	public static bool shouldSwitchToUpgrades;

	// Totals the "all defeated / collected" checks compare against.
	public const int enemyClanCount = 2;
	/// <summary>
	/// AreAllMagicItemsCollected compares the saved count against this value, so at least 10 items
	/// are needed.
	/// </summary>
	public const int magicItemCount = 10;

	/// <summary>
	/// GetInt and SetInt append "Saved" to these keys, so "Quality" is paired with "QualitySaved";
	/// renaming a key leaves old saved values unread.
	/// </summary>
	const string kCurrencyKey = "Currency";
	const string kExperienceKey = "Experience";
	const string kQualityKey = "Quality";
	const string kRemoveAdsKey = "RemoveAds";
	const string kStrengthKey = "Strength";
	const string kStaminaKey = "StaminaPoints";
	const string kUserNameKey = "UserName";
	const string kMusicKey = "MusicValue";
	const string kSFXKey = "SFXValue";
	const string kBackgroundMusicKey = "BackgroundMusicIndex";
	const string kCallSoundKey = "CallSoundIndex";
	const string kMagicItemsKey = "MagicItemsCollected";
	#endregion Variables

	public static void Init () {
		// Copies the flag once; PurchaseRemoveAds does not update isProVersion afterwards.
		isProVersion = IsRemoveAdsPurchased ();
	}

	public static Constants.GameType GetGameType () {
		return Constants.GameType.kGameTypeFreeRoam;
	}

	#region Settings
	public static Constants.Quality GetQuality () {
		// With no saved flag this returns kQualityHigh; a stored int is cast to the enum without a
		// range check.
		return (Constants.Quality)GetInt (kQualityKey, (int)Constants.Quality.kQualityHigh);
	}

	public static void SetQuality (Constants.Quality quality) {
		SetInt (kQualityKey, (int)quality);
	}

	public static float GetMusicValue () {
		// Full volume (1) when the key is missing or its text does not parse.
		return GetFloat (kMusicKey, 1f);
	}

	public static void SetMusicValue (float value) {
		SetFloat (kMusicKey, value);
	}

	public static float GetSFXValue () {
		return GetFloat (kSFXKey, 1f);
	}

	public static void SetSFXValue (float value) {
		SetFloat (kSFXKey, value);
	}

	public static int GetBackgroundMusicIndex () {
		// Read without the Saved flag, so an unsaved index is whatever KTPlayerPrefs returns for a
		// missing key.
		return KTPlayerPrefs.GetInt (kBackgroundMusicKey);
	}

	public static void SetBackgroundMusicIndex (int index) {
		KTPlayerPrefs.SetInt (kBackgroundMusicKey, index);
	}

	public static int GetCallSoundIndex () {
		return KTPlayerPrefs.GetInt (kCallSoundKey);
	}
	#endregion Settings

	#region Currency and Level
	/// <summary>
	/// Adds to the balance; positive amounts also count as experience.
	/// </summary>
	public static void UpdateCurrency (int amount) {
		// Read-modify-write with no floor: a balance of 50 followed by UpdateCurrency(-80) stores
		// -30.
		KTPlayerPrefs.SetInt (kCurrencyKey, GetCurrency () + amount);
		if (amount > 0) {
			// Only gains add experience, so spending never lowers the level.
			KTPlayerPrefs.SetInt (kExperienceKey, KTPlayerPrefs.GetInt (kExperienceKey) + amount);
		}
	}

	public static int GetCurrency () {
		return KTPlayerPrefs.GetInt (kCurrencyKey);
	}

	public static int GetLevel () {
		// Integer division gives 1000 experience per level: 0 to 999 is level 1, and 2500 is level
		// 3.
		return 1 + KTPlayerPrefs.GetInt (kExperienceKey) / 1000;
	}
	#endregion Currency and Level

	#region Player
	public static int GetStrength () {
		return GetInt (kStrengthKey, 100);
	}

	public static int GetStaminaPoints () {
		return GetInt (kStaminaKey, 10);
	}

	public static string GetUserName () {
		return KTPlayerPrefs.GetString (kUserNameKey);
	}

	public static int GetTextureIndex (int characterIndex) {
		// Each character has its own key; character 2 reads "TextureIndex2".
		return KTPlayerPrefs.GetInt ("TextureIndex" + characterIndex);
	}

	public static int GetTatooIndex (int characterIndex) {
		return KTPlayerPrefs.GetInt ("TatooIndex" + characterIndex);
	}
	#endregion Player

	#region Purchases and Progress
	public static bool IsRemoveAdsPurchased () {
		// Only a stored value of exactly 1 counts as purchased.
		return KTPlayerPrefs.GetInt (kRemoveAdsKey) == 1;
	}

	public static void PurchaseRemoveAds () {
		KTPlayerPrefs.SetInt (kRemoveAdsKey, 1);
	}

	public static void UnlockAdventure (int adventure) {
		KTPlayerPrefs.SetInt ("AdventureUnlocked" + adventure, 1);
	}

	public static void SetAventureStars (int adventure, int stars) {
		KTPlayerPrefs.SetInt ("AdventureStars" + adventure, stars);
	}

	public static void UnlockBonFire (int bonFireNumber) {
		KTPlayerPrefs.SetInt ("BonFire" + bonFireNumber, 1);
	}

	public static bool IsBonFireUnlocked (int bonFireNumber) {
		return KTPlayerPrefs.GetInt ("BonFire" + bonFireNumber) == 1;
	}

	public static void KillBoss (Constants.EnemyBossType bossType) {
		// The key uses the member name, for example "BossKilledkEnemyBossBear".
		KTPlayerPrefs.SetInt ("BossKilled" + bossType, 1);
	}

	public static bool IsBossKilled (Constants.EnemyBossType bossType) {
		return KTPlayerPrefs.GetInt ("BossKilled" + bossType) == 1;
	}

	public static void KillSuperBoss (Constants.EnemyBossType bossType) {
		KTPlayerPrefs.SetInt ("SuperBossKilled" + bossType, 1);
	}

	public static bool IsSuperBossKilled (Constants.EnemyBossType bossType) {
		return KTPlayerPrefs.GetInt ("SuperBossKilled" + bossType) == 1;
	}

	public static bool IsEnemyClanKilled (int clanNumber) {
		return KTPlayerPrefs.GetInt ("EnemyClanKilled" + clanNumber) == 1;
	}

	/// <summary>
	/// Records the clan's defeat; true once every clan is down.
	/// </summary>
	public static bool KillEnemyClan (int clanNumber) {
		KTPlayerPrefs.SetInt ("EnemyClanKilled" + clanNumber, 1);
		// The result covers every clan, not just this one: killing clan 2 after clan 1 was saved
		// returns true.
		return AreAllEnemyClansDefeated ();
	}

	public static bool AreAllBossesDefeated () {
		// Checks every EnemyBossType member and returns false at the first one not killed.
		foreach (Constants.EnemyBossType bossType in Enum.GetValues (typeof(Constants.EnemyBossType))) {
			if (!IsBossKilled (bossType)) {
				return false;
			}
		}
		return true;
	}

	public static bool AreAllSuperBossesDefeated () {
		foreach (Constants.EnemyBossType bossType in Enum.GetValues (typeof(Constants.EnemyBossType))) {
			if (!IsSuperBossKilled (bossType)) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Clans are numbered from 1 to enemyClanCount.
	/// </summary>
	public static bool AreAllEnemyClansDefeated () {
		// Checks only clans 1 and 2; a clan number outside that range can be saved but is never
		// counted.
		for (int clanNumber = 1; clanNumber <= enemyClanCount; clanNumber++) {
			if (!IsEnemyClanKilled (clanNumber)) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Nothing in this game collects magic items yet, so the saved count stays 0.
	/// </summary>
	public static bool AreAllMagicItemsCollected () {
		return KTPlayerPrefs.GetInt (kMagicItemsKey) >= magicItemCount;
	}
	#endregion Purchases and Progress

	#region Saving
	// Values with a non-zero default carry a second key that says they were saved.
	static int GetInt (string key, int defaultValue) {
		// GetInt("Strength", 100) returns 100 until SetInt writes StrengthSaved = 1; after
		// SetInt("Strength", 0) it returns 0, not the default.
		return KTPlayerPrefs.GetInt (key + "Saved") == 1 ? KTPlayerPrefs.GetInt (key) : defaultValue;
	}

	static void SetInt (string key, int value) {
		KTPlayerPrefs.SetInt (key, value);
		// The flag is written after the value, so the flag only marks a key whose value has
		// already been stored.
		KTPlayerPrefs.SetInt (key + "Saved", 1);
	}

	static float GetFloat (string key, float defaultValue) {
		float value;
		string text = KTPlayerPrefs.GetString (key);
		// The invariant culture makes "0.5" parse the same on every device locale; empty or
		// unparsable text gives the default.
		if (!float.TryParse (text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) {
			return defaultValue;
		}
		return value;
	}

	static void SetFloat (string key, float value) {
		// Written in the same culture that GetFloat parses with.
		KTPlayerPrefs.SetString (key, value.ToString (CultureInfo.InvariantCulture));
	}
	#endregion Saving
}
