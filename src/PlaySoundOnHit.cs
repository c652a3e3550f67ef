/*
 * Plays this object's AudioSource whenever something tagged Player collides with it.
 */
using UnityEngine;

public class PlaySoundOnHit : MonoBehaviour
{
	#region Private Methods

	private void OnCollisionEnter(Collision other)
	{
		if (other.transform.CompareTag("Player") && GetComponent<AudioSource>())
		{
			GetComponent<AudioSource>().Play();
		}
	}

	#endregion
}
