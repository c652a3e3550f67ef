// Stand-in for the Unity engine's sound, plainly: sources that "play" for their clip's length, clips and the listener (no output).
namespace UnityEngine {

	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public class AudioClip : Object {
		public float length { get; private set; }
		/// A blank placeholder clip; length = lengthSamples / frequency.
		public static AudioClip Create (string name, int lengthSamples, int channels, int frequency, bool stream) {
			return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
		}
	}

	public class AudioSource : Behaviour {
		bool playing;
		double playStart;
		public AudioClip clip;
		public float volume = 1f, maxDistance = 500f, spatialBlend;
		public bool loop, mute, playOnAwake = true;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
		/// True until the clip's length has passed (real time), unless looping.
		public bool isPlaying { get { return playing && !Object.IsNull(clip) && (loop || Time.unscaled - playStart < clip.length); } }
		public void Play () { if (!enabledCalled) return; playing = true; playStart = Time.unscaled; }
		public void Stop () { playing = false; }
		internal override void EngineEnable () { if (playOnAwake && !Object.IsNull(clip)) Play(); }
		internal override void EngineDisable () { playing = false; }
		internal override void Cloned () { base.Cloned(); playing = false; }
	}

	public class AudioListener : Behaviour { }
}
