using UnityEngine;

/// <summary>
/// The health bar: a value clamped to 0..MaxValue that tells GameController when it falls
/// below 20 % (once per fall) and when it is empty.
/// </summary>
public class KTSlider : MonoBehaviour {

	#region Variables
	public string lowValueText = "Low Energy!";

	private float maxValue = 100f;
	private float currentValue = 100f;
	private bool isLow;
	#endregion Variables

	public float MaxValue {
		get {
			return maxValue;
		}
		set {
			maxValue = value;
			currentValue = Mathf.Clamp (currentValue, 0f, maxValue);
		}
	}

	public float CurrentValue {
		get {
			return currentValue;
		}
		set {
			float oldValue = currentValue;
			currentValue = Mathf.Clamp (value, 0f, maxValue);
			bool belowLimit = currentValue < maxValue * 0.2f;
			if (!belowLimit) {
				isLow = false;
			}
			if (currentValue >= oldValue) {
				return;
			}
			if (currentValue <= 0f) {
				// Told once the caller is done: NetworkCharacter.DoDamage records the attacker, whom the death scores, after the damage.
				GameController.SharedController ().Invoke ("SliderEmpty", 0f);
			} else if (belowLimit && !isLow) {
				isLow = true;
				GameController.SharedController ().SliderLessThan20 (lowValueText);
			}
		}
	}
}
