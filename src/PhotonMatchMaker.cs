/*
 * Matches players over Photon and starts the online game. JoinLobby connects if needed, or joins
 * the lobby, or joins a random room. A failed random join creates a room capped at maxPlayers.
 * Every join, arrival or departure before the match re-runs CheckForGameStart, which starts the
 * game when the room is full or when the popup timer ends. StartGame closes the room, spawns the
 * local player at an ID-ordered spawn point and sets up the game. LeaveRoom ends a match and fires
 * onGameEnd.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class PhotonMatchMaker : Photon.PunBehaviour
{
	public System.Action onGameEnd;
	/// <summary>
	/// BonusWizard waits this long after requesting ownership before sending its RPC.
	/// </summary>
	public const float ownershipTransferCallDelay = 0.5f;
	public static int localPlayerAttackerId = -1;

	public MatchMakerPopup matchMakerPopup;
	public int maxPlayers = 2;

	private static PhotonMatchMaker sharedInstance;
	/// <summary>
	/// Set when JoinLobby is called while disconnected, and consumed by OnConnectedToMaster once
	/// the connection is made.
	/// </summary>
	private bool shouldJoinLobby = false;
	private bool isGameInProgress = false;
	/// <summary>
	/// Recorded in StartGame so a disconnect can tell whether the local player is the only one
	/// left.
	/// </summary>
	private int myId;

	private const string version = "1.0";

	private void Awake()
	{
		sharedInstance = this;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	private void Start()
	{
		ConnectToServer();
		matchMakerPopup.onTimerEnd += OnTimerEnd;
		matchMakerPopup.onCloseButtonPressed += OnPopupClosePressed;
	}

	private void OnDestroy()
	{
		matchMakerPopup.onTimerEnd -= OnTimerEnd;
		matchMakerPopup.onCloseButtonPressed -= OnPopupClosePressed;
		LeaveRoom();
		onGameEnd = null;
		Destroy(sharedInstance);
	}

	private void OnApplicationPause(bool pause)
	{
		if (pause && LeaveRoom())
		{
			// Pausing while in a room leaves it and reloads the current scene.
			UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		}
	}

	private void OnTimerEnd()
	{
		StartGame();
	}

	private void OnPopupClosePressed()
	{
		// Clearing the flag cancels the lobby join that was waiting for the connection.
		if (shouldJoinLobby)
		{
			shouldJoinLobby = false;
		}
		LeaveRoom();
	}

	private void ConnectToServer()
	{
		if (!PhotonNetwork.connectedAndReady)
		{
			PhotonNetwork.ConnectUsingSettings(version);
		}
		string userName = Controller.GetUserName();
		ChatController.SharedController().Init(version, userName);
	}

	private void CheckForGameStart()
	{
		// A hidden popup means the player closed matchmaking, so the room is abandoned.
		if (!matchMakerPopup.IsVisible())
		{
			LeaveRoom();
			return;
		}

		int numPlayers = PhotonNetwork.room.PlayerCount;
		int capacity = PhotonNetwork.room.MaxPlayers;
		// With capacity 2 and 1 player, remaining is 1, so the text reads "1 more Player!".
		int remaining = capacity - numPlayers;
		string playerString = "Player";
		if (remaining > 1)
		{
			playerString = "Players";
		}
		matchMakerPopup.Show("Joined Game. Waiting for " + remaining + " more " + playerString + "!");
		matchMakerPopup.ShowLeaveButton(true);
		matchMakerPopup.ShowCloseButton(false);

		// A full room starts at once. A lone player stops the timer. A partial room runs the
		// timer, and OnTimerEnd then starts the game without waiting for more players.
		if (numPlayers == capacity)
		{
			StartGame();
		}
		else if (numPlayers == 1)
		{
			matchMakerPopup.StopTimer();
		}
		else
		{
			matchMakerPopup.StartTimer();
		}
	}

	private void StartGame()
	{
		// Closing the room keeps new players out once the match begins.
		PhotonNetwork.room.IsOpen = false;
		matchMakerPopup.Hide();
		matchMakerPopup.ShowLeaveButton(false);
		matchMakerPopup.ShowCloseButton(false);

		PhotonPlayer[] players = PhotonNetwork.playerList;
		// Sorting by ID gives every client the same order, so each player gets a distinct spawn
		// point. With IDs 3 and 1, the sorted order is 1, 3, and player 3 uses spawnPoints[1].
		// There must be at least as many spawn points as players.
		players = players.ToList().OrderBy(p => p.ID).ToArray();
		int myIndex = 0;
		for (int i = 0; i < players.Length; i++)
		{
			if (players[i].IsLocal)
			{
				myIndex = i;
				break;
			}
		}

		Camera.main.GetComponent<AudioListener>().enabled = false;

		PlayerSpawnPoint[] spawnPoints = GameController.SharedController().spawnPoints;

		Vector3 location = spawnPoints[myIndex].transform.position + new Vector3(0, 2, 0);
		int textureIndex = Controller.GetTextureIndex(0);
		int tatooIndex = Controller.GetTatooIndex(0);
		int str = Controller.GetStrength();
		string username = Controller.GetUserName();

		myId = players[myIndex].ID;

		// The instantiation data carries the player's texture, tattoo, strength and name to every
		// client.
		GameObject player = PhotonNetwork.Instantiate("Player", location, Quaternion.identity, 0, new object[]{ textureIndex, tatooIndex, str, username });
		GameController.SharedController().StartOnlineGame();
		GameController.SharedController().InitializeItems(player.GetComponent<KTPlayer>());
		GameController.SharedController().surpriseObjectController.SetupStartingMagicItem(player.GetComponent<KTPlayer>());
		GameController.SharedController().uiController.chatPanel.RegisterForMessages();

		// Only the master client generates enemies, so they are created once for the room.
		if (PhotonNetwork.isMasterClient && GetComponent<NetworkEnemyGenerator>())
		{
			GetComponent<NetworkEnemyGenerator>().GenerateEnemies();
		}

		if (GetComponent<NetworkFoodConfigurer>())
		{
			GetComponent<NetworkFoodConfigurer>().ConfigureFoodItems();
		}

		isGameInProgress = true;
		PhotonNetwork.player.NickName = username;
	}

	private void JoinRandomRoom()
	{
		PhotonNetwork.JoinRandomRoom();
		matchMakerPopup.Show("Finding Games...");
	}

	public static PhotonMatchMaker SharedInstance()
	{
		return sharedInstance;
	}

	#region Photon.PunBehavior Callbacks

	public override void OnConnectedToMaster()
	{
		print ("Photon Connected!");
		if (shouldJoinLobby)
		{
			shouldJoinLobby = false;
			matchMakerPopup.Show("Joining Lobby...");
			PhotonNetwork.JoinLobby();
		}
	}

	public override void OnJoinedLobby()
	{
		if (matchMakerPopup.IsVisible())
		{
			JoinRandomRoom();
		}
	}

	public override void OnJoinedRoom()
	{
		ChatController.SharedController().JoinChatRoom(PhotonNetwork.room.Name);
		CheckForGameStart();
	}

	public override void OnLeftRoom()
	{
		ChatController.SharedController().LeaveChatRoom();
		GameController.SharedController().uiController.chatPanel.UnRegisterForMessages();
	}

	public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
	{
		if (matchMakerPopup.IsVisible())
		{
			RoomOptions options = new RoomOptions();
			options.MaxPlayers = (byte)maxPlayers;
			// A null room name lets the server assign one.
			PhotonNetwork.CreateRoom(null, options, TypedLobby.Default);
			matchMakerPopup.Show("Creating new Room...");
		}
	}

	public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
	{
		CheckForGameStart();
	}

	public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
	{
		if (isGameInProgress)
		{
			PhotonPlayer[] players = PhotonNetwork.playerList;
			// The local player wins only when nobody else remains and they are not dead.
			if (players.Length == 1 && players[0].ID == myId)
			{
				KTPlayer player = GameController.SharedController().player;
				if (player.State != Constants.PlayerState.kPlayerDead)
				{
					GameController.SharedController().ShowOnlineGameWon();
				}
			}
		}
		else
		{
			CheckForGameStart();
		}
	}

	#endregion

	#region Public Methods

	public void JoinLobby()
	{
		if (PhotonNetwork.connectedAndReady)
		{
			if (PhotonNetwork.insideLobby)
			{
				JoinRandomRoom();
			}
			else
			{
				matchMakerPopup.Show("Joining Lobby...");
				matchMakerPopup.ShowCloseButton(true);
				PhotonNetwork.JoinLobby();
			}
		}
		else
		{
			if (!PhotonNetwork.connecting)
			{
				ConnectToServer();
			}
			matchMakerPopup.Show("Connecting to Server...");
			matchMakerPopup.ShowCloseButton(true);
			shouldJoinLobby = true;
		}
	}

	public bool LeaveRoom()
	{
		// Returns true only when a room was actually left. Only then are the panel disabled, chat
		// torn down and onGameEnd invoked.
		if (PhotonNetwork.room != null)
		{
			PhotonNetwork.LeaveRoom();
			if (FindObjectOfType<EnergyBarToolkit.MadPanel>())
			{
				FindObjectOfType<EnergyBarToolkit.MadPanel>().enabled = false;
			}
			GameController.SharedController().uiController.chatPanel.UnRegisterForMessages();
			ChatController.SharedController().LeaveChatRoom();
			if (onGameEnd != null)
			{
				onGameEnd();
			}
			isGameInProgress = false;
			return true;
		}
		isGameInProgress = false;
		return false;
	}

	public void ShowLogText(string log)
	{
		if (GameObject.Find("LogText"))
		{
			Text txt = GameObject.Find("LogText").GetComponent<Text>();
			// Each log is appended on its own line.
			txt.text += log + "\n";
		}
	}

	#endregion
}
