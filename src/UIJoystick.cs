using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// On-screen joystick: the pointer's offset from the centre, in radii, kept inside the unit circle.
/// </summary>
public class UIJoystick : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {

	public event Action<Vector2> OnJoystickStart;
	public event Action<Vector2> OnJoystickMove;
	public event Action<Vector2> OnJoystickEnd;

	public float radius = 100f;

	public void OnBeginDrag (PointerEventData eventData) {
		if (OnJoystickStart != null) {
			OnJoystickStart (GetValue (eventData));
		}
	}

	public void OnDrag (PointerEventData eventData) {
		if (OnJoystickMove != null) {
			OnJoystickMove (GetValue (eventData));
		}
	}

	/// <summary>
	/// Also called with null to stop the joystick from code.
	/// </summary>
	public void OnEndDrag (PointerEventData eventData) {
		if (OnJoystickEnd != null) {
			OnJoystickEnd (Vector2.zero);
		}
	}

	Vector2 GetValue (PointerEventData eventData) {
		Vector2 offset = (eventData.position - new Vector2 (transform.position.x, transform.position.y)) / radius;
		if (offset.magnitude > 1f) {
			offset = offset.normalized;
		}
		return offset;
	}
}
