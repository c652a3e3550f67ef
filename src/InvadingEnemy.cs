using UnityEngine;

/// <summary>
/// Marks an invader; when it dies the marker goes and the body is an ordinary dead enemy.
/// </summary>
public class InvadingEnemy : MonoBehaviour {

	public void Died () {
		Destroy (this);
	}
}
