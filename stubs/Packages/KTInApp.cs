// Stand-in for the KTInApp store plug-in (in-app billing): it always answers unpaid; only tests call Approve.
using System;
using UnityEngine;

public class KTInApp : MonoBehaviour {
	static KTInApp instance;
	string[] productIds = new string[0];

	public event Action<string> KTPurchaseSuccessful;
	public event Action<string> KTPurchaseFailed;
	public event Action<string> KTRestorePurchaseSuccessful;
	public event Action<string> KTRestorePurchaseFailed;

	public static KTInApp SharedController () {
		if (instance == null) {
			GameObject go = new GameObject ("KTInApp");
			DontDestroyOnLoad (go);
			instance = go.AddComponent<KTInApp> ();
		}
		return instance;
	}

	public void InitializeInApps (string[] ids, string[] names, bool consumable, bool debug) {
		productIds = ids;
	}

	public void PurchaseProduct (string productId) {
		string reason = Array.IndexOf (productIds, productId) < 0 ? "unknown product " + productId : "the store stand-in answers unpaid";
		if (KTPurchaseFailed != null) KTPurchaseFailed (reason);
	}

	public void RestorePurchases () {
		if (KTRestorePurchaseFailed != null) KTRestorePurchaseFailed ("no purchases on record");
	}

	public void Approve (string productId) {
		if (KTPurchaseSuccessful != null) KTPurchaseSuccessful (productId);
	}
}
