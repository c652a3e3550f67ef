// Stand-in for Photon Chat (ExitGames.Client.Photon.Chat): channels and messages over the relay, own connection.
using System.Collections.Generic;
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
		string userId;
		int lastTry;
		public string ChatRegion = "EU";
		public ChatState State { get; private set; }

		public ChatClient (IChatClientListener listener) { this.listener = listener; }

		public bool Connect (string appId, string appVersion, AuthenticationValues authValues) {
			userId = authValues != null ? authValues.UserId : "";
			lastTry = System.Environment.TickCount;
			link = new PhotonLink(PhotonNetwork.PhotonServerSettings.ServerAddress, PhotonNetwork.PhotonServerSettings.ServerPort, new JsonObject { ["op"] = "chat", ["user"] = userId });
			SetState(ChatState.ConnectingToFrontEnd);
			return true;
		}

		// Handles what arrived; messages in a row for one channel come as one batch.
		public void Service () {
			if (link == null) {
				// The server was not reachable: try again once the game's own connection is up.
				if (userId != null && PhotonNetwork.connectedAndReady && System.Environment.TickCount - lastTry > 2000) Connect(null, null, new AuthenticationValues(userId));
				return;
			}
			string channel = null;
			List<string> senders = new List<string>();
			List<object> messages = new List<object>();
			while (link != null && link.inbox.TryDequeue(out JsonObject msg)) {
				string op = (string)msg["op"];
				if (op != "msg" || (string)msg["ch"] != channel) Flush(ref channel, senders, messages);
				switch (op) {
					case "chatok":
						SetState(ChatState.ConnectedToFrontEnd);
						listener.OnConnected();
						break;
					case "msg":
						channel = (string)msg["ch"];
						senders.Add((string)msg["from"]);
						messages.Add(PhotonLink.Decode(msg["msg"]));
						break;
					case "subok":
						string[] subs = Channels(msg);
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
			Flush(ref channel, senders, messages);
		}

		void Flush (ref string channel, List<string> senders, List<object> messages) {
			if (channel != null && senders.Count > 0) listener.OnGetMessages(channel, senders.ToArray(), messages.ToArray());
			channel = null;
			senders.Clear();
			messages.Clear();
		}

		static string[] Channels (JsonObject msg) {
			return msg["ch"].AsArray().Select(n => (string)n).ToArray();
		}

		void SetState (ChatState s) {
			State = s;
			listener.OnChatStateChange(s);
		}

		bool Send (string op, string key, JsonNode value) {
			if (State != ChatState.ConnectedToFrontEnd) return false;
			link.Send(new JsonObject { ["op"] = op, [key] = value });
			return true;
		}

		public bool Subscribe (string[] channels) {
			return Send("sub", "ch", new JsonArray(channels.Select(c => (JsonNode)c).ToArray()));
		}

		public bool Unsubscribe (string[] channels) {
			return Send("unsub", "ch", new JsonArray(channels.Select(c => (JsonNode)c).ToArray()));
		}

		public bool PublishMessage (string channelName, object message) {
			if (State != ChatState.ConnectedToFrontEnd) return false;
			link.Send(new JsonObject { ["op"] = "pub", ["ch"] = channelName, ["msg"] = PhotonLink.Encode(message) });
			return true;
		}

		public void Disconnect () {
			link?.Close();
			link = null;
			userId = null;
			State = ChatState.Disconnected;
		}
	}
}
