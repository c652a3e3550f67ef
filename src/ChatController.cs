/*
 * Wraps a Photon Chat client in one persistent component that connects, joins one channel,
 * publishes messages and passes received ones to subscribers. Init creates the client, Update
 * pumps it through Service so the listener callbacks fire, and JoinChatRoom only works once the
 * state reaches ConnectedToFrontEnd. Outgoing text is packed as sender, tilde and message, and
 * OnGetMessages splits it back into ChatMessageGroup values for OnReceivedMessages. Pause, destroy
 * and quit all disconnect, which also leaves the channel and drops every subscriber.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using System.Linq;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon.Chat;

/// <summary>
/// One received chat line, after the sender prefix has been split from the message text.
/// </summary>
public struct ChatMessageGroup {
	public string sender;
	public string message;

	public ChatMessageGroup (string sender, string message) {
		this.sender = sender;
		this.message = message;
	}
}

public class ChatController: MonoBehaviour, IChatClientListener {

	/// <summary>
	/// Receives each batch from OnGetMessages; LeaveChatRoom sets it to null, so subscribers must
	/// register again after rejoining.
	/// </summary>
	public Action <ChatMessageGroup []> OnReceivedMessages;

	private ChatClient chatClient;
	/// <summary>
	/// Set as soon as a subscribe is requested and cleared on leave; sending and IsChatAvailable
	/// both require it to be non-null.
	/// </summary>
	private string channelName;
	private string username;

	private static ChatController sharedInstance = null;

	private const string CensoredText = "****";
	/// <summary>
	/// For a listed entry W, the pattern matches W or Ws as a whole word in any letter case, and
	/// each match becomes CensoredText.
	/// </summary>
	private const string patternTemplate = @"\b({0})(s?)\b"; // censor the variation of words matching the swear word list
	private const RegexOptions regexOptions = RegexOptions.IgnoreCase;

	readonly string[] commonSwearWords = { "arse", "ass", "asshole", "bastard", "bitch", "bloody", "bollocks", "fucker", 
		"Christ on a bike", "Christ on a cracker", "crap", "cunt", "damn", "fuck", "goddamn", "godsdamn", "hell", 
		"holy shit", "holyshit", "Jesus", "Jesus Christ", "Jesus H. Christ", "Jesus Harold Christ", "Jesus wept", "Jesus, Mary and Joseph", 
		"Judas Priest", "motherfucker", "nigga", "nigger", "shit", "shit ass", "shitass", "son of a bitch", "son of a motherless goat", 
		"son of a whore", "whore", "sweet Jesus", "twat" }; // Really common offensive words

	/// <summary>
	/// Keeps the first instance alive across scene loads and destroys the object of any later
	/// duplicate.
	/// </summary>
	void Awake () {
		if (sharedInstance == null) {
			sharedInstance = this;

			DontDestroyOnLoad (sharedInstance.gameObject);
		} else if (sharedInstance != this) {
			Destroy (gameObject);
		}
	}

	void Start () {
		
	}

	void Update () {
		// Service dispatches incoming data to this listener, so OnGetMessages and the state
		// callbacks run here on the main thread; without it nothing is received.
		if (chatClient != null) {
			chatClient.Service ();
		}
	}

	void OnApplicationPause (bool pause) {
		if (pause) {
			DisconnectChat ();
		}
	}
	
	void OnDestroy () {
		DisconnectChat ();
	}

	void OnApplicationQuit () {
		DisconnectChat ();
	}

	/// <summary>
	/// Returns the kept instance, otherwise adopts one found in the scene or creates a new object;
	/// Unity's bool conversion also treats a destroyed instance as missing.
	/// </summary>
	public static ChatController SharedController () {
		if (!sharedInstance) {
			sharedInstance = FindObjectOfType (typeof(ChatController)) as ChatController;

			//check again to make sure it's null
			if (!sharedInstance) {
				var go = new GameObject ("ChatController");
				sharedInstance = go.AddComponent<ChatController> ();
			} else {
				sharedInstance.gameObject.name = "ChatController";
			}
		}
		
		return sharedInstance;
	}

	public void Init (string version, string username) {
		// Connects only while no client exists; after DisconnectChat nulls the client, calling
		// Init again makes a new connection.
		if (chatClient == null) {
			string appId = PhotonNetwork.PhotonServerSettings.ChatAppID;
			string region = PhotonNetwork.PhotonServerSettings.PreferredRegion.ToString ().ToUpper ();
		
			username = AdjustUsername (username); // since I do not use an accound based system I sometimes get users with the exact same username
			this.username = username;

			chatClient = new ChatClient (this);
			chatClient.ChatRegion = region;
			chatClient.Connect (appId, version, new AuthenticationValues (username));
		}
	}

	public void JoinChatRoom (string channelName) {
        // A subscribe attempted before the front end is reached is dropped silently and nothing is
        // queued.
        if (chatClient != null && chatClient.State == ChatState.ConnectedToFrontEnd) {
			chatClient.Subscribe (new string [] { channelName });
			this.channelName = channelName;
		}
	}
	
	public void LeaveChatRoom () {
		if (chatClient != null && channelName != null) {
			chatClient.Unsubscribe (new string [] { channelName });
			channelName = null;

			OnReceivedMessages = null;
		}
	}

	public void SendChatMessage (string username, string message) {
		if (chatClient != null && channelName != null && !string.IsNullOrEmpty (message)) {
			// A blank sender name is replaced by the stored name, which AdjustUsername fills in if
			// that is blank too.
			if (string.IsNullOrEmpty (username.Trim ())) {
				username = GetGenericUsername ();
			}

			// Receivers split on the first tilde only, so 'bob~hi~there' arrives as sender 'bob'
			// and message 'hi~there'.
			chatClient.PublishMessage (channelName, username + "~" + message);
		}
	}

	private string AdjustUsername (string username) {
		if (string.IsNullOrEmpty (username.Trim ())) {
			// Environment.TickCount % 99 lies in -98..98; a tick count of 12345 gives 'user69',
			// and a negative tick count gives names like 'user-5'.
			username = "user" + Environment.TickCount % 99;
		}

		return username;
	}


	/// <summary>
	/// Also overwrites the stored username field with the adjusted name.
	/// </summary>
	private string GetGenericUsername () {
		username = AdjustUsername (username);
		return username;
	}

	private void DisconnectChat () {
		if (chatClient != null) {
			// Unsubscribe runs before Disconnect while the client is still usable; nulling it
			// afterwards stops Update from servicing it and lets Init connect again.
			LeaveChatRoom ();

				chatClient.Disconnect();
			chatClient = null;
		}
	}

	public bool IsChatAvailable () {
        if (chatClient != null && channelName != null) {
            if (chatClient.State == ChatState.ConnectedToFrontEnd) {
                return true;
            } else {
                return false;
            }
        } else {
            return false;
        }
	}

	public string FilterMessage (string message) {
		// A Regex is built for each listed entry on every call and applied in list order, each
		// pass working on the previous pass's output.
		var matchers = commonSwearWords.Select (x => new Regex (string.Format (patternTemplate, x), regexOptions));
		
		message = matchers.Aggregate (message, (current, matcher) => matcher.Replace (current, CensoredText));

		return message;
	}
	
	public void DebugReturn (ExitGames.Client.Photon.DebugLevel level, string message) {
		print ("Chat Debug Return level = " + level + " message = " + message);
	}
	
	public void OnDisconnected () {
		
	}
	
	public void OnConnected () {
		print ("Photon Chat Connected!");
	}
	
	public void OnChatStateChange (ChatState state) {
		print ("Chat state = " + state);
	}

	public void OnGetMessages (string channelName, string [] senders, object [] messages) {
		List <ChatMessageGroup> groups = new List<ChatMessageGroup> ();

		for (int i = 0; i < senders.Length; i++) {
			string message = messages [i].ToString ();
			// The split limit of 2 keeps any further tildes inside the message text.
			string [] components = message.Split (new char [] { '~' }, 2);
			
			string sender = components [0];
			string actualMessage = components [1];
			
			ChatMessageGroup group = new ChatMessageGroup (sender, actualMessage);
			groups.Add (group);
		}

		// The whole batch reaches subscribers as one array.
		if (OnReceivedMessages != null) {
			OnReceivedMessages (groups.ToArray ());
		}

		groups.Clear ();
	}
	
	public void OnPrivateMessage (string sender, object message, string channelName) {

	}
	
	public void OnSubscribed (string [] channels, bool [] results) {
		
	}
	
	public void OnUnsubscribed (string [] channels) {
		
	}
	
	public void OnStatusUpdate (string user, int status, bool gotMessage, object message) {
		
	}
}
