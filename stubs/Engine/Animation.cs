// Stand-in for the Unity engine's animation, plainly: an animator that remembers triggers and floats (no clips are played).
using System.Collections.Generic;

namespace UnityEngine {

	public class AnimatorControllerParameter {
		public string name = "";
	}

	public struct AnimatorStateInfo {
		internal string state;
		internal float clip;
		/// True for the last trigger set ("Idle" at first).
		public bool IsName (string name) { return state == name; }
		public float length { get { return clip; } }
	}

	public class Avatar : Object { }

	public class Animator : Behaviour {
		string state = "Idle";
		Dictionary<string, float> floats = new Dictionary<string, float>();
		/// The controller's parameters (set by the host for each placeholder controller).
		public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
		/// The placeholder clip length reported by GetCurrentAnimatorStateInfo.
		public float clipLength = 1f;
		public void SetTrigger (string name) { state = name; }
		public void SetFloat (string name, float value) { floats[name] = value; }
		public float GetFloat (string name) { return floats.TryGetValue(name, out float v) ? v : 0f; }
		public void Stop () { }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo (int layerIndex) { return new AnimatorStateInfo { state = state, clip = clipLength }; }
		internal override void Cloned () { base.Cloned(); state = "Idle"; floats = new Dictionary<string, float>(); }
	}
}
