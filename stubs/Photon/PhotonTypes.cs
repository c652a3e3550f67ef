// Stand-in for Photon PUN: settings, room, player, targets and the view/behaviour types the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum PhotonTargets { All, Others, AllViaServer }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class ServerSettings {
	public enum CloudRegionCode { eu, us }
	public string ChatAppID = "chat";
	public CloudRegionCode PreferredRegion = CloudRegionCode.eu;
	/// Set by the host from its environment.
	public string ServerAddress;
	public int ServerPort;
}

public class RoomOptions {
	public byte MaxPlayers;
}

public class TypedLobby {
	public static readonly TypedLobby Default = new TypedLobby();
}

public class PhotonPlayer {
	public int ID;
	public bool IsLocal;
	internal string nick;
	/// <summary>
	/// A new name reaches the others only while in a room; set while connected outside one, the
	/// relay keeps the name from the connect greeting, whereas PUN sends the current name on
	/// joining.
	/// </summary>
	public string NickName { get { return nick; } set { nick = value; if (IsLocal) PhotonNetwork.SendNick(value); } }
	public PhotonPlayer (int id, bool isLocal, string nickName) { ID = id; IsLocal = isLocal; nick = nickName ?? ""; }
}

public class Room {
	public string Name;
	public int MaxPlayers;
	internal List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal bool isOpen = true;
	public int PlayerCount { get { return players.Count; } }
	public bool IsOpen { get { return isOpen; } set { isOpen = value; PhotonNetwork.SendOpen(value); } }
}

public class PhotonMessageInfo {
	public PhotonPlayer sender;
}

public class PhotonStream {
	internal List<object> data = new List<object>();
	int index;
	public bool isWriting { get; private set; }
	public PhotonStream (bool write, List<object> values) { isWriting = write; if (values != null) data = values; }
	public void SendNext (object value) { data.Add(value); }
	public object ReceiveNext () { return index < data.Count ? data[index++] : null; }
}

namespace Photon {
	public class MonoBehaviour : UnityEngine.MonoBehaviour {
		PhotonView cachedView;
		public PhotonView photonView { get { if (cachedView == null) cachedView = GetComponent<PhotonView>(); return cachedView; } }
	}

	public class PunBehaviour : MonoBehaviour {
		public virtual void OnConnectedToMaster () { }
		public virtual void OnJoinedLobby () { }
		public virtual void OnJoinedRoom () { }
		public virtual void OnLeftRoom () { }
		public virtual void OnPhotonRandomJoinFailed (object[] codeAndMsg) { }
		public virtual void OnPhotonPlayerConnected (PhotonPlayer newPlayer) { }
		public virtual void OnPhotonPlayerDisconnected (PhotonPlayer otherPlayer) { }
	}
}
