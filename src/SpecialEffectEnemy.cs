using UnityEngine;

/// <summary>
/// An enemy with an effect object (fire, smoke) that stops when it dies.
/// </summary>
public class SpecialEffectEnemy : MonoBehaviour {

	public GameObject effectObject;

	public void Stop () {
		effectObject.SetActive (false);
	}
}
