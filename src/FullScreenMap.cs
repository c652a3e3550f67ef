/*
 * Builds a full-screen map overlay each time the component is enabled during a started game. Each
 * bl_MiniMapItem in the scene that has a Target gets a new icon under iconsParent, placed by
 * projecting its ground position through fullScreenMapCamera into the parent rect. The player icon
 * is then positioned and rotated the same way. Created icons are kept in iconItems and destroyed
 * when the component is disabled or before the next rebuild. If the game has not started, no icons
 * are built and the player icon is hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
public class FullScreenMap : MonoBehaviour
{
	public Transform iconsParent;
	public Camera fullScreenMapCamera;
	public RectTransform playerIconRect;
	public bl_IconItem buttonItemPrefab;
	private List<bl_IconItem> iconItems;

	private float originalYPos;

	private void Awake()
	{
		// Saved once so OnEnable can restore this height after an enable before the game started
		// has moved the parent to zero.
		originalYPos = iconsParent.localPosition.y;
	}

	private void OnEnable()
	{
		if (!GameController.SharedController().isGameStarted)
		{
			playerIconRect.gameObject.SetActive(false);
			iconsParent.localPosition = Vector2.zero;
			return;
		}

		iconsParent.localPosition = new Vector2(0f, originalYPos);

		playerIconRect.gameObject.SetActive(true);
		RemovePlacedItems();
		AddNewItems();
	}
	private void OnDisable()
	{
		RemovePlacedItems();
	}
	private void RemovePlacedItems()
	{
		// iconItems stays null until AddNewItems first runs.
		if (iconItems == null) return;
		while (iconItems.Count > 0)
		{
			bl_IconItem item = iconItems[iconItems.Count - 1];
			iconItems.Remove(item);
			item.DestroyIcon(true);
		}
		iconItems.Clear();
	}
	private void AddNewItems()
	{
		this.iconItems = new List<bl_IconItem>();
		RectTransform iconsRectTransform = iconsParent.GetComponent<RectTransform>();
		bl_MiniMapItem[] mergeItems = FindObjectsOfType<bl_MiniMapItem>();
		for (int i = 0; i < mergeItems.Length; i++)
		{
			//if not have target continue to next item
			if (mergeItems[i].Target == null) continue;
			Sprite icon = mergeItems[i].Icon; float size = mergeItems[i].Size;
			// Height is dropped so only the ground-plane position is projected.
			Vector3 pos = mergeItems[i].Target.position; pos.y = 0;
			Vector3 offset = mergeItems[i].OffSet; // Get offset of MiniMapItem, if it has, to use the current.
			bl_IconItem item = Instantiate(buttonItemPrefab);
			item.GetComponent<Image>().sprite = icon;
			item.GetComponent<RectTransform>().sizeDelta = (Vector2.one * size) * 1.25f;
			item.InfoText.text = string.Empty;
			item.transform.SetParent(iconsParent);
			item.transform.localScale = Vector3.one; item.transform.localPosition = Vector3.zero;
			//Convert world position to a parallel resolution in 0 to 1 interval (standard viewport)
			Vector2 ViewportPosition = (Vector2)fullScreenMapCamera.WorldToViewportPoint(pos + offset); // Take here the offset.
			//Calc position
			Vector2 proportionalPosition = new Vector2(ViewportPosition.x * iconsRectTransform.sizeDelta.x - iconsRectTransform.sizeDelta.x * 0.5f, ViewportPosition.y * iconsRectTransform.sizeDelta.y - iconsRectTransform.sizeDelta.y * 0.5f);
			// Maps the 0 to 1 viewport value onto the parent's size, centred on its middle; for
			// width 800 and x 0.75 this gives 0.75 * 800 - 400 = 200.
			item.GetComponent<RectTransform>().anchoredPosition = proportionalPosition;
			this.iconItems.Add(item);
			if (icon != null)
			{
                // Icons whose sprite name matches this list are drawn above the rest, while others
                // go to index 2, behind later siblings.
                if (icon.name.Contains("map_green") || icon.name.Contains("book") || icon.name.Contains("nymph") || icon.name.Contains("map_orange") || icon.name.Contains("map_black") || icon.name.Contains("map_blue") || icon.name.Contains("map_green") || icon.name.Contains("map_queen") || icon.name.Contains("map_red") || icon.name.Contains("map_ant") || icon.name.Contains("map_wizard") || icon.name.Contains("map_yellow"))
                {
                    item.transform.SetAsLastSibling();
                }
                else
                {
                    item.transform.SetSiblingIndex(2);
                }
			}
		}
		Vector3 destiPosi = GameController.SharedController().player.transform.position;
		Vector3 oriEuler = GameController.SharedController().player.transform.eulerAngles;
		destiPosi.y = 0;
		Vector2 villPos = (Vector2)fullScreenMapCamera.WorldToViewportPoint(destiPosi);
		Vector2 _villPos = new Vector2(villPos.x * iconsRectTransform.sizeDelta.x - iconsRectTransform.sizeDelta.x * 0.5f, villPos.y * iconsRectTransform.sizeDelta.y - iconsRectTransform.sizeDelta.y * 0.5f);
		playerIconRect.anchoredPosition = _villPos;
		//Rotate the icon of player to facing of player.
		playerIconRect.eulerAngles = new Vector3(0, 0, -oriEuler.y);
		// Moved last after all icons exist so the player marker draws on top.
		playerIconRect.SetAsLastSibling();
	}
}
