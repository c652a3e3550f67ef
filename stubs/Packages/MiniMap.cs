// Stand-in for the minimap kit (bl_MiniMap): the map's target and the items that put an icon on it.
using UnityEngine;
using UnityEngine.UI;

public enum ItemEffect { None }

public class bl_MiniMap : MonoBehaviour {
	public GameObject m_Target;
}

public class bl_MiniMapItem : MonoBehaviour {
	public GameObject GraphicPrefab;
	public Sprite Icon;
	public float Size = 20f;
	public bool OffScreen = true;
	public bool isInteractable = true;
	public float BorderOffScreen = 0.01f;
	public float OffScreenSize = 10f;
	public ItemEffect m_Effect = ItemEffect.None;
	public Vector3 OffSet = Vector3.zero;
	GameObject shownIcon;

	public Transform Target { get { return transform; } }

	void Start () {
		if (GraphicPrefab != null) {
			shownIcon = Instantiate (GraphicPrefab);
			shownIcon.name = "MapIcon " + name;
			bl_MiniMap map = FindObjectOfType<bl_MiniMap> ();
			if (map != null) shownIcon.transform.SetParent (map.transform, false);
		}
	}

	void OnDestroy () {
		DestroyItem (true);
	}

	public void DestroyItem (bool immediately) {
		if (shownIcon != null) {
			Destroy (shownIcon);
			shownIcon = null;
		}
	}
}

public class bl_IconItem : MonoBehaviour {
	public Text InfoText;

	public void DestroyIcon (bool immediately) {
		Destroy (gameObject);
	}
}
