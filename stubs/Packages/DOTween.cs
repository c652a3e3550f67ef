// Stand-in for DOTween (DG.Tweening): a shake that only waits its duration, then runs its OnComplete callback.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {
	public delegate void TweenCallback ();

	public class Tweener {
		internal Transform target;
		internal float remaining;
		internal TweenCallback onComplete;

		public Tweener OnComplete (TweenCallback action) { onComplete = action; return this; }
	}

	public static class ShortcutExtensions {
		public static Tweener DOShakeScale (this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f) {
			Tweener tween = new Tweener { target = target, remaining = duration };
			DOTweenRunner.Add (tween);
			return tween;
		}
	}

	// Hidden object that advances the tweens on game time, kept across scene loads like DOTween's own.
	public class DOTweenRunner : MonoBehaviour {
		static DOTweenRunner instance;
		readonly List<Tweener> tweens = new List<Tweener> ();

		internal static void Add (Tweener tween) {
			if (instance == null) {
				GameObject go = new GameObject ("[DOTween]");
				DontDestroyOnLoad (go);
				instance = go.AddComponent<DOTweenRunner> ();
			}
			instance.tweens.Add (tween);
		}

		void Update () {
			foreach (Tweener tween in tweens.ToArray ()) {
				tween.remaining -= Time.deltaTime;
				if (tween.remaining > 0f) continue;
				tweens.Remove (tween);
				if (tween.target != null && tween.onComplete != null) tween.onComplete ();
			}
		}
	}
}
