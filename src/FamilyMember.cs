using UnityEngine;

/// <summary>
/// A mate with health that enemies can attack; it is lost when its health runs out.
/// </summary>
public class FamilyMember : MonoBehaviour {

	public int health = 100;
	public int damagePerHit = 5;

	public bool CanBeAttacked () {
		return health > 0;
	}

	public void ApplyDamage () {
		if (CanBeAttacked ()) {
			health = Mathf.Max (0, health - damagePerHit);
			if (health == 0) {
				Killed ();
			}
		}
	}

	/// <summary>
	/// Called when enemies are sent after this mate: it dies if GameController reports the mate killed.
	/// </summary>
	public void RegisterDelegate () {
		GameController.SharedController ().MateKilled += Killed;
	}

	void Killed () {
		health = 0;
		gameObject.SetActive (false);
	}
}
