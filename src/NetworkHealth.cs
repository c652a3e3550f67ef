/*
 * Shows a health bar over a remote player that always turns to face the main camera.
 */
using UnityEngine;
using EnergyBarToolkit;

public class NetworkHealth : MonoBehaviour {

	public EnergyBar energyBar;

	void Update () {
		if (gameObject.activeSelf) {
			energyBar.transform.LookAt (Camera.main.transform);
		}
	}

	/// <summary>
	/// The range is 0 to the starting health.
	/// </summary>
	public void Init(int health) {
		energyBar.SetValueMax(health);
		energyBar.SetValueMin (0);
		energyBar.SetValueCurrent (health);
	}

	public void SetCurrentValue(int updatedHealth) {
		energyBar.SetValueCurrent (updatedHealth);
		FilledRendererUGUI barRenderer = energyBar.gameObject.GetComponent<FilledRendererUGUI> ();
		// The bar turns red at 10 or below and yellow from 11 to 30; above 30 its color is left as
		// it is. At 0 or below it is hidden.
		if (updatedHealth <= 10) {
			if (barRenderer.spriteBarColor != Color.red) {
				barRenderer.spriteBarColor = Color.red;
			}
		} else if (updatedHealth <= 30) {
			if (barRenderer.spriteBarColor != Color.yellow) {
				barRenderer.spriteBarColor = Color.yellow;
			}
		}
		if (updatedHealth <= 0) {
			energyBar.gameObject.SetActive(false);
		}
	}
}
