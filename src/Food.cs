/*
 * Handles a piece of food that can be carried, put down and eaten. Pick turns off whichever box
 * and sphere colliders exist and makes the rigidbody kinematic; Drop snaps the food onto the first
 * surface below and restores physics. EatFood removes the minimap marker and hands destruction to
 * NetworkFood, and onFoodEaten fires whenever the object is destroyed by any path.
 */
using UnityEngine;
using System;

public class Food : MonoBehaviour {

    public Action onFoodEaten;

	BoxCollider myBoxCollider;
    SphereCollider mySphereCollider;
    Rigidbody myRigidbody;

	/// <summary>
	/// Each component is optional; missing ones stay null and the later checks skip them.
	/// </summary>
	void Awake () {
		if (GetComponent<Rigidbody> ()) {
			myRigidbody = GetComponent<Rigidbody> ();
		}

		if (GetComponent<BoxCollider> ()) {
			myBoxCollider = GetComponent<BoxCollider> ();
		}

        if (GetComponent<SphereCollider> ()) {
            mySphereCollider = GetComponent<SphereCollider> ();
        }
	}

    void OnDestroy () {
        if (onFoodEaten != null) {
            onFoodEaten ();
        }
    }

    public void Pick () {
        if (mySphereCollider) {
            mySphereCollider.enabled = false;
        }

        if (myBoxCollider) {
            myBoxCollider.enabled = false;
        }

        if (myRigidbody) {
            myRigidbody.isKinematic = true;
        }
    }

    public void Drop () {
        // The ray is cast while the colliders are still off, so it cannot land on the food itself.
        RaycastHit hitInfo;
        // Starting 10 units above finds surfaces up to 10 units higher than the food; with no hit
        // the position is left unchanged.
        Vector3 startPos = transform.position + new Vector3 (0, 10, 0);
        if (Physics.Raycast (startPos, -Vector3.up, out hitInfo)) {
            transform.position = hitInfo.point;
        }

        if (mySphereCollider) {
            mySphereCollider.enabled = true;
        }

        if (myBoxCollider) {
            myBoxCollider.enabled = true;
        }

        if (myRigidbody) {
            myRigidbody.isKinematic = false;
        }
    }

	public void EatFood () {
        bl_MiniMapItem miniMapItem = GetComponent<bl_MiniMapItem> ();
        if (miniMapItem) {
            miniMapItem.DestroyItem (true);
            Destroy (miniMapItem);
        }

        // Without a NetworkFood nothing here destroys the object.
        if (GetComponent<NetworkFood> ()) {
            GetComponent<NetworkFood> ().DestroySelf ();
        }
	}

    public void RequestOwnership () {
        if (GetComponent<NetworkFood> ()) {
            GetComponent<NetworkFood> ().RequestOwnership ();
        }
    }
}
