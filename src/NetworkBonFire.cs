/*
 * Networks a single bonfire touch: the caller takes ownership, after a delay sends a
 * server-relayed RPC, and each client applies the touch once through the isTouched guard.
 */
using UnityEngine;

public class NetworkBonFire: Photon.MonoBehaviour {

	bool isTouched;

	public void TouchBonFire () {
		if (!isTouched) {
            photonView.RequestOwnership ();
			Invoke ("SendRPCAfterDelay", PhotonMatchMaker.ownershipTransferCallDelay);
		}
	}

	void SendRPCAfterDelay () {
		photonView.RPC ("Touch", PhotonTargets.AllViaServer, null);
	}

	[PunRPC]
	void Touch () {
		if (!isTouched) {
			isTouched = true;
			GetComponent<Bonfire> ().TouchBoneFire ();
		}
	}
}
