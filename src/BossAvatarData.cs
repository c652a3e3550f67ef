/*
 * Serializable record pairing a boss type with its display name, icon and Avatar.
 */
using UnityEngine;

[System.Serializable]
public class BossAvatarData {
	public string name;
	public Constants.EnemyBossType type;
	public Sprite icon;
	public Avatar avatar;
}
