using UnityEngine;
using Facebook.Unity;

public class FBTracker : MonoBehaviour
{
	/// <summary>
	/// Activates the app once the SDK is ready, initializing it first if needed. The object
	/// survives scene loads.
	/// </summary>
	void Awake()
  {
    if (FB.IsInitialized) {
      FB.ActivateApp();
    } else {
      //Handle FB.Init
      FB.Init( () => {
        FB.ActivateApp();
      } );
    }
    DontDestroyOnLoad(gameObject);
  }

  /// <summary>
  /// Only a resume (pauseStatus false) reports activation again. Going to the background does
  /// nothing.
  /// </summary>
  private void OnApplicationPause (bool pauseStatus)
  {
    // Check the pauseStatus to see if we are in the foreground
    // or background
    if (!pauseStatus) {
      //app resume
      if (FB.IsInitialized) {
        FB.ActivateApp();
      } else {
        //Handle FB.Init
        FB.Init( () => {
          FB.ActivateApp();
        } );
      }
    }
  }
}
