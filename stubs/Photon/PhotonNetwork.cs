// Stand-in for Photon PUN's PhotonNetwork: connection, matchmaking, RPCs and network instantiation over the relay.
using System;
using System.Collections.Generic;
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
	static PhotonHandler handler;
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
			GameObject go = new GameObject("PhotonMono");
			Object.DontDestroyOnLoad(go);
			handler = go.AddComponent<PhotonHandler>();
		}
		state = State.Connecting;
		link = new PhotonLink(PhotonServerSettings.ServerAddress, PhotonServerSettings.ServerPort, Op("hello", "nick", player.NickName));
		return true;
	}

	public static bool JoinLobby () {
		return Send(State.Master, Op("lobby"), State.Master);
	}

	public static bool JoinRandomRoom () {
		return Send(State.Master, Op("random"), State.Busy);
	}

	public static bool CreateRoom (string roomName, RoomOptions roomOptions, TypedLobby typedLobby) {
		JsonObject msg = Op("create", "max", roomOptions != null ? (int)roomOptions.MaxPlayers : 0);
		msg["name"] = roomName;
		return Send(State.Master, msg, State.Busy);
	}

	public static bool LeaveRoom () {
		if (state != State.InRoom) return false;
		// Like PUN, everything network-instantiated goes away locally and scene views fall back to the room.
		foreach (PhotonView v in PhotonView.views.Values.ToList()) {
			if (v == null) continue;
			if (v.creatorId >= 0) Object.Destroy(v.gameObject);
			else v.ownerId = 0;
		}
		return Send(State.InRoom, Op("leave"), State.Leaving);
	}

	public static GameObject Instantiate (string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data) {
		return room != null ? Spawn(prefabName, position, rotation, data, player.ID) : null;
	}

	public static GameObject InstantiateSceneObject (string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data) {
		return isMasterClient ? Spawn(prefabName, position, rotation, data, 0) : null;
	}

	public static void Destroy (GameObject targetGo) {
		if (targetGo == null) return;
		PhotonView view = targetGo.GetComponent<PhotonView>();
		if (view != null && room != null) Send(State.InRoom, Op("des", "v", view.viewID), State.InRoom);
		Object.Destroy(targetGo);
	}

	#endregion

	#region Internals used by the other Photon types

	static JsonObject Op (string op, string key = null, JsonNode value = null) {
		JsonObject msg = new JsonObject { ["op"] = op };
		if (key != null) msg[key] = value;
		return msg;
	}

	static bool Send (State need, JsonObject msg, State next) {
		if (state != need || link == null) return false;
		state = next;
		link.Send(msg);
		return true;
	}

	internal static void SendNick (string nick) {
		Send(State.InRoom, Op("nick", "v", nick), State.InRoom);
	}

	internal static void SendOpen (bool open) {
		Send(State.InRoom, Op("open", "v", open), State.InRoom);
	}

	internal static void SendRPC (PhotonView view, string method, PhotonTargets target, object[] args) {
		if (room == null) return;
		if (target == PhotonTargets.All) ExecuteRPC(view, method, args, player);
		JsonObject msg = Op("rpc", "v", view.viewID);
		msg["m"] = method;
		msg["d"] = PhotonLink.EncodeAll(args);
		msg["all"] = target == PhotonTargets.AllViaServer;
		link.Send(msg);
	}

	internal static void SendOwnership (PhotonView view) {
		if (room == null) return;
		JsonObject msg = Op("own", "v", view.viewID);
		msg["o"] = player.ID;
		msg["all"] = true;
		link.Send(msg);
	}

	internal static bool IsPresent (int actorId) {
		return room != null && room.players.Any(p => p.ID == actorId);
	}

	static GameObject Spawn (string prefabName, Vector3 position, Quaternion rotation, object[] data, int creator) {
		GameObject go = Create(prefabName, position, rotation, data, null, creator);
		if (go == null) return null;
		JsonObject msg = Op("inst", "p", prefabName);
		msg["pos"] = PhotonLink.Encode(position);
		msg["rot"] = PhotonLink.Encode(rotation);
		msg["d"] = PhotonLink.Encode(data);
		msg["ids"] = new JsonArray(go.GetComponentsInChildren<PhotonView>(true).Select(v => (JsonNode)v.viewID).ToArray());
		msg["c"] = creator;
		link.Send(msg);
		return go;
	}

	// Makes the object from the Resources prefab; its views get the given IDs, or new ones (actorId * 1000 + n).
	static GameObject Create (string prefabName, Vector3 position, Quaternion rotation, object[] data, int[] ids, int creator) {
		GameObject prefab = Resources.Load(prefabName) as GameObject;
		if (prefab == null) {
			Debug.Log("Photon: no prefab '" + prefabName + "' in Resources");
			return null;
		}
		GameObject go = (GameObject)Object.Instantiate(prefab, position, rotation);
		PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
		for (int i = 0; i < views.Length; i++) {
			views[i].viewID = ids != null && i < ids.Length ? ids[i] : player.ID * 1000 + (++lastViewNumber);
			views[i].ownerId = creator;
			views[i].creatorId = creator;
			views[i].instantiationData = data;
		}
		return go;
	}

	static PhotonPlayer FindPlayer (int actorId) {
		return currentRoom != null ? currentRoom.players.FirstOrDefault(p => p.ID == actorId) : null;
	}

	// Calls every method of that name on the components (private too), with or without a trailing PhotonMessageInfo.
	static void Call (GameObject go, string name, object[] args, bool needRpcAttribute, PhotonMessageInfo info) {
		args = args ?? new object[0];
		foreach (UnityEngine.MonoBehaviour mb in go.GetComponents<UnityEngine.MonoBehaviour>()) {
			if (mb == null) continue;
			foreach (MethodInfo m in mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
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
		if (view != null) Call(view.gameObject, method, args, true, new PhotonMessageInfo { sender = sender });
	}

	// Sends a PUN callback to every active MonoBehaviour that has it.
	static void Raise (string name, params object[] args) {
		foreach (UnityEngine.MonoBehaviour mb in Object.FindObjectsOfType<UnityEngine.MonoBehaviour>()) {
			MethodInfo m = mb.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args.Select(a => a.GetType()).ToArray(), null);
			if (m == null) continue;
			try {
				m.Invoke(mb, args);
			} catch (Exception e) {
				Debug.Log("Photon: " + name + " failed: " + (e.InnerException ?? e));
			}
		}
	}

	#endregion

	#region Main-thread pump (PhotonHandler.Update)

	internal static void Pump () {
		PhotonLink current = link;
		// What arrives meanwhile waits for the next frame, and an instantiation ends the frame's share, so the copy's Start runs before its calls.
		int queued = current != null ? current.inbox.Count : 0;
		while (queued-- > 0 && current == link && current.inbox.TryDequeue(out JsonObject msg)) {
			Handle(msg);
			if ((string)msg["op"] == "inst") break;
		}
		if (state != State.InRoom) return;
		sendTimer += Time.unscaledDeltaTime;
		if (sendTimer < sendInterval) return;
		sendTimer = 0;
		foreach (PhotonView view in PhotonView.views.Values.ToList()) {
			if (view == null || !view.started || !view.isMine || !view.gameObject.activeInHierarchy) continue;
			PhotonStream stream = new PhotonStream(true, null);
			Call(view.gameObject, "OnPhotonSerializeView", new object[] { stream, new PhotonMessageInfo { sender = player } }, false, null);
			if (stream.data.Count > 0) {
				JsonObject msg = Op("ser", "v", view.viewID);
				msg["d"] = PhotonLink.EncodeAll(stream.data);
				link.Send(msg);
			}
		}
	}

	internal static void Shutdown () {
		link?.Close();
		link = null;
		state = State.Off;
		currentRoom = null;
		lobby = false;
		player.ID = -1;
	}

	static void Handle (JsonObject msg) {
		string op = (string)msg["op"];
		int a = msg["a"] != null ? (int)msg["a"] : 0;
		PhotonView view = msg["v"] != null && op != "open" && op != "nick" ? PhotonView.Find((int)msg["v"]) : null;
		switch (op) {
			case "_down":
				Debug.Log(state == State.Connecting ? "Photon: no server at " + PhotonServerSettings.ServerAddress + ":" + PhotonServerSettings.ServerPort : "Photon: disconnected");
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
				Raise("OnPhotonRandomJoinFailed", (object)new object[] { (short)32760, "No match found" });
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
				state = State.Master;
				lobby = false;
				currentRoom = null;
				player.ID = -1;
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
				currentRoom.isOpen = (bool)msg["v"];
				break;
			case "nick":
				if (sender != null) sender.nick = (string)msg["v"];
				break;
			case "inst":
				Create((string)msg["p"], (Vector3)PhotonLink.Decode(msg["pos"]), (Quaternion)PhotonLink.Decode(msg["rot"]), (object[])PhotonLink.Decode(msg["d"]), msg["ids"].AsArray().Select(n => (int)n).ToArray(), (int)msg["c"]);
				break;
			case "des":
				if (view != null) Object.Destroy(view.gameObject);
				break;
			case "own":
				if (view != null) view.ownerId = (int)msg["o"];
				break;
			case "rpc":
				ExecuteRPC(view, (string)msg["m"], PhotonLink.DecodeAll(msg["d"]), sender);
				break;
			case "ser":
				if (view != null && !view.isMine) {
					PhotonStream stream = new PhotonStream(false, PhotonLink.DecodeAll(msg["d"]).ToList());
					Call(view.gameObject, "OnPhotonSerializeView", new object[] { stream, new PhotonMessageInfo { sender = sender } }, false, null);
				}
				break;
		}
	}

	#endregion
}

// Stand-in for PUN's hidden PhotonMono object: handles what arrived, once a frame, on the main thread.
internal class PhotonHandler : UnityEngine.MonoBehaviour {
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
