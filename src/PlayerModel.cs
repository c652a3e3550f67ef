using System;
using UnityEngine;

/// <summary>
/// On the model: its death animation's event raises onDeathComplete.
/// </summary>
public class PlayerModel : MonoBehaviour {

	public Action onDeathComplete;

	void DeathComplete () {
		if (onDeathComplete != null) {
			onDeathComplete ();
		}
	}
}
