// Stand-in for Photon Chat (ExitGames.Client.Photon.Chat): channels and messages over the relay, own connection.
using System.Linq;
using System.Text.Json.Nodes;

namespace ExitGames.Client.Photon {
	public enum DebugLevel { OFF, ERROR, WARNING, INFO }
}

namespace ExitGames.Client.Photon.Chat {
	public enum ChatState { Uninitialized, ConnectingToFrontEnd, ConnectedToFrontEnd, Disconnected }

	public class AuthenticationValues {
		public string UserId;
		public AuthenticationValues (string userId) { UserId = userId; }
	}

	public interface IChatClientListener {
		void OnDisconnected ();
		void OnConnected ();
		void OnChatStateChange (ChatState state);
		void OnGetMessages (string channelName, string[] senders, object[] messages);
		void OnSubscribed (string[] channels, bool[] results);
		void OnUnsubscribed (string[] channels);
	}

	public class ChatClient {
		readonly IChatClientListener listener;
		PhotonLink link;
		public string ChatRegion = "EU";
		public ChatState State { get; private set; }

		public ChatClient (IChatClientListener listener) { this.listener = listener; }

		/// <summary>
		/// The app ID, version and region go unused here: the link goes to the relay at the address
		/// and port in PhotonServerSettings.
		/// </summary>
		public bool Connect (string appId, string appVersion, AuthenticationValues authValues) {
			string userId = authValues != null ? authValues.UserId : "";
			link = new PhotonLink(PhotonNetwork.PhotonServerSettings.ServerAddress, PhotonNetwork.PhotonServerSettings.ServerPort, new JsonObject { ["op"] = "chat", ["user"] = userId });
			SetState(ChatState.ConnectingToFrontEnd);
			return true;
		}

		// Handles what arrived; each message comes to the listener as it arrived.
		public void Service () {
			while (link != null && link.inbox.TryDequeue(out JsonObject msg)) {
				switch ((string)msg["op"]) {
					case "chatok":
						SetState(ChatState.ConnectedToFrontEnd);
						listener.OnConnected();
						break;
					case "msg":
						listener.OnGetMessages((string)msg["ch"], new[] { (string)msg["from"] }, new[] { PhotonLink.Decode(msg["msg"]) });
						break;
					case "subok":
						string[] subs = Channels(msg);
						// Every channel is reported as subscribed.
						listener.OnSubscribed(subs, subs.Select(c => true).ToArray());
						break;
					case "unsubok":
						listener.OnUnsubscribed(Channels(msg));
						break;
					case "_down":
						link = null;
						SetState(ChatState.Disconnected);
						listener.OnDisconnected();
						break;
				}
			}
		}

		static string[] Channels (JsonObject msg) {
			return msg["ch"].AsArray().Select(n => (string)n).ToArray();
		}

		void SetState (ChatState s) {
			State = s;
			listener.OnChatStateChange(s);
		}

		bool Send (JsonObject msg) {
			if (State != ChatState.ConnectedToFrontEnd) return false;
			link.Send(msg);
			return true;
		}

		static JsonArray Names (string[] channels) {
			return new JsonArray(channels.Select(c => (JsonNode)c).ToArray());
		}

		public bool Subscribe (string[] channels) {
			return Send(new JsonObject { ["op"] = "sub", ["ch"] = Names(channels) });
		}

		public bool Unsubscribe (string[] channels) {
			return Send(new JsonObject { ["op"] = "unsub", ["ch"] = Names(channels) });
		}

		public bool PublishMessage (string channelName, object message) {
			return Send(new JsonObject { ["op"] = "pub", ["ch"] = channelName, ["msg"] = PhotonLink.Encode(message) });
		}

		/// <summary>
		/// Unlike Photon Chat, which reports the state change and the disconnect to the listener,
		/// this sets the state quietly.
		/// </summary>
		public void Disconnect () {
			link?.Close();
			link = null;
			State = ChatState.Disconnected;
		}
	}
}
