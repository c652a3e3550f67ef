// Stand-in for the Unity engine's Android bridge: Java classes and objects; the native share sheet prints what it would share and answers like the plug-in.
using System;

namespace UnityEngine {

	public class AndroidJavaObject : IDisposable {
		internal readonly string className;
		public AndroidJavaObject (string className) { this.className = className; }
		/// The share plug-in's Share(message, uri, context, objectName, imagePath): prints it and answers
		/// SharingComplete("true") to the named object.
		public void CallStatic (string methodName, params object[] args) {
			if (methodName != "Share") return;
			Debug.Log("Share sheet: \"" + args[0] + "\" with " + args[4]);
			GameObject target = GameObject.Find(args[3] as string);
			if (target != null) target.SendMessage("SharingComplete", "true");
		}
		/// Static calls and fields answer a new Java object standing for the result (android.net.Uri.parse, currentActivity).
		public ReturnType CallStatic<ReturnType> (string methodName, params object[] args) where ReturnType : AndroidJavaObject {
			return (ReturnType)new AndroidJavaObject(className + "." + methodName);
		}
		public FieldType GetStatic<FieldType> (string fieldName) where FieldType : AndroidJavaObject {
			return (FieldType)new AndroidJavaObject(className + "." + fieldName);
		}
		public void Dispose () { }
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass (string className) : base(className) { }
	}
}
