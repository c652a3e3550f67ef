/*
 * Turns menu button presses and game events into Unity UI state. The play and resume handlers
 * switch GameController's panels before unpausing, and the other methods set texts, visibility,
 * interactability and bar values. Saved values (mode, currency, level, sound levels) go through
 * Controller. Health goes through KTSlider, whose setter clamps the value and raises its low and
 * empty notices, while water and stamina are plain Unity sliders.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The canvas: texts, bars and panels of the menu and game screens, and the menu's buttons.
/// The menu and game panels are GameController's menuUI and gameUI.
/// </summary>
public class UIController : MonoBehaviour {

	#region Variables
	public Text levelText;
	public Text currencyText;
	public Text menuCurrencyText;
	public Text messageText;
	public Text helpText;
	public Text instructionsText;
	public Text adText;
	public Text scoreText;

	public KTSlider healthSlider;
	public Slider waterSlider;
	public Slider staminaSlider;
	public Slider musicSlider;
	public Slider sfxSlider;

	public GameObject gameOverItems;
	public GameObject chatButton;
	public GameObject eatButton;
	public Button gameQuitButton;
	public Button callButton;
	public ChatUIPanel chatPanel;
	#endregion Variables

	void Start () {
		musicSlider.value = Controller.GetMusicValue ();
		sfxSlider.value = Controller.GetSFXValue ();
		GameController.SharedController ().mapToggle.onValueChanged.AddListener (MapToggleChanged);
		UpdateMenuUI ();
	}

	#region Menu Buttons
	/// <summary>
	/// The mode is set before the offline player is created, and the game is unpaused only after
	/// the panels have swapped.
	/// </summary>
	public void PlayOfflinePressed () {
		Controller.gameModeType = GameModeType.kOffline;
		EnableGameUI ();
		DisableMenuUI ();
		GameController.SharedController ().InitializeOfflinePlayer ();
		GameController.SharedController ().PauseGame (false);
	}

	public void PlayOnlinePressed () {
		Controller.gameModeType = GameModeType.kOnlineMultiplayer;
		PhotonMatchMaker.SharedInstance ().JoinLobby ();
	}

	public void ResumePressed () {
		EnableGameUI ();
		DisableMenuUI ();
		GameController.SharedController ().PauseGame (false);
	}

	/// <summary>
	/// The flag and the full map follow the toggle together; DisableMenuUI hides the map again
	/// without changing the flag.
	/// </summary>
	public void MapToggleChanged (bool isOn) {
		GameController.SharedController ().ShowingMap = isOn;
		GameController.SharedController ().fullMiniMap.SetActive (isOn);
	}

	public void ChatPressed () {
		chatPanel.Show (true);
	}
	#endregion Menu Buttons

	#region Panels
	public void EnableGameUI () {
		GameController.SharedController ().gameUI.SetActive (true);
	}

	public void DisableGameUI () {
		GameController.SharedController ().gameUI.SetActive (false);
	}

	/// <summary>
	/// The full-screen map belongs to the menu; MenuPressed shows it again while the toggle is on.
	/// </summary>
	public void DisableMenuUI () {
		GameController.SharedController ().menuUI.SetActive (false);
		GameController.SharedController ().fullMiniMap.SetActive (false);
	}

	public void UpdateMenuUI () {
		menuCurrencyText.text = Controller.GetCurrency ().ToString ();
	}

	/// <summary>
	/// Resets the level text and tops up water and stamina; health is left as it is.
	/// </summary>
	public void UpdateGameUI () {
		UpdateGameplayLevel ();
		RefillWater ();
		RefillStamina ();
	}

	public void ShowGameOverItems () {
		gameOverItems.SetActive (true);
	}

	public void DisableGameQuitButton () {
		gameQuitButton.interactable = false;
	}

	public void SetupChatItems (bool isChatAvailable) {
		chatButton.SetActive (isChatAvailable);
	}

	public void ShowEatButton (bool show) {
		eatButton.SetActive (show);
	}

	public void EnableCallButton (bool enable) {
		callButton.interactable = enable;
	}

	/// <summary>
	/// Saves both sliders and applies them: music to the background, effects to the sound sources.
	/// </summary>
	public void PersistSoundValues () {
		// The values are saved first, then applied: the background gets the music level directly,
		// and ApplyVolume takes no argument.
		Controller.SetMusicValue (musicSlider.value);
		Controller.SetSFXValue (sfxSlider.value);
		SoundManager soundManager = GameController.SharedController ().soundManager;
		soundManager.AdjustBackgroundVolume (musicSlider.value);
		soundManager.ApplyVolume ();
	}
	#endregion Panels

	#region Texts
	public void UpdateGameplayLevel () {
		levelText.text = "Level " + Controller.GetLevel ();
	}

	public void UpdateGameplayCurrencyText (int currency) {
		currencyText.text = currency.ToString ();
	}

	public void SetMessageText (string text) {
		messageText.text = text;
	}

	public void ShowMessageText () {
		messageText.gameObject.SetActive (true);
	}

	public void HideMessageText () {
		messageText.gameObject.SetActive (false);
	}

	public void SetHelpText (string text) {
		helpText.text = text;
	}

	public void ShowHelpText () {
		helpText.gameObject.SetActive (true);
	}

	public void HideHelpText () {
		helpText.gameObject.SetActive (false);
	}

	public void HideInstructionsText () {
		instructionsText.gameObject.SetActive (false);
	}

	public void HideAdText () {
		adText.gameObject.SetActive (false);
	}

	/// <summary>
	/// The score is shown in online games only.
	/// </summary>
	public void SetupScoreText () {
		scoreText.gameObject.SetActive (Controller.gameModeType == GameModeType.kOnlineMultiplayer);
		// The text is reset even when hidden, so it reads "Score: 0" until the first update.
		UpdateScore (0);
	}

	public void UpdateScore (int score) {
		scoreText.text = "Score: " + score;
	}
	#endregion Texts

	#region Bars
	public void InitializeHealth (int health) {
		// MaxValue must come first because its setter clamps the current value: with a maximum of
		// 100 and a call with 150, setting CurrentValue first would leave the bar at 100 of 150.
		healthSlider.MaxValue = health;
		healthSlider.CurrentValue = health;
	}

	public void HealPlayerHealth (float healValue) {
		// The setter clamps to 0..MaxValue, so at 90 of 100, healing by 30 gives 100; a negative
		// value lowers health and can raise the low or empty notices.
		healthSlider.CurrentValue += healValue;
	}

	public void RefillHealth () {
		// Back at or above 20 % clears KTSlider's low flag, so a later fall warns again.
		healthSlider.CurrentValue = healthSlider.MaxValue;
	}

	public void RefillWater () {
		waterSlider.value = waterSlider.maxValue;
	}

	public void RefillStamina () {
		staminaSlider.value = staminaSlider.maxValue;
	}
	#endregion Bars
}
