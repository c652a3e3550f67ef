/*
 * Extension method that reports whether an Animator has a parameter with exactly the given name,
 * by checking each of its parameters in turn.
 */
using UnityEngine;

public static class AnimatorExtensions {

	public static bool ContainsParam (this Animator animator, string paramName) {
		foreach (AnimatorControllerParameter param in animator.parameters) {
			if (param.name == paramName) {
				return true;
			}
		}
		return false;
	}
}
