using UnityEngine;

public static class AnimatorExtensions {

	public static bool ContainsParam (this Animator animator, string paramName) {
		if (animator == null || animator.parameters == null) {
			return false;
		}
		foreach (AnimatorControllerParameter param in animator.parameters) {
			if (param.name == paramName) {
				return true;
			}
		}
		return false;
	}
}
