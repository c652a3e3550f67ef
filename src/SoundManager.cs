/*
 * Creates and drives game audio. Start builds one reusable AudioSource per frequent sound effect
 * plus a looping background source, all attached to the main camera, with volumes from
 * Controller's stored music and SFX values. One-off sounds get a fresh source that is destroyed
 * after the clip length, while the game-won sound loops on its own source until a timer stops it.
 * The background source is switched between menu, cave, day and night music, with day tracks taken
 * in rotation from a saved index. ApplyVolume pushes a new SFX level to the reusable sources and
 * to AdjustVolume subscribers.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {

	/// <summary>
	/// Sources set up elsewhere that follow the music volume and mute state along with
	/// backgroundSource.
	/// </summary>
	public AudioSource[] extraBackgroundSources;
	public AudioClip[] dayBackgroundClips;
	public AudioClip nightBackgroundClip;
	public AudioClip menuBackgroundClip;
	public AudioClip caveClip;
	public AudioClip battleStartClip;
	public AudioClip gameOverClip;
	public AudioClip bossClip;
	public AudioClip eatClip;
	public AudioClip lowEnergyClip;
	public AudioClip taskClip;
	public AudioClip levelUpClip;
	public AudioClip logTouchClip;
	public AudioClip drinkClip;
	public AudioClip bossAttackClip;
	public AudioClip mushroomClip;
	public AudioClip bossDefeatClip;	//individual super boss defeat
	public AudioClip clanBossDefeatClip;	//clan boss defeat
	public AudioClip allBossesDefeatClip;	//all clan bosses defeated
	public AudioClip allSuperBossesDefeatClip;	//all super bosses defeated
	public AudioClip invincibilityClip;
	public AudioClip gameWonClip;
	public AudioClip healthRechargeClip;
	public AudioClip[] callClips;
	public AudioClip clanFoundClip;
	public AudioClip partCompleteClip;
	public AudioClip invasionClip;
	public AudioClip buttonClip;
	public AudioClip questClip;
	public AudioClip foodEatenClip;
	public AudioClip newQuestClip;
	public AudioClip newItemPurchaseClip;
	
	public AudioClip storyPart1CompleteClip;
	public AudioClip cubBornClip;
	public AudioClip ambushClip;
	public AudioClip cubPlayClip;
	
	public AudioClip otherMagicItemClip;
	public AudioClip bookClip;
	public AudioClip potionClip;
	public AudioClip nymphClip;
	public AudioClip craftButtonClip;
	public AudioClip gemFoundClip;
	public AudioClip chestClip;
	public AudioClip wizardClip;
	
	public AudioClip multiplayerWinClip;
	public AudioClip multiplayerLoseClip;

	public AudioClip upgradeClip;
	
	public AudioClip touchQuestionMarkClip;
	
	public AudioClip portalClip;
	
	/// <summary>
	/// Raised by ApplyVolume with the new SFX level so listeners can update their own sources.
	/// </summary>
	public delegate void SoundDelegate(float volume);
	public event SoundDelegate AdjustVolume;

	/// <summary>
	/// Reusable sources, each created once in Start and replayed on demand, so Start must have run
	/// before any Play method that uses them.
	/// </summary>
	private AudioSource eatSource;
	private AudioSource lowEnergySource;
	private AudioSource taskSource;
	private AudioSource backgroundSource;
	private AudioSource logTouchSource;
	private AudioSource drinkSource;
	private AudioSource bossAttackSource;
	private AudioSource mushroomSource;
	private AudioSource invincibilitySource;
	private AudioSource healthRechargeSource;
	private AudioSource callSource;
	private AudioSource clanFoundSource;
	/// <summary>
	/// Looping source for the game-won sound; null whenever no win sound is active.
	/// </summary>
	private AudioSource winSource;
	
	private AudioSource buttonSource;
	private AudioSource questSource;
	private AudioSource foodEatSource;
	private AudioSource newQuestSource;
	private AudioSource newItemPurchaseSource;

	// Use this for initialization
	void Start () {
		// Sound max value is 1f. 
		float musicValue = Controller.GetMusicValue();
		float sfxValue = Controller.GetSFXValue();
		
		eatSource = GetAudioSource(eatClip, sfxValue); 
		lowEnergySource = GetAudioSource(lowEnergyClip, sfxValue); 
		taskSource = GetAudioSource(taskClip, sfxValue); 
		logTouchSource = GetAudioSource(logTouchClip, sfxValue);
		drinkSource = GetAudioSource(drinkClip, sfxValue);
		// The drinking sound repeats until StopDrinkSound.
		drinkSource.loop = true;

		backgroundSource = GetAudioSource(menuBackgroundClip, musicValue); 
		// Stopped and set to loop here; PlayMenuBackgroundSound at the end of Start sets the clip
		// and starts it.
		backgroundSource.Stop();
		backgroundSource.loop = true;
		
		bossAttackSource = GetAudioSource(bossAttackClip, sfxValue); 
		mushroomSource = GetAudioSource(mushroomClip, sfxValue);
		invincibilitySource = GetAudioSource(invincibilityClip, sfxValue);
		healthRechargeSource = GetAudioSource(healthRechargeClip, sfxValue);
		// Starts with the first call clip; PlayCallSound swaps in the clip picked by
		// Controller.GetCallSoundIndex each time, so callClips must not be empty.
		callSource = GetAudioSource(callClips[0], sfxValue);
		clanFoundSource = GetAudioSource(clanFoundClip, sfxValue);
		
		buttonSource = GetAudioSource(buttonClip, sfxValue);
		questSource = GetAudioSource(questClip, sfxValue);
		foodEatSource = GetAudioSource(foodEatenClip, sfxValue);
		newQuestSource = GetAudioSource(newQuestClip, sfxValue);
		newItemPurchaseSource = GetAudioSource(newItemPurchaseClip, sfxValue);
		
		foreach(AudioSource source in extraBackgroundSources)
		{
			source.volume = musicValue;
		}

		PlayMenuBackgroundSound();
	}
	
	void OnDestroy()
	{
		CancelInvoke();
		// Stops and removes a win sound still looping if the manager goes away before its timer
		// fires.
		StopWinSound();
	}
		
	private void PlayTempSource(AudioClip clip)
	{
		AudioSource tempSource = GetAudioSource(clip, Controller.GetSFXValue());
		tempSource.Play();

		// Only the AudioSource component is destroyed, once the clip's length has passed, so
		// overlapping one-off sounds each keep their own source.
		Destroy(tempSource, tempSource.clip.length);
	}
	
	private AudioSource PlayWinTempSource(AudioClip clip)
	{
		AudioSource tempSource = GetAudioSource(clip, Controller.GetSFXValue());
		tempSource.Play();
		// Loop is set after Play; the caller decides when the sound ends.
		tempSource.loop = true;

		return tempSource;
	}
	
	private AudioSource GetAudioSource(AudioClip clip, float volume = 0.75f)
	{
		// Every source is a new component on the main camera's GameObject, so a main camera must
		// exist; playOnAwake false keeps new sources silent until Play.
		AudioSource newSource = Camera.main.gameObject.AddComponent<AudioSource>();
		
		newSource.clip = clip;
		newSource.playOnAwake = false;
		newSource.rolloffMode = AudioRolloffMode.Linear;
		newSource.loop = false;
		newSource.volume = volume;

		return newSource;
	}
	
	/// <summary>
	/// Day flag set by SetIsDayTime, overridden by a TOD_Time found in the scene when game music
	/// starts.
	/// </summary>
	private bool isDay = false;
	
	public void SetIsDayTime(bool isDay)
	{
		this.isDay = isDay;
	}
	
	public void PlayGameBackgroundSound()
	{
		AudioClip playableClip = null;
		// A TOD_Time in the scene takes precedence over the value passed to SetIsDayTime.
		if(FindObjectOfType<TOD_Time>())
		{
			isDay = FindObjectOfType<TOD_Time>().isDay;
		}
		
		if(isDay)
		{
			// Plays the saved track and stores the next one, wrapping to 0: with 3 day clips a
			// saved 2 plays clip 2 and stores 0.
			int index = Controller.GetBackgroundMusicIndex();
			playableClip = dayBackgroundClips[index];
			index = index + 1;
			if(index >= dayBackgroundClips.Length)index = 0;
			Controller.SetBackgroundMusicIndex(index);
			
			CheckForOverlaySound();
		}
		else
		{
			playableClip = nightBackgroundClip;
		}
		
		// The same stop, swap clip, play sequence is used for menu and cave music.
		if(backgroundSource.isPlaying)
		{
			backgroundSource.Stop();
		}
		backgroundSource.clip = playableClip;
		backgroundSource.Play();
	}

	private void CheckForOverlaySound()
	{
		// Flips the stored flag on each day track: a stored 1 becomes 0, and any other value
		// becomes 1.
		int lastOverlayPlayed = KTPlayerPrefs.GetInt("OverlayMusicKey");
		if(lastOverlayPlayed == 1)
		{
			lastOverlayPlayed = 0;
		}
		else
		{
			lastOverlayPlayed = 1;
		}
		KTPlayerPrefs.SetInt("OverlayMusicKey", lastOverlayPlayed);
	}
	
	public void PlayMenuBackgroundSound()
	{
		if(backgroundSource.isPlaying)
		{
			backgroundSource.Stop();
		}
		backgroundSource.clip = menuBackgroundClip;
		backgroundSource.Play();
	}
	
	public void PlayBattleStartSound()
	{
		PlayTempSource(battleStartClip);
	}
	
	public void PlayGameOverSound()
	{
		PlayTempSource(gameOverClip);
	}
	
	public void PlayBossSound()
	{
		PlayTempSource(bossClip);
	}
	
	public void PlayEatSound()
	{
		eatSource.Play();
	}
	
	public void PlayLowEnergySound()
	{
		lowEnergySource.Play();
	}
	
	public void PlayLevelUpSound()
	{
		PlayTempSource(levelUpClip);
	}
	
	public void PlayTaskSound(AudioClip clip = null)
	{
		// A supplied clip replaces taskSource's clip for good, so later calls without a clip
		// replay the last one given.
		if(clip != null)
			taskSource.clip = clip;
		taskSource.Play();
	}
	
	public void MuteBackgroundSource(bool mute)
	{
		backgroundSource.mute = mute;
		
		for (int i = 0; i < extraBackgroundSources.Length; i++) {
			extraBackgroundSources[i].mute = mute;
		}
	}
	
	public void PlayCaveSound()
	{
		if(backgroundSource.isPlaying)
		{
			backgroundSource.Stop();
		}
		backgroundSource.clip = caveClip;
		backgroundSource.Play();
	}
	
	public void PlayNormalBackgroundSound()
	{
		PlayGameBackgroundSound();
	}
	
	public void PlayLogTouchSound()
	{
		logTouchSource.Play();
	}
	
	public void PlayDrinkSound()
	{
		drinkSource.Play();
	}
	
	public void StopDrinkSound()
	{
		if(drinkSource)
		{
			drinkSource.Stop();
		}
	}

	public void PlayBossAttackSound()
	{
		bossAttackSource.Play();
	}
	
	public void PlayMushroomSound()
	{
		mushroomSource.Play();
	}
	
	public void AdjustBackgroundVolume(float volume)
	{
		// Guarded in case the source is gone; sets only the music level and leaves Controller's
		// stored values alone.
		if(backgroundSource)
		{
			backgroundSource.volume = volume;
		}
		
		foreach(AudioSource source in extraBackgroundSources)
		{
			source.volume = volume;
		}
		
	}
	
	public void PlayBossDefeatSound()
	{
		PlayTempSource(bossDefeatClip);
	}
	
	public void PlayClanBossDefeatSound()
	{
		PlayTempSource(clanBossDefeatClip);
	}
	
	public void PlayAllClanBossesDefeatSound()
	{
		PlayTempSource(allBossesDefeatClip);
	}
	
	public void PlayAllBossesDefeatSound()
	{
		PlayTempSource(allBossesDefeatClip);
	}
	
	public void PlayAllSuperBossesDefeatSound()
	{
		PlayTempSource(allSuperBossesDefeatClip);
	}
	
	public void PlayCustomSound(AudioClip clip)
	{
		PlayTempSource(clip);
	}
	
	public void PlayGameWonSound()
	{
		winSource = PlayWinTempSource(gameWonClip);
		float winSourceLength = gameWonClip.length;
		// The looping win sound runs for three clip lengths: a 4 second clip stops after 12
		// seconds.
		Invoke("StopWinSound", winSourceLength * 3);
	}
	
	private void StopWinSound()
	{
		// Also called from OnDestroy, so it must cope with there being no active win sound.
		if(winSource != null)
		{
			winSource.Stop();
			Destroy(winSource);
			winSource = null;
		}
	}

	public void PlayInvincibilitySound()
	{
		invincibilitySource.Play();
	}
	
	public void PlayHealthRechargeSound()
	{
		if(healthRechargeSource)
		{
			healthRechargeSource.Play();
		}
	}

	public void PlayCallSound()
	{
		// Controller.GetCallSoundIndex must return an index within callClips.
		callSource.clip = callClips[Controller.GetCallSoundIndex()];		
		callSource.Play();
	}
	
	public void PlayClanFoundSound()
	{
		clanFoundSource.Play();
	}
	
	public void PlayPartCompleteSound()
	{
		PlayTempSource(partCompleteClip);
	}
	
	public void PlayInvasionSound()
	{
		PlayTempSource(invasionClip);
	}
	
	public void PlayButtonClickSound()
	{
		if(buttonSource)
		{
			buttonSource.Play();
		}
	}
	
	public void PlayQuestSound()
	{
		questSource.Play();
	}

	public void PlayFoodEatenSound()
	{
		foodEatSource.Play();
	}
	
	public void PlayNewQuestSound()
	{
		newQuestSource.Play();
	}
	
	public void PlayNewItemPurchaseSound()
	{
		newItemPurchaseSource.Play();
	}
	
	//Play secondary/cinematic Clips Sounds
	public void PlayStoryPart1CompleteSound()
	{
		PlayTempSource(storyPart1CompleteClip);
	}
	
	public void PlayCubBornSound()
	{
		PlayTempSource(cubBornClip);
	}
	
	public void PlayAmbushSound()
	{
		PlayTempSource(ambushClip);
	}
	
	public void PlayCubPlaySound()
	{
		PlayTempSource(cubPlayClip);
	}
	
	public void PlayOtherMagicItemSound()
	{
		PlayTempSource(otherMagicItemClip);
	}
	
	public void PlayBookSound()
	{
		PlayTempSource(bookClip);
	}
	
	public void PlayPotionSound()
	{
		PlayTempSource(potionClip);
	}
	public void PlayChestSound()
	{
		PlayTempSource(chestClip);
	}
	
	public void PlayNymphSound()
	{
		PlayTempSource(nymphClip);
	}
	
	public void PlayCraftSound()
	{
		PlayTempSource(craftButtonClip);
	}
	
	public void PlayGemFoundSound()
	{
		PlayTempSource(gemFoundClip);
	}
	
	public void PlayWizardSound()
	{
		PlayTempSource(wizardClip);
	}
	
	public void PlayMultiplayerGameOverSound(bool hasWon)
	{
		if(hasWon)
		{
			PlayTempSource(multiplayerWinClip);
		}
		else
		{
			PlayTempSource(multiplayerLoseClip);
		}
	}

	public void PlayUpgradeSound()
	{
		PlayTempSource(upgradeClip);
	}
	
	public void PlayTouchQuestionMarkSound()
	{
		PlayTempSource(touchQuestionMarkClip);
	}
	
	public void PlayPortalSound()
	{
		PlayTempSource(portalClip);
	}
	
	public void ApplyVolume()
	{
		float sfxValue = Controller.GetSFXValue();
		// Listeners get the new level before the manager's own sources are updated; one-off
		// sources already playing keep their old volume.
		if(AdjustVolume != null)
		{
			AdjustVolume(sfxValue);
		}
		// Only the SFX sources change here; backgroundSource and extraBackgroundSources follow
		// AdjustBackgroundVolume instead.
		eatSource.volume = sfxValue;
		lowEnergySource.volume = sfxValue;
		taskSource.volume = sfxValue;
		logTouchSource.volume = sfxValue;
		drinkSource.volume = sfxValue;
		bossAttackSource.volume = sfxValue;
		mushroomSource.volume = sfxValue;
		invincibilitySource.volume = sfxValue;
		healthRechargeSource.volume = sfxValue;
		callSource.volume = sfxValue;
		clanFoundSource.volume = sfxValue;
		buttonSource.volume = sfxValue;
		questSource.volume = sfxValue;
		foodEatSource.volume = sfxValue;
		newQuestSource.volume = sfxValue;
		newItemPurchaseSource.volume = sfxValue;
	}
}
