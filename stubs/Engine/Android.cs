// Stand-in for the Unity engine's Android bridge: Java classes and objects; the native share sheet prints what it would share and answers like the plug-in.
using System;

namespace UnityEngine {

	public class AndroidJavaObject : IDisposable {
		internal readonly string className;
		internal readonly object[] args;
		public AndroidJavaObject (string className, params object[] args) { this.className = className; this.args = args; }
		public void Call (string methodName, params object[] args) { }
		public ReturnType Call<ReturnType> (string methodName, params object[] args) { return default(ReturnType); }
		/// The share plug-in's Share(message, uri, context, objectName, imagePath): prints it and answers
		/// SharingComplete("true") to the named object.
		public void CallStatic (string methodName, params object[] args) {
			if (methodName != "Share" || args.Length < 4) return;
			Debug.Log("Share sheet: \"" + args[0] + "\" with " + (args.Length > 4 ? args[4] : args[1]));
			GameObject target = GameObject.Find(args[3] as string);
			if (target != null) target.SendMessage("SharingComplete", "true");
		}
		/// Static calls answer a new Java object standing for the result (e.g. android.net.Uri.parse).
		public ReturnType CallStatic<ReturnType> (string methodName, params object[] args) {
			return typeof(ReturnType) == typeof(AndroidJavaObject) ? (ReturnType)(object)new AndroidJavaObject(className + "." + methodName, args) : default(ReturnType);
		}
		public FieldType GetStatic<FieldType> (string fieldName) {
			return typeof(FieldType) == typeof(AndroidJavaObject) ? (FieldType)(object)new AndroidJavaObject(className + "." + fieldName) : default(FieldType);
		}
		public override string ToString () { return args != null && args.Length == 1 ? args[0]?.ToString() : className; }
		public void Dispose () { }
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass (string className) : base(className) { }
	}
}
