// Stand-in for Photon PUN's PhotonView: network identity, owner, RPCs and ownership of one object.
using System.Collections.Generic;
using UnityEngine;

public class PhotonView : UnityEngine.MonoBehaviour {
	internal static Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
	int assignedID;
	// Actor that owns the view; 0 means the room's (the master client's). Scene views start at 0.
	public int ownerId;
	// Actor that network-instantiated it (0 for scene objects made at run time, -1 for views placed in the scene).
	internal int creatorId = -1;
	public object[] instantiationData;

	public int viewID {
		get { return assignedID; }
		set {
			Unlist();
			assignedID = value;
			if (assignedID != 0) views[assignedID] = this;
		}
	}

	// Owned by this client, or the room's (also when its owner has left) and this client is the master.
	public bool isMine {
		get {
			if (PhotonNetwork.room == null) return false;
			return ownerId == PhotonNetwork.player.ID || (PhotonNetwork.isMasterClient && PhotonNetwork.FindPlayer(ownerId) == null);
		}
	}

	public static PhotonView Find (int viewID) {
		return views.TryGetValue(viewID, out PhotonView v) && v != null ? v : null;
	}

	public void RPC (string methodName, PhotonTargets target, params object[] parameters) {
		PhotonNetwork.SendRPC(this, methodName, target, parameters);
	}

	public void RequestOwnership () {
		PhotonNetwork.SendOwnership(this);
	}

	void OnDestroy () {
		Unlist();
	}

	void Unlist () {
		if (views.TryGetValue(assignedID, out PhotonView listed) && listed == this) views.Remove(assignedID);
	}
}
