// Stand-in for the outside services: Time of Day (TOD_Time), Facebook sign-in/analytics (FB) and the ad network (AdManager).
using UnityEngine;

public class TOD_Time : MonoBehaviour {
	public bool isDay = true;
}

public static class AdManager {
	public static void ShowInterstial (bool force) {
		Debug.Log ("[ads] an interstitial ad would show now");
	}
}

namespace Facebook.Unity {
	public delegate void InitDelegate ();

	public static class FB {
		public static bool IsInitialized { get; private set; }

		public static void Init (InitDelegate onInitComplete) {
			IsInitialized = true;
			if (onInitComplete != null) onInitComplete ();
		}

		public static void ActivateApp () {
			Debug.Log ("[analytics] app activated");
		}
	}
}
