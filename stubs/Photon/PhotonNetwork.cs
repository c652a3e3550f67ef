// Stand-in for Photon PUN's PhotonNetwork: connection, matchmaking, RPCs and network instantiation over the relay.
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Object = UnityEngine.Object;

public static class PhotonNetwork {
	enum State { Off, Connecting, Master, Busy, InRoom, Leaving }

	public static ServerSettings PhotonServerSettings = new ServerSettings();
	public static PhotonPlayer player = new PhotonPlayer(-1, true, "");
	public const float sendInterval = 0.1f;

	static State state;
	static bool lobby;
	static Room currentRoom;
	static PhotonLink link;
	static NetworkHandler handler;
	static int lastViewNumber;
	static float sendTimer;

	public static bool connectedAndReady { get { return state == State.Master || state == State.InRoom; } }
	public static bool connecting { get { return state == State.Connecting || state == State.Leaving; } }
	public static bool insideLobby { get { return state == State.Master && lobby; } }
	public static Room room { get { return state == State.InRoom ? currentRoom : null; } }
	public static PhotonPlayer[] playerList { get { return room != null ? room.players.ToArray() : new PhotonPlayer[0]; } }
	public static bool isMasterClient { get { return room != null && room.players.Min(p => p.ID) == player.ID; } }

	#region Operations

	public static bool ConnectUsingSettings (string gameVersion) {
		if (state != State.Off) return false;
		if (handler == null) {
			GameObject go = new GameObject("NetworkHandler");
			Object.DontDestroyOnLoad(go);
			handler = go.AddComponent<NetworkHandler>();
		}
		state = State.Connecting;
		link = new PhotonLink(PhotonServerSettings.ServerAddress, PhotonServerSettings.ServerPort, new JsonObject { ["op"] = "hello", ["nick"] = player.NickName });
		return true;
	}

	public static bool JoinLobby () {
		return Send(State.Master, new JsonObject { ["op"] = "lobby" });
	}

	public static bool JoinRandomRoom () {
		return Send(State.Master, new JsonObject { ["op"] = "random" }, State.Busy);
	}

	public static bool CreateRoom (string roomName, RoomOptions roomOptions, TypedLobby typedLobby) {
		return Send(State.Master, new JsonObject { ["op"] = "create", ["name"] = roomName, ["max"] = roomOptions != null ? roomOptions.MaxPlayers : 0 }, State.Busy);
	}

	public static bool LeaveRoom () {
		if (state != State.InRoom) return false;
		// Like PUN, everything network-instantiated goes away locally and scene views fall back to the room.
		foreach (PhotonView v in PhotonView.views.Values.ToList()) {
			if (v == null) continue;
			if (v.creatorId >= 0) Object.Destroy(v.gameObject);
			else v.ownerId = 0;
		}
		return Send(State.InRoom, new JsonObject { ["op"] = "leave" }, State.Leaving);
	}

	/// <summary>
	/// The group argument is ignored here; PUN uses it as the interest group of the new object's
	/// views.
	/// </summary>
	public static GameObject Instantiate (string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data) {
		return room != null ? Spawn(prefabName, position, rotation, data, player.ID) : null;
	}

	public static GameObject InstantiateSceneObject (string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data) {
		return isMasterClient ? Spawn(prefabName, position, rotation, data, 0) : null;
	}

	/// <summary>
	/// Unlike PUN, which refuses an object this client neither owns nor controls as master client,
	/// this destroys any object and, when it has a view, tells the room.
	/// </summary>
	public static void Destroy (GameObject targetGo) {
		if (targetGo == null) return;
		PhotonView view = targetGo.GetComponent<PhotonView>();
		if (view != null) Send(State.InRoom, new JsonObject { ["op"] = "des", ["v"] = view.viewID });
		Object.Destroy(targetGo);
	}

	#endregion

	#region Internals used by the other Photon types

	// Sends when the client is in that state, then moves it to the next one (by default it stays).
	static bool Send (State need, JsonObject msg, State? next = null) {
		if (state != need) return false;
		state = next ?? need;
		link.Send(msg);
		return true;
	}

	internal static void SendNick (string nick) {
		Send(State.InRoom, new JsonObject { ["op"] = "nick", ["nick"] = nick });
	}

	internal static void SendOpen (bool open) {
		Send(State.InRoom, new JsonObject { ["op"] = "open", ["open"] = open });
	}

	// Like PUN: the others are sent the call first, then All runs it here.
	internal static void SendRPC (PhotonView view, string method, PhotonTargets target, object[] args) {
		if (!Send(State.InRoom, new JsonObject { ["op"] = "rpc", ["v"] = view.viewID, ["m"] = method, ["d"] = PhotonLink.EncodeAll(args), ["all"] = target == PhotonTargets.AllViaServer })) return;
		if (target == PhotonTargets.All) ExecuteRPC(view, method, args, player);
	}

	// The relay stamps the sender's actor ID, which becomes the owner everywhere.
	internal static void SendOwnership (PhotonView view) {
		Send(State.InRoom, new JsonObject { ["op"] = "own", ["v"] = view.viewID, ["all"] = true });
	}

	static GameObject Spawn (string prefabName, Vector3 position, Quaternion rotation, object[] data, int creator) {
		GameObject go = Create(prefabName, position, rotation, data, null, creator);
		if (go == null) return null;
		Send(State.InRoom, new JsonObject {
			["op"] = "inst", ["p"] = prefabName, ["pos"] = PhotonLink.Encode(position), ["rot"] = PhotonLink.Encode(rotation), ["d"] = PhotonLink.Encode(data),
			["ids"] = new JsonArray(go.GetComponentsInChildren<PhotonView>(true).Select(v => (JsonNode)v.viewID).ToArray()), ["c"] = creator
		});
		return go;
	}

	// Makes the object from the Resources prefab; its views get the given IDs, or new ones (actorId * 1000 + n).
	static GameObject Create (string prefabName, Vector3 position, Quaternion rotation, object[] data, int[] ids, int creator) {
		GameObject prefab = Resources.Load(prefabName) as GameObject;
		if (prefab == null) {
			Debug.Log("Photon: no prefab '" + prefabName + "' in Resources");
			return null;
		}
		GameObject go = Object.Instantiate(prefab, position, rotation);
		PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
		for (int i = 0; i < views.Length; i++) {
			// Scene objects (creator 0) also take IDs from this client's range here; PUN gives
			// them IDs below 1000, the room's own range.
			views[i].viewID = ids != null && i < ids.Length ? ids[i] : player.ID * 1000 + (++lastViewNumber);
			views[i].ownerId = creator;
			views[i].creatorId = creator;
			views[i].instantiationData = data;
		}
		return go;
	}

	// The player of that actor ID in the room, or null.
	internal static PhotonPlayer FindPlayer (int actorId) {
		return room != null ? room.players.Find(p => p.ID == actorId) : null;
	}

	// Calls every method of that name on the components (private too), with or without a trailing PhotonMessageInfo.
	static void Call (GameObject go, string name, object[] args, bool needRpcAttribute, PhotonPlayer sender) {
		PhotonMessageInfo info = new PhotonMessageInfo { sender = sender };
		args = args ?? new object[0];
		foreach (UnityEngine.MonoBehaviour mb in go.GetComponents<UnityEngine.MonoBehaviour>()) {
			if (mb == null) continue;
			foreach (MethodInfo m in mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				// A name with no matching method is skipped silently here, where PUN logs an
				// error.
				if (m.Name != name || (needRpcAttribute && !m.IsDefined(typeof(PunRPC), true))) continue;
				ParameterInfo[] ps = m.GetParameters();
				object[] callArgs = args;
				if (ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo)) callArgs = args.Concat(new object[] { info }).ToArray();
				else if (ps.Length != args.Length) continue;
				try {
					m.Invoke(mb, callArgs);
				} catch (Exception e) {
					Debug.Log("Photon: " + name + " failed: " + (e.InnerException ?? e));
				}
				break;
			}
		}
	}

	static void ExecuteRPC (PhotonView view, string method, object[] args, PhotonPlayer sender) {
		if (view != null) Call(view.gameObject, method, args, true, sender);
	}

	// Has the view's components write or read the stream.
	static void Serialize (PhotonView view, PhotonStream stream, PhotonPlayer sender) {
		// Unlike PUN, which calls only the view's observed components, every behaviour with an
		// OnPhotonSerializeView(stream) or (stream, info) method writes to or reads from this one
		// shared stream, in component order.
		Call(view.gameObject, "OnPhotonSerializeView", new object[] { stream }, false, sender);
	}

	// Sends a PUN callback, as an engine message, to every behaviour on an active object that has it.
	static void Raise (string name, object arg = null) {
		foreach (GameObject go in EngineLoop.objects.ToArray()) EngineLoop.SendTo(go, name, arg);
	}

	#endregion

	#region Main-thread pump (NetworkHandler.Update)

	internal static void Pump () {
		// What arrives meanwhile (an echo of what this frame sent) waits for the next frame, and an instantiation
		// ends the frame's share, so the copy's Start runs before its calls and stream.
		int share = link != null ? link.inbox.Count : 0;
		while (share-- > 0 && link != null && link.inbox.TryDequeue(out JsonObject msg)) {
			Handle(msg);
			if ((string)msg["op"] == "inst") break;
		}
		if (state != State.InRoom) return;
		sendTimer += Time.unscaledDeltaTime;
		if (sendTimer < sendInterval) return;
		sendTimer = 0;
		// A view writes once its components have started (their Start sets up what they write).
		foreach (PhotonView view in PhotonView.views.Values.ToList()) {
			if (view == null || !view.started || !view.isMine || !view.gameObject.activeInHierarchy) continue;
			PhotonStream stream = new PhotonStream(true, null);
			Serialize(view, stream, player);
			if (stream.data.Count > 0) Send(State.InRoom, new JsonObject { ["op"] = "ser", ["v"] = view.viewID, ["d"] = PhotonLink.EncodeAll(stream.data) });
		}
	}

	internal static void Shutdown () {
		link?.Close();
		link = null;
		OutOfRoom(State.Off);
	}

	static void OutOfRoom (State next) {
		state = next;
		lobby = false;
		currentRoom = null;
		player.ID = -1;
	}

	static void Handle (JsonObject msg) {
		string op = (string)msg["op"];
		int a = msg["a"] != null ? (int)msg["a"] : 0;
		PhotonView view = msg["v"] != null ? PhotonView.Find((int)msg["v"]) : null;
		switch (op) {
			case "_down":
				Debug.Log(state == State.Connecting ? "Photon: no server at " + PhotonServerSettings.ServerAddress + ":" + PhotonServerSettings.ServerPort : "Photon: disconnected");
				// No callback is raised here; PUN raises OnFailedToConnectToPhoton or
				// OnDisconnectedFromPhoton.
				Shutdown();
				break;
			case "master":
				state = State.Master;
				Raise("OnConnectedToMaster");
				break;
			case "lobby":
				lobby = true;
				Raise("OnJoinedLobby");
				break;
			case "randomfail":
				state = State.Master;
				// The code is 1 here; PUN reports ErrorCode.NoRandomMatchFound (32760).
				Raise("OnPhotonRandomJoinFailed", new object[] { (short)1, "no open room has a free place" });
				break;
			case "joined":
				currentRoom = new Room { Name = (string)msg["room"], MaxPlayers = (int)msg["max"], isOpen = (bool)msg["open"] };
				player.ID = (int)msg["me"];
				lastViewNumber = 0;
				sendTimer = 0;
				foreach (JsonNode p in msg["players"].AsArray()) {
					int id = (int)p[0];
					currentRoom.players.Add(id == player.ID ? player : new PhotonPlayer(id, false, (string)p[1]));
				}
				state = State.InRoom;
				Raise("OnJoinedRoom");
				break;
			case "left":
				OutOfRoom(State.Master);
				Raise("OnLeftRoom");
				Raise("OnConnectedToMaster");
				break;
		}
		if (state != State.InRoom) return;
		PhotonPlayer sender = FindPlayer(a);
		switch (op) {
			case "enter":
				PhotonPlayer newPlayer = new PhotonPlayer(a, false, (string)msg["nick"]);
				currentRoom.players.Add(newPlayer);
				Raise("OnPhotonPlayerConnected", newPlayer);
				break;
			case "gone":
				if (sender == null) break;
				currentRoom.players.Remove(sender);
				foreach (PhotonView v in PhotonView.views.Values.ToList()) {
					if (v != null && v.creatorId == a) Object.Destroy(v.gameObject);
				}
				Raise("OnPhotonPlayerDisconnected", sender);
				break;
			case "open":
				currentRoom.isOpen = (bool)msg["open"];
				break;
			case "nick":
				if (sender != null) sender.nick = (string)msg["nick"];
				break;
			case "inst":
				Create((string)msg["p"], (Vector3)PhotonLink.Decode(msg["pos"]), (Quaternion)PhotonLink.Decode(msg["rot"]), (object[])PhotonLink.Decode(msg["d"]), msg["ids"].AsArray().Select(n => (int)n).ToArray(), (int)msg["c"]);
				break;
			case "des":
				if (view != null) Object.Destroy(view.gameObject);
				break;
			case "own":
				if (view != null) view.ownerId = a;
				break;
			case "rpc":
				ExecuteRPC(view, (string)msg["m"], PhotonLink.DecodeAll(msg["d"]), sender);
				break;
			case "ser":
				if (view != null && !view.isMine) Serialize(view, new PhotonStream(false, PhotonLink.DecodeAll(msg["d"]).ToList()), sender);
				break;
		}
	}

	#endregion
}

// The hidden object kept across scene loads: handles what arrived, once a frame, on the main thread.
internal class NetworkHandler : UnityEngine.MonoBehaviour {
	void Update () {
		PhotonNetwork.Pump();
	}

	void OnApplicationQuit () {
		PhotonNetwork.Shutdown();
	}

	void OnDestroy () {
		PhotonNetwork.Shutdown();
	}
}
