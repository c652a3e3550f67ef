using UnityEngine;

/// <summary>
/// Portals in order: standing at one ports the player to the next (the last leads to the first).
/// </summary>
public class PortalController : MonoBehaviour {

	public Transform[] portals;
	public float portalDistance = 5f;

	/// <summary>
	/// Vector3.zero when the player is not at a portal.
	/// </summary>
	public Vector3 GetTargetPosition () {
		Vector3 playerPos = GameController.SharedController ().player.transform.position;
		for (int i = 0; i < portals.Length; i++) {
			if (Vector3.Distance (playerPos, portals [i].position) <= portalDistance) {
				return portals [(i + 1) % portals.Length].position;
			}
		}
		return Vector3.zero;
	}
}
