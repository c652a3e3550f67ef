// Stand-in for the Unity engine's animation, plainly: an animator that remembers triggers and floats (no clips are played).
using System.Collections.Generic;

namespace UnityEngine {

	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
	public class AnimatorControllerParameter {
		public string name = "";
		public AnimatorControllerParameterType type = AnimatorControllerParameterType.Trigger;
	}

	public struct AnimatorStateInfo {
		internal string state;
		internal float clip;
		/// True for the last trigger set ("Idle" at first).
		public bool IsName (string name) { return state == name; }
		public float length { get { return clip; } }
	}

	public class Avatar : Object { }
	public class RuntimeAnimatorController : Object { }

	public class Animator : Behaviour {
		string state = "Idle";
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, bool> bools = new Dictionary<string, bool>();
		/// The controller's parameters (set by the host for each placeholder controller).
		public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
		/// The placeholder clip length reported by GetCurrentAnimatorStateInfo.
		public float clipLength = 1f;
		public float speed = 1f;
		public Avatar avatar;
		public RuntimeAnimatorController runtimeAnimatorController;
		public bool applyRootMotion;
		public void SetTrigger (string name) { state = name; }
		public void ResetTrigger (string name) { }
		public void SetFloat (string name, float value) { floats[name] = value; }
		public float GetFloat (string name) { return floats.TryGetValue(name, out float v) ? v : 0f; }
		public void SetBool (string name, bool value) { bools[name] = value; }
		public bool GetBool (string name) { return bools.TryGetValue(name, out bool v) && v; }
		public void Play (string stateName) { state = stateName; }
		public void Stop () { }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo (int layerIndex) { return new AnimatorStateInfo { state = state, clip = clipLength }; }
		internal override void Cloned () { base.Cloned(); state = "Idle"; floats = new Dictionary<string, float>(); bools = new Dictionary<string, bool>(); }
	}
}
