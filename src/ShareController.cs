/*
 * Bridge to the platform share sheet, reachable through a static instance. On iOS ShowView calls a
 * native plugin function; on Android it writes the image bytes to a file in persistent storage and
 * passes a file URI, the current activity and this object's name to a Java share class.
 * SharingComplete turns a result string into a bool for SharingCompleteCallback, true only for the
 * exact string "true".
 */
using System;
using UnityEngine;
using System.IO;
using System.Runtime.InteropServices;

public class ShareController : MonoBehaviour {

	public Action<bool> SharingCompleteCallback;
	
	[DllImport ("__Internal")]
	private static extern void showShareView(string gameobjectName, string message, byte[] bytes, int width, int height, string gameObjectName);
	
	private static ShareController sharedInstance;
	
	void Awake()
	{
		// Only the first instance to wake becomes sharedInstance; later copies still work but
		// SharedController keeps returning the first.
		if(sharedInstance == null)
		{
			sharedInstance = this;
		}
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	void SharingComplete(string sharingDone)
	{
		if(sharingDone.Equals("true"))
		{
			if(SharingCompleteCallback != null)
			{
				SharingCompleteCallback(true);
			}
		}
		else
		{
			if(SharingCompleteCallback != null)
			{
				SharingCompleteCallback(false);
			}
		}
	}
	
	public static ShareController SharedController()
	{
		return sharedInstance;
	}
	
	public void ShowView(string message, byte[] bytes = null, int width = 0, int height = 0)
	{
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			showShareView(gameObject.name, message, bytes, width, height, gameObject.name);
		}
		else if(Application.platform == RuntimePlatform.Android)
		{
			string imagePath = Path.Combine(Application.persistentDataPath, "sharingImage.png");
			if(!File.Exists(imagePath))
			{
				// Makes sure the file exists; WriteAllBytes then overwrites it with each share's
				// image.
				File.Create(imagePath).Dispose();
			}
			
			File.WriteAllBytes(imagePath, bytes);
			
			AndroidJavaClass AndroidUri = new AndroidJavaClass("android.net.Uri");
			AndroidJavaObject imageUri = AndroidUri.CallStatic<AndroidJavaObject>("parse", "file://" + imagePath);
			using (AndroidJavaClass sharedController = new AndroidJavaClass ("com.kashifcydafen.sharelib.ShareController"))
			{
				AndroidJavaClass UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
				AndroidJavaObject context = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
					
				sharedController.CallStatic ("Share", message, imageUri, context, gameObject.name, imagePath);
				context.Dispose();
				UnityPlayer.Dispose();
			}
			imageUri.Dispose();
			AndroidUri.Dispose();
		}
	}
	
}
