/*
 * Adds a bl_MiniMapItem set up from the assigned prefab and icon, and later removes it again
 * through the kept reference.
 */
using UnityEngine;

/// <summary>
/// Adds and removes this object's minimap marker on request.
/// </summary>
public class MiniMapItemPlacer : MonoBehaviour {

	public GameObject miniMapGraphicPrefab;
	public Sprite miniMapIcon;

	bl_MiniMapItem mapItem;

	public void CreateMiniMapItem () {
		// Without both the prefab and the icon nothing is added, and DestroyMiniMapItem then does
		// nothing.
		if (miniMapGraphicPrefab != null && miniMapIcon != null) {
			mapItem = gameObject.AddComponent<bl_MiniMapItem> ();
			mapItem.GraphicPrefab = miniMapGraphicPrefab;
			mapItem.Icon = miniMapIcon;
			mapItem.Size = 15f;
			mapItem.OffScreen = false;
			mapItem.isInteractable = false;
			mapItem.BorderOffScreen = 0.01f;
			mapItem.OffScreenSize = 10f;
			mapItem.m_Effect = ItemEffect.None;
		}
	}

	public void DestroyMiniMapItem () {
		if (mapItem != null) {
			mapItem.DestroyItem (true);
			Destroy (mapItem);
			// Clearing the reference makes a repeated call do nothing.
			mapItem = null;
		}
	}
}
