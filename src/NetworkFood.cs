/*
 * Removes a networked food item: if this client is not the owner it asks for ownership, then waits
 * ownershipTransferCallDelay before PhotonNetwork.Destroy so the handover can land first.
 */
using UnityEngine;

public class NetworkFood : Photon.MonoBehaviour {

	// Use this for initialization
	void Start () {
	}

	void DestroyAfterDelay() {
		PhotonNetwork.Destroy (gameObject);
	}

	public void RequestOwnership() {
		print ("Before myOwner = " + photonView.ownerId + " playerId = " + PhotonNetwork.player.ID);
		if (photonView.ownerId != PhotonNetwork.player.ID) {
			photonView.RequestOwnership ();
			Invoke ("PrintOwnerInfo", PhotonMatchMaker.ownershipTransferCallDelay);
		}
	}

	void PrintOwnerInfo() {
		print ("After myOwner = " + photonView.ownerId + " playerId = " + PhotonNetwork.player.ID);
	}

	public void DestroySelf() {
		RequestOwnership ();
		Invoke ("DestroyAfterDelay", PhotonMatchMaker.ownershipTransferCallDelay);
	}
}
