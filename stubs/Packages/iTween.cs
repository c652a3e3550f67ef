// Stand-in for the iTween asset: linear local/world moves and rotations over "time", then the onComplete message.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour {
	public enum EaseType { linear }

	Hashtable args;
	bool isRotation, isLocal;
	Vector3 fromPos, toPos;
	Quaternion fromRot, toRot;
	float duration, elapsed;

	public static Hashtable Hash (params object[] args) {
		Hashtable table = new Hashtable ();
		for (int i = 0; i + 1 < args.Length; i += 2) table[((string)args[i]).ToLower ()] = args[i + 1];
		return table;
	}

	public static void MoveTo (GameObject target, Hashtable args) { Launch (target, args, false); }

	public static void RotateTo (GameObject target, Hashtable args) { Launch (target, args, true); }

	/// <summary>
	/// Only x, y, z, time, islocal, oncomplete and oncompletetarget are read, and every tween here
	/// is linear; iTween also takes position or rotation, delay, speed and easetype, whose default
	/// is easeOutExpo.
	/// </summary>
	static void Launch (GameObject target, Hashtable args, bool rotation) {
		iTween tween = target.AddComponent<iTween> ();
		tween.args = args;
		tween.isRotation = rotation;
		tween.isLocal = args.ContainsKey ("islocal") && (bool)args["islocal"];
		tween.duration = args.ContainsKey ("time") ? System.Convert.ToSingle (args["time"]) : 1f;
		Transform t = target.transform;
		if (rotation) {
			tween.fromRot = tween.isLocal ? t.localRotation : t.rotation;
			Vector3 e = tween.isLocal ? t.localEulerAngles : t.eulerAngles;
			tween.toRot = Quaternion.Euler (Get (args, "x", e.x), Get (args, "y", e.y), Get (args, "z", e.z));
		} else {
			tween.fromPos = tween.isLocal ? t.localPosition : t.position;
			tween.toPos = new Vector3 (Get (args, "x", tween.fromPos.x), Get (args, "y", tween.fromPos.y), Get (args, "z", tween.fromPos.z));
		}
	}

	static float Get (Hashtable args, string key, float fallback) {
		return args.ContainsKey (key) ? System.Convert.ToSingle (args[key]) : fallback;
	}

	void Update () {
		elapsed += Time.deltaTime;
		float f = duration <= 0f ? 1f : Mathf.Clamp01 (elapsed / duration);
		if (isRotation) {
			Quaternion q = Quaternion.Slerp (fromRot, toRot, f);
			if (isLocal) transform.localRotation = q; else transform.rotation = q;
		} else {
			Vector3 p = Vector3.Lerp (fromPos, toPos, f);
			if (isLocal) transform.localPosition = p; else transform.position = p;
		}
		if (f < 1f) return;
		Destroy (this);
		if (args.ContainsKey ("oncomplete")) {
			GameObject receiver = args.ContainsKey ("oncompletetarget") ? (GameObject)args["oncompletetarget"] : gameObject;
			if (receiver != null) receiver.SendMessage ((string)args["oncomplete"]);
		}
	}
}
