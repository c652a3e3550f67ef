/*
 * Runs one gameplay scene. It holds the game state that gates input, passes scaled joystick
 * movement to onMove, and drives the timed UI messages, the game-over flow and the quality setup.
 * Start tunes the terrain and camera, resets the counters and leaves the state at NotStarted; half
 * a second later it pauses the game if the menu UI is showing. InitializeOfflinePlayer or
 * StartOnlineGame later put the player into play and raise OnGameStarted. Earned currency goes
 * through UpdateData, which also detects level-ups and counts battle wins, and several labels
 * blink by rescheduling themselves against shared countdown counters.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameController : MonoBehaviour
{

	#region Variables
	/// <summary>
	/// Read-only outside the class; the state changes only through Start, PauseGame,
	/// AdventuresPlayClicked, HideMessagePanel and ShowGameOverItems.
	/// </summary>
	public Constants.GameState GameState
	{
		get {
			return state;
		}
	}

	//delegates
	public delegate void MateDelegate();

	public event MateDelegate MateKilled;
	/// <summary>
	/// Raised with Controller.gameModeType by both InitializeOfflinePlayer and StartOnlineGame, so
	/// subscribers can tell offline and online starts apart.
	/// </summary>
	public Action<GameModeType> OnGameStarted;

	/// <summary>
	/// Invoked at the end of InitializeItems, once the player, camera and minimap are bound;
	/// OnDestroy clears it.
	/// </summary>
	public Action onInitPlayer;
	/// <summary>
	/// Receives joystick input already multiplied by joystickMultiplier, and Vector2.zero when the
	/// drag ends.
	/// </summary>
	public Action<Vector2> onMove;

	// public references
	public KTPlayer player;

	public EnemyGenerator enemyGenerator;
	/// <summary>
	/// Scale applied per axis to raw joystick values; with the defaults, a raw (0.5, 0.5) becomes
	/// (20, 6).
	/// </summary>
	public Vector2 joystickMultiplier = new Vector2 (40f, 12f);
	public SoundManager soundManager;
	public UIController uiController;
	public TutorialController tutorialController;
	public AmbushController amubshController;
	public FamilyController familyController;
	public ScoringController scoringController;
	/// <summary>
	/// Copied onto whichever player InitializeItems binds.
	/// </summary>
	public PlayerSpawnPoint[] spawnPoints;
	public PlayerSpawnPoint[] nearerSpawnPoints;
	public Camera cutSceneCamera;
	public UIJoystick joystick;
	public float mateAttackTimeInSeconds;
	public Light shadowsLight;

	public GameObject miniMap;
	public GameObject fullMiniMap;

	public Transform menuUITransform;
	public Transform miniMapUITransform;
	public Transform gameUITransform;
	public Transform gameOverUITransform;

	public bl_MiniMap smallMiniMap;

	public BackAndForth arrow;

	public FadeInFadeOut fadeInfadeOut;

	public RectTransform removeAdsButtonRectTransform;
	public RectTransform restartButtonRectTransform;
	public RectTransform moreGamesButtonRectTransform;
	public RectTransform resetBossesRectTransform;

	public GameObject defaultUI;
	public GameObject menuUI;
	public GameObject gameUI;
	public CharacterEditor characterEditor;

	public Toggle mapToggle;

	public GameObject magicItemsParent;
	public SurpriseObjectController surpriseObjectController;

	public GameObject giantBossesParent;

	public GameObject[] otherOfflineItems;

	/// <summary>
	/// Set by the first instance to Awake; later instances don't replace it, and SharedController
	/// returns it.
	/// </summary>
	private static GameController sharedInstance;
	[HideInInspector]
	public EffectsHandler effectsHandler;
	/// <summary>
	/// True from joystick start to joystick end, but only while input is allowed; exposed as
	/// UsingControls.
	/// </summary>
	private bool isUsingControls;
	private bool mateAttackEnabled;
	private bool canAttackMate;
	private bool isShowingMap;
	/// <summary>
	/// Running total of currency passed to UpdateData in this scene, shown on the gameplay UI and
	/// reset to 0 in Start.
	/// </summary>
	private int collectedCurrency;
	/// <summary>
	/// Counts positive UpdateData calls in a battles game; the third one ends the game through
	/// BattleWon.
	/// </summary>
	private int battleWonCount;
	/// <summary>
	/// Paid out and added to stored currency when an adventure ends with three stars.
	/// </summary>
	private int adventuresCompleteBonus;
	/// <summary>
	/// Remaining show/hide toggles of the achievement label blink; ShowLabel counts it down.
	/// </summary>
	private int achLabelShowCount;
	private int helpLabelShowCount;
	/// <summary>
	/// Remaining blinks of the low-energy warning; SliderLessThan20 sets it and HideLowEnergyLabel
	/// counts it down.
	/// </summary>
	private int lowEnergyShowCount;
	private int adShowCounter;
	/// <summary>
	/// Last level seen, so UpdateData can detect a rise in Controller.GetLevel.
	/// </summary>
	private int prevLevel;
	/// <summary>
	/// Latches SliderEmpty so the death and game-over sequence runs only once per scene.
	/// </summary>
	private bool isSliderEmptyCalled;
	/// <summary>
	/// Shared latch for the online win and loss paths: whichever runs first decides, and the other
	/// is ignored.
	/// </summary>
	private bool isOnlineGameDecisionTaken;

	private Constants.GameState state;
	[HideInInspector]
	public bool isGameStarted;

	public float gameOverNormalYPos = 60f;
	public float gameOverSpecialYPos = 140f;
	#endregion Variables

	#region Init Methods
	void Awake ()
	{
		if (sharedInstance == null){ 
			sharedInstance = this;
		}

		// Subscribed here and removed in OnDestroy, so the joystick keeps no handlers from a
		// destroyed scene.
		joystick.OnJoystickStart += On_JoystickMoveStart;
		joystick.OnJoystickMove += On_JoystickMove;
		joystick.OnJoystickEnd += On_JoystickMoveEnd;
	}

	// Use this for initialization
	void Start ()
	{
		Resources.UnloadUnusedAssets ();
		// Controller has to be initialised before its quality and level getters are read below.
		Controller.Init ();
		Controller.SetQuality(Controller.GetQuality());
		// Needs a GameObject with exactly this name and a Terrain component; otherwise the next
		// line fails.
		GameObject birdsTerrainObj = GameObject.Find("Terrain - Birds");
		Terrain t = birdsTerrainObj.GetComponent<Terrain>();
			// Lowers terrain detail: triples the allowed heightmap error, turns off its shadows
			// and cuts detail and tree draw distances to a third.
			t.heightmapPixelError *= 3;
			t.castShadows = false;
			t.detailObjectDistance /= 3;
			t.treeDistance /= 3;
		Camera.main.farClipPlane = 200;
		ChangeQuality (true);

		isUsingControls = false;

		collectedCurrency = 0;
		battleWonCount = 0;
		adventuresCompleteBonus = 0;
		achLabelShowCount = 0;
		helpLabelShowCount = 0;

		// Storing the current level here stops the first UpdateData from treating it as a
		// level-up.
		int l_new_level = Controller.GetLevel();
		uiController.UpdateGameplayLevel();

		prevLevel = l_new_level;

		// A value of 0 refreshes the currency and level text without counting a battle win.
		UpdateData (0);

		state = Constants.GameState.kGameStateNotStarted;

		StartCoroutine(HideLoadingPanel());

		Camera.main.GetComponent<KTCamera>().RegisterForPlayerInitEvent();

		// The delay lets the scene settle; PauseGame(true) then sets timeScale to 0 only if the
		// menu is showing.
		Invoke("PauseGameAfterDelay", 0.5f);
	}

	void OnEnable()
	{
		// Handlers are added on every enable and removed in OnDisable, so disabling and
		// re-enabling never subscribes them twice.
		if (KTInApp.SharedController()) {
			// Product ids and display names are paired by index.
			string[] productIds = {"com.quatalin.owl.multiplayer.removeads", "com.quatalin.owl.multiplayer.adventurepoints30000", "com.quatalin.owl.multiplayer.adventurepoints99000"};
			string[] productNames = {"Remove Ads", "30000 Adventure Points", "990000 Adventure Points"};
			KTInApp.SharedController().InitializeInApps(productIds, productNames, false, true);
			KTInApp.SharedController().KTPurchaseSuccessful += PurchaseSuccessful;
			KTInApp.SharedController().KTPurchaseFailed += PurchaseFailed;
			KTInApp.SharedController().KTRestorePurchaseSuccessful += RestoreSuccessful;
			KTInApp.SharedController().KTRestorePurchaseFailed += RestoreFailed;
		}
	}

	void OnDisable()
	{
		if (KTInApp.SharedController()) {
			KTInApp.SharedController().KTPurchaseSuccessful -= PurchaseSuccessful;
			KTInApp.SharedController().KTPurchaseFailed -= PurchaseFailed;
			KTInApp.SharedController().KTRestorePurchaseSuccessful -= RestoreSuccessful;
			KTInApp.SharedController().KTRestorePurchaseFailed -= RestoreFailed;
		}
	}

	void OnDestroy()
	{
		joystick.OnJoystickStart -= On_JoystickMoveStart;
		joystick.OnJoystickMove -= On_JoystickMove;
		joystick.OnJoystickEnd -= On_JoystickMoveEnd;

		onInitPlayer = null;
		CancelInvoke();
		if (sharedInstance != null) {
			Destroy(sharedInstance);
		}
	}
	#endregion Init Methods

	void PurchaseSuccessful(string productId)
	{
		print ("purchase success of "+productId);
		// Purchases and restores both go through CheckForReward, so a restore grants the same
		// reward as a purchase.
		CheckForReward(productId);
	}
	
	void PurchaseFailed(string error)
	{
		print ("purchase failed with error "+error);
	}
	
	void RestoreFailed(string error)
	{
		print ("restore failed with error "+error);
	}
	
	void RestoreSuccessful(string productId)
	{
		print ("restore success of "+productId);
		CheckForReward(productId);
	}

	/// <summary>
	/// Matches the exact product id string; an unknown id grants nothing.
	/// </summary>
	void CheckForReward(string productId)
	{
		if (productId.Equals ("com.quatalin.owl.multiplayer.removeads")) {
			Controller.isProVersion = true;
			Controller.PurchaseRemoveAds();
			// The game-over buttons are rearranged only if that panel is currently visible.
			if (uiController.gameOverItems.activeSelf) {
				UpdateGameOverUI();
			}
		}
		else if (productId.Equals ("com.quatalin.owl.multiplayer.adventurepoints30000")) {
			Controller.UpdateCurrency (30000);
			uiController.UpdateMenuUI();
			// Refreshes the gameplay currency text after the stored balance changes.
			UpdateData(0);
		}
		else if (productId.Equals ("com.quatalin.owl.multiplayer.adventurepoints99000")) {
			Controller.UpdateCurrency (99000);
			uiController.UpdateMenuUI();
			UpdateData(0);
		}
	}

	void PauseGameAfterDelay()
	{
		if (menuUITransform.gameObject.activeSelf) {
			PauseGame(true);
		}
	}
	
	/// <summary>
	/// After one second, games other than adventures start HideMessagePanel, which moves the state
	/// to Started 4.5 seconds later; adventures wait for AdventuresPlayClicked.
	/// </summary>
	IEnumerator HideLoadingPanel()
	{
		yield return new WaitForSeconds(1);
		if (Controller.GetGameType () != Constants.GameType.kGameTypeAdventures) {
			StartCoroutine (HideMessagePanel ());
			if (Controller.GetGameType () == Constants.GameType.kGameTypeBattles) {
				soundManager.PlayBattleStartSound ();
			}
		}
		miniMap.SetActive (true);
		// Replaces all of the player's rigidbody constraints with rotation-only freezing, which
		// frees its position.
		player.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.FreezeRotation;
		StartCoroutine (EnableComps());

		StartCoroutine(player.SetupStartingSound());
	}

	IEnumerator EnableComps()
	{
			yield return new WaitForSeconds (0.5f);
	}

	#region Update Handling
	void Update ()
	{
		// Escape also reports the Android back button in Unity.
		if (Input.GetKeyDown (KeyCode.Escape)) {
			Application.Quit ();
		}
	}

	/// <summary>
	/// Called when energy runs out. Online, the death is credited to
	/// PhotonMatchMaker.localPlayerAttackerId; offline it uses -1 and the game-over panel follows
	/// two seconds later.
	/// </summary>
	public void SliderEmpty ()
	{
		if (!isSliderEmptyCalled) {
			isSliderEmptyCalled = true;
			int attackerId = -1;
			if (Controller.gameModeType == GameModeType.kOnlineMultiplayer) {
				attackerId = PhotonMatchMaker.localPlayerAttackerId;
			}
			player.Die (attackerId);
			uiController.DisableGameQuitButton();
			if (Controller.gameModeType == GameModeType.kOnlineMultiplayer) {
				ShowOnlineGameLost();
			}
			else {
				Invoke ("ShowGameOverItemsAndAd", 2f);
			}
		}
	}

	void ShowGameOverItemsAndAd()
	{
		ShowGameOverItems();
		AdManager.ShowInterstial(false);
	}

	/// <summary>
	/// Six cycles of 0.5 s shown and 0.5 s hidden: the count goes 6, 5 … 0, so the warning appears
	/// six times over about six seconds.
	/// </summary>
	public void SliderLessThan20(string text)
	{
		soundManager.PlayLowEnergySound();
		lowEnergyShowCount = 6;
		uiController.SetMessageText (text);
		ShowLowEnergyLabel ();
	}

	private void HideMessageLabel ()
	{
		uiController.HideMessageText();
		if (arrow.enabled) {
			arrow.gameObject.SetActive(false);
			arrow.enabled = false;
		}
	}

	private void HideAdText ()
	{
		uiController.HideAdText ();
	}

	private void ShowLowEnergyLabel ()
	{
		uiController.ShowMessageText();
		Invoke("HideLowEnergyLabel", 0.5f);
	}

	private void HideLowEnergyLabel ()
	{
		lowEnergyShowCount--;
		uiController.HideMessageText();
		if (lowEnergyShowCount > 0) {
			// The chain stops once the counter reaches 0; ShowGameOverItems cancels both invokes
			// to cut it short.
			Invoke ("ShowLowEnergyLabel", 0.5f);
		}
	}
	

	
	private void BattleWon ()
	{
		ShowGameOverItems();
	}
	
	/// <summary>
	/// The Ended check makes repeated calls do nothing. stars defaults to -1, so only a call
	/// passing exactly 3 pays the bonus, unlocks the next adventure and records three stars.
	/// </summary>
	private void ShowGameOverItems (int stars = -1)
	{
		if (state != Constants.GameState.kGameStateEnded) {
			state = Constants.GameState.kGameStateEnded;
			enemyGenerator.StopGeneration ();
			if (Controller.GetGameType () == Constants.GameType.kGameTypeAdventures) {
				if (stars == 3) {
					UpdateData (adventuresCompleteBonus);
					Controller.UpdateCurrency (adventuresCompleteBonus);
					Controller.UnlockAdventure (Controller.adventureNumber + 1);
					Controller.SetAventureStars (Controller.adventureNumber, 3);
					player.BecomeIdle(true);
				}
			}
			else {
				UpdateGameOverUI();
			}
			// Stops the low-energy blink so it doesn't reappear over the game-over panel.
			CancelInvoke ("ShowLowEnergyLabel");
			CancelInvoke ("HideLowEnergyLabel");
			uiController.HideMessageText ();
			uiController.ShowGameOverItems();
			
			soundManager.PlayGameOverSound ();
		}
	}

	void UpdateGameOverUI()
	{
		// Once ads are removed, or on BlackBerry, the remove-ads button is hidden and the other
		// three buttons move up 113 units to close the gap.
		if (Controller.IsRemoveAdsPurchased() || Application.platform == RuntimePlatform.BlackBerryPlayer) {
			removeAdsButtonRectTransform.gameObject.SetActive (false);
			moreGamesButtonRectTransform.anchoredPosition = new Vector2(moreGamesButtonRectTransform.anchoredPosition.x, moreGamesButtonRectTransform.anchoredPosition.y + 113);
			restartButtonRectTransform.anchoredPosition = new Vector2(restartButtonRectTransform.anchoredPosition.x, restartButtonRectTransform.anchoredPosition.y + 113);
			resetBossesRectTransform.anchoredPosition = new Vector2(resetBossesRectTransform.anchoredPosition.x, resetBossesRectTransform.anchoredPosition.y + 113);
		}
		
		// Reset bosses appears only when all bosses, all super bosses and all enemy clans are
		// defeated.
		bool canShowResetBosses = Controller.AreAllBossesDefeated() && Controller.AreAllSuperBossesDefeated() && Controller.AreAllEnemyClansDefeated();
		resetBossesRectTransform.gameObject.SetActive(canShowResetBosses);
	}
	
	private void LoadLevel (string levelName)
	{
		Resources.UnloadUnusedAssets ();
		SceneManager.LoadScene (levelName);
	}
	
	private IEnumerator HideMessagePanel ()
	{
		yield return new WaitForSeconds (4.5f);
		state = Constants.GameState.kGameStateStarted;
	}
	
	void HideInstructionsMessage ()
	{
		uiController.HideInstructionsText();
	}

	#endregion Update Handling


	/// <summary>
	/// Input is passed on only in the Started state, so paused, not-started and ended games ignore
	/// the joystick.
	/// </summary>
	void On_JoystickMoveStart(Vector2 moveValue)
	{
		if (CanInteract && HasGameStarted) {
			if (onMove != null) {
				onMove(new Vector2(moveValue.x * joystickMultiplier.x , moveValue.y * joystickMultiplier.y) );
			}
				isUsingControls = true;

		}
	}

	void On_JoystickMove(Vector2 moveValue)
	{
		if (CanInteract && HasGameStarted) {
			if (onMove != null) {
				onMove(new Vector2(moveValue.x * joystickMultiplier.x , moveValue.y * joystickMultiplier.y) );
			}
		}
	}

	void On_JoystickMoveEnd(Vector2 moveValue)
	{
		if (CanInteract && HasGameStarted) {
			if (onMove != null) {
				onMove(Vector2.zero);
			}
			isUsingControls = false;
		}
	}

	void CheckKeyboardControls ()
	{
	}

	#region Get/Set
	public static GameController SharedController ()
	{
		return sharedInstance;
	}
	
	public bool UsingControls {
		get {
			return isUsingControls;
		}
	}
	
	/// <summary>
	/// True only in Started; Paused and Ended both block interaction.
	/// </summary>
	public bool CanInteract {
		get {
			if (state == Constants.GameState.kGameStateStarted) {
				return true;
			}
			return false;
		}
	}
	
	public bool CanAttackMate {
		get {
			return canAttackMate;
		}
		set {
			canAttackMate = value;
		}
	}
	
	/// <summary>
	/// True in every state except NotStarted, including Paused and Ended.
	/// </summary>
	public bool HasGameStarted {
		get {
			if (state == Constants.GameState.kGameStateNotStarted) {
				return false;
			}
			return true;
		}
	}
	
	public bool ShowingMap {
		get {
			return isShowingMap;
		}
		set {
			isShowingMap = value;
		}
	}
	#endregion Get/Set
	
	#region Public Methods
	public void UpdateData (int val, Constants.EnemyType type = Constants.EnemyType.kEnemyNone, Constants.ExtraType extra = Constants.ExtraType.kExtraNone)
	{
		collectedCurrency += val;
		uiController.UpdateGameplayCurrencyText (collectedCurrency);

		int currentLevel = Controller.GetLevel ();
		uiController.UpdateGameplayLevel();
		// A level-up plays a sound and blinks "Level Up" five toggles; prevLevel moves forward so
		// it fires once per level.
		if (currentLevel > prevLevel) {
			prevLevel = currentLevel;
			soundManager.PlayLevelUpSound ();
			ShowAchNotification ("Level Up", 5);
		}
		// Only positive amounts count toward the three battle wins.
		if (val > 0 && Controller.GetGameType () == Constants.GameType.kGameTypeBattles) {
			UpdateBattleWonCount ();
		}
	}
	
	public void ReduceEnemies (Enemy enemy)
	{
		enemyGenerator.ReduceEnemies (enemy);
	}
	
	/// <summary>
	/// Unpausing always sets Started, whatever the earlier state was, so calling it after game over
	/// returns the game to play.
	/// </summary>
	public void PauseGame (bool isPaused)
	{
		if (isPaused) {
			state = Constants.GameState.kGameStatePaused;
			Time.timeScale = 0;
		} else {
			state = Constants.GameState.kGameStateStarted;
			Time.timeScale = 1;
		}
	}
	#endregion Public Methods

	#region UI Methods
	public void HomePressed ()
	{
		LoadLevel("MenuScene");
	}
	
	public void RestartPressed ()
	{
		// Time.timeScale is global and survives scene loads, so it must be restored before
		// reloading after a pause.
		Time.timeScale = 1;
		LoadLevel (SceneManager.GetActiveScene().name);
	}

	public void HealPlayer(float healVal)
	{
		uiController.HealPlayerHealth (healVal);
	}

	private void UpdateBattleWonCount ()
	{
		battleWonCount++;
		// Fires on exactly the third win; later wins only raise the counter.
		if (battleWonCount == 3) {
			BattleWon ();
		}
	}

	/// <summary>
	/// The first press starts an adventure scene waiting at NotStarted; later presses move to the
	/// next adventure (up to 12) and reload the scene.
	/// </summary>
	public void AdventuresPlayClicked ()
	{
		if (HasGameStarted == false) {
			state = Constants.GameState.kGameStateStarted;
		} else {
			if (Controller.adventureNumber < 12) {
				Controller.adventureNumber++;
			}
			RestartPressed ();
		}
	}

	public void CallEnemyGenerator()
	{
		enemyGenerator.Init ();
	}

	public void UpgradesPressed()
	{
		Controller.shouldSwitchToUpgrades = true;
		HomePressed ();
	}

	public void AskForHelp()
	{
		Constants.HelpState helpState = player.CallFamilyMembers();
		// Nothing happens when the player is dead or the help call reports no enemy.
		if (player.State != Constants.PlayerState.kPlayerDead && helpState != Constants.HelpState.kHelpNoEnemy) {
			#region Audio / Help Labels
			string l_text = "You don't have any Soliders yet";
			if (helpState == Constants.HelpState.kHelpOn) {
				l_text = "Help is on the Way";
			}
			soundManager.PlayCallSound();
			uiController.SetHelpText (l_text);
			uiController.ShowHelpText();
			// Cancelling first restarts the two-second timer, so repeated presses keep the label
			// up longer.
			CancelInvoke ("RemoveHelpLabel");
			Invoke("RemoveHelpLabel", 2f);
			#endregion Audio / Help Labels
			player.Howl(true);
		}
	}

	private void RemoveHelpLabel()
	{
		CancelInvoke("RemoveHelpLabel");
		uiController.HideHelpText();
	}
	
	public void ShowFamilyAlert ()
	{
		ShowAchNotification ("You found a\nfamily member!!", 5);
	}
	
	public void ShowBossAlert ()
	{
		soundManager.PlayBossSound();
		ShowAchNotification ("Boss Defeated", 5);
	}
	
	public void ShowSuperBossAlert ()
	{
		soundManager.PlayBossSound();
		ShowAchNotification ("Super Boss Defeated", 5);
	}

	public void ShowEnemyClanAlert ()
	{
		soundManager.PlayBossSound();
		ShowAchNotification ("Enemy Clan Defeated", 5);
	}

	public void ShowGameWonAlert()
	{
		Invoke ("ShowGameWon", 1f);
	}

	private void ShowGameWon()
	{
		soundManager.PlayGameWonSound();
		ShowAchNotification ("You Won The Game!!!!", 40);
	}

	/// <summary>
	/// Each 0.25 s step toggles the label and counts down. With a count of 5: hide(4), show(3),
	/// hide(2), show(1), hide(0), then it stops hidden after 1.25 s.
	/// </summary>
	IEnumerator ShowLabel (bool show)
	{
		yield return new WaitForSeconds (0.25f);
		if (show) {
			uiController.ShowMessageText();
		} else {
			uiController.HideMessageText();
		}
		achLabelShowCount--;
		if (achLabelShowCount <= 0) {
			achLabelShowCount = 0;
			uiController.HideMessageText();
		} else {
			CallLabelAgain(!show);
		}
	}
	
	void CallLabelAgain (bool show)
	{
		// Started by name so StopCoroutine("ShowLabel") in ShowAchNotification and ShowMessage can
		// stop the chain; Unity's name-based stop only affects coroutines started by name.
		StartCoroutine ("ShowLabel", show);
	}

	IEnumerator ShowHelpLabel (bool show)
	{
		yield return new WaitForSeconds (0.25f);
		if (show) {
			uiController.ShowHelpText();
		} else {
			uiController.HideHelpText();
		}
		helpLabelShowCount--;
		if (helpLabelShowCount <= 0) {
			helpLabelShowCount = 0;
			uiController.HideHelpText();
		} else {
			CallHelpLabelAgain(!show);
		}
	}

	void CallHelpLabelAgain (bool show)
	{
		// Started with an IEnumerator, so this chain can't be stopped by name; it runs until
		// helpLabelShowCount reaches 0.
		StartCoroutine (ShowHelpLabel (show));
	}
	
	/// <summary>
	/// Stops any running blink before resetting the counter, so only one chain toggles the label at
	/// a time.
	/// </summary>
	public void ShowAchNotification (string text, int val = 5)
	{
		StopCoroutine ("ShowLabel");
		achLabelShowCount = val;
		uiController.SetMessageText (text);
		uiController.ShowMessageText();
		StartCoroutine ("ShowLabel", false);
	}

	public void ShowTaskComplete ()
	{
		ShowAchNotification ("Task Complete", 8);
	}

	public IEnumerator ShowMessageAfterDelay (string msg, float delay)
	{
		yield return new WaitForSeconds(delay);
		ShowMessage(msg, 3);
	}

	public IEnumerator ShowAchNotificationAfterDelay (string msg, float delay)
	{
		yield return new WaitForSeconds(delay);
		ShowAchNotification (msg, 16);
	}
	
	private void ShowTaskNotification (string text, int val = 5)
	{
		helpLabelShowCount = val;
		uiController.SetHelpText (text);
		uiController.ShowHelpText();
		StartCoroutine (ShowHelpLabel (false));
	}
	
	private void CheckForMateAttack ()
	{
		canAttackMate = true;
	}

	public void RefillEnergy()
	{
		uiController.RefillHealth ();
		soundManager.PlayHealthRechargeSound ();
	}

	public void ResetJoystick ()
	{
	}
	
	public void ShowTaskText(string text)
	{
		ShowTaskNotification (text, 5);
	}
	
	public void ShowMateAttackText ()
	{
		ShowAchNotification ("Your Mate Is Under Attack\nreturn home", 5);
	}
	
	/// <summary>
	/// Stops the blink and any pending hide, then keeps the message steady for delay seconds.
	/// </summary>
	public void ShowMessage (string text, float delay = 3f)
	{
		StopCoroutine ("ShowLabel");
		CancelInvoke ("HideMessageLabel");
		uiController.SetMessageText (text);
		uiController.ShowMessageText ();
		Invoke ("HideMessageLabel", delay);
	}
	
	public void StopSaveTimer ()
	{
	}
	
	public void MenuPressed()
	{
		player.StopRunningSound();
		menuUI.SetActive (true);
		gameUI.SetActive (false);
		PauseGame (true);
		if (ShowingMap) {
			fullMiniMap.SetActive (true);
		}
	}

	public void MapPressed () //just to show map from battles 
	{
		// Only offline games pause here; online play keeps running behind the map menu.
		if (Controller.gameModeType == GameModeType.kOffline) {
			PauseGame (true);
		}
		player.StopRunningSound ();
		menuUI.SetActive (true);
		gameUI.SetActive (false);
		
		if (ShowingMap) {
			fullMiniMap.SetActive (true);
		}

		mapToggle.isOn = true;
	}
	
	public void RefillEverything ()
	{
		RefillEnergy ();
		uiController.RefillWater ();
		uiController.RefillStamina ();
	}

	public void RefillWater ()
	{
		uiController.RefillWater ();
	}
	
	/// <summary>
	/// Unlike ShowMessage, this leaves a running blink and any earlier scheduled hide in place.
	/// </summary>
	public void ShowTipText (string text, float delay = 5f)
	{
		uiController.SetMessageText (text);
		uiController.ShowMessageText();
		Invoke ("HideMessageLabel", delay);
	}
	
	public void ChangeQuality (bool reScaleUI)
	{
		// Soft shadows only on High quality and never on BlackBerry; otherwise the light casts
		// none.
		if (Controller.GetQuality () != Constants.Quality.kQualityHigh || Application.platform == RuntimePlatform.BlackBerryPlayer) {
			shadowsLight.shadows = LightShadows.None;
		}
		else {
			shadowsLight.shadows = LightShadows.Soft;
		}
	}
	
	public void ShowEditScreen ()
	{
		defaultUI.SetActive (false);
		miniMap.SetActive (false);
	}
	
	public void HideEditScreen ()
	{
		defaultUI.SetActive (true);
		miniMap.SetActive (true);
		if (player) {
			player.UpdateMaterial (0);
		}
	}
	#endregion UI Methods

	public void StartFly ()
	{
		player.StartHighFly ();
	}

	public void EndFly ()
	{
		player.EndHighFly ();
	}

	public void StopJoystickMovement ()
	{
		// Ends the joystick drag as if it were released.
		joystick.OnEndDrag (null);
	}
	
	#region Online / Offline games
	void ShowStartingMessage()
	{
		// The start count is stored in KTPlayerPrefs, so only the first five offline starts show
		// this message.
		int val = KTPlayerPrefs.GetInt("OfflineGameStart");
		++val;
		KTPlayerPrefs.SetInt("OfflineGameStart", val);
		if (val <= 5) {
			ShowAchNotification("Build your Magic and Skills in the Offline Map", 20);
		}
	}

	void CheckForGiantBosses ()
	{
		if (giantBossesParent) {
			// Giant bosses are active only after all magic items are collected.
			giantBossesParent.SetActive (Controller.AreAllMagicItemsCollected ());
		}
	}

	void EnableOtherOfflineItems(bool enable)
	{
		for (int i = 0; i < otherOfflineItems.Length; ++i) {
			otherOfflineItems[i].gameObject.SetActive(enable);
		}
	}
	public void InitializeOfflinePlayer ()
	{
		// Loads the player prefab from Resources and removes its Photon view, network character
		// and network health components, including the health's energy bar, so the offline copy
		// runs without networking.
		KTPlayer playerPrefab = (KTPlayer) Resources.Load ("Player", typeof(KTPlayer));
		KTPlayer newPlayer = Instantiate (playerPrefab);
		newPlayer.transform.position = playerPrefab.transform.position;
		newPlayer.transform.localScale = Vector3.one;

		Destroy (newPlayer.gameObject.GetComponent<PhotonView> ());
		Destroy (newPlayer.gameObject.GetComponent<NetworkCharacter> ());
		
		Destroy (newPlayer.gameObject.GetComponent<NetworkHealth> ().energyBar.transform.gameObject);
		Destroy (newPlayer.gameObject.GetComponent<NetworkHealth> ());

		if (magicItemsParent) {
			magicItemsParent.SetActive (true);
		}

		EnableOtherOfflineItems (true);
		CheckForGiantBosses ();
		
		uiController.InitializeHealth (Controller.GetStrength());
		// The player must be bound before the enemy generator and ambush schedule start, and
		// OnGameStarted is raised last.
		InitializeItems (newPlayer);
		
		ShowStartingMessage ();
		
		enemyGenerator.Init ();
		
		amubshController.ScheduleAmbush ();

		if (OnGameStarted != null) {
			OnGameStarted(Controller.gameModeType);
		}
	}
	
	/// <summary>
	/// Rebinds the player field, points the follow camera and minimap at the new player, turns off
	/// the main camera's AudioListener and parents the camera to the player; GoBackToMainMenu
	/// reverses the parenting and the listener.
	/// </summary>
	public void InitializeItems (KTPlayer player)
	{
		this.player = player;
		this.player.spawnPoints = spawnPoints;

		if (FindObjectOfType<SmoothFollow> ()) {
			FindObjectOfType<SmoothFollow> ().target = player.transform;
			FindObjectOfType<SmoothFollow> ().lookAtTransform = player.transform;
		}
		if (FindObjectOfType<bl_MiniMap> ()) {
			FindObjectOfType<bl_MiniMap> ().m_Target = player.gameObject;
		}

		effectsHandler = FindObjectOfType<EffectsHandler> ();

		Camera.main.GetComponent<AudioListener> ().enabled = false;

		Camera.main.transform.SetParent (player.transform);
		
		if (onInitPlayer != null) {
			onInitPlayer();
		}
		
		soundManager.PlayGameBackgroundSound ();
		
		isGameStarted = true;

		if (surpriseObjectController) {
			surpriseObjectController.Init ();
		}

		uiController.SetupScoreText ();
		uiController.SetupChatItems (ChatController.SharedController().IsChatAvailable());
	}

	/// <summary>
	/// Unpauses into Started and hides the offline-only objects, magic items and giant bosses
	/// before raising OnGameStarted.
	/// </summary>
	public void StartOnlineGame ()
	{
		uiController.EnableGameUI();
		uiController.DisableMenuUI();
		
		uiController.PersistSoundValues ();
		uiController.UpdateGameUI ();

			PauseGame (false);

		EnableOtherOfflineItems (false);

		if (magicItemsParent) {
			magicItemsParent.SetActive (false);
		}

		if (giantBossesParent) {
			giantBossesParent.SetActive (false);
		}

		if (OnGameStarted != null) {
			OnGameStarted(Controller.gameModeType);
		}
	}

	public void ShowOnlineGameWon ()
	{
		if (!isOnlineGameDecisionTaken) {
			isOnlineGameDecisionTaken = true;
			// Shows the win message for twenty toggles, counts the victory and returns to the menu
			// after six seconds.
			ShowAchNotification("You are the Last Survivor! You won the Game!", 20);
			soundManager.PlayMultiplayerGameOverSound (true);
			uiController.DisableGameQuitButton();
			Invoke("GoBackToMainMenu", 6);
			scoringController.IncreaseVictories ();
		}
	}

	IEnumerator ShowGiantBossesMessage()
	{
		// Waits seven seconds before announcing, then activates the bosses if all magic items are
		// collected.
		yield return new WaitForSeconds(7);
		ShowAchNotification("New Giant Bosses have appeared!!", 20);
		CheckForGiantBosses ();
	}

	void ShowOnlineGameLost ()
	{
		if (!isOnlineGameDecisionTaken) {
			isOnlineGameDecisionTaken = true;
			ShowAchNotification("You Died! You lost the Game!", 20);
			soundManager.PlayMultiplayerGameOverSound (false);
			uiController.DisableGameQuitButton();
			Invoke("GoBackToMainMenu", 6);
		}
	}

	void GoBackToMainMenu()
	{
		// Detaches the camera from the player and turns its listener back on before leaving the
		// Photon room and reloading the scene.
		Camera.main.transform.SetParent(transform.parent);
		if (Camera.main.GetComponent<AudioListener> ()) {
			Camera.main.GetComponent<AudioListener> ().enabled = true;
		}
		PhotonMatchMaker.SharedInstance().LeaveRoom();
		RestartPressed();
		AdManager.ShowInterstial(false);
	}
	#endregion Online / Offline games

	public void PortPressed ()
	{
		// Expects a PortalController on the same GameObject; a target of Vector3.zero means there
		// is no destination, and the player doesn't move.
		PortalController port = GetComponent<PortalController>();

		Vector3 targetPos = port.GetTargetPosition();
		if (targetPos != Vector3.zero) {
			player.Port(targetPos);
		}
	}

}
