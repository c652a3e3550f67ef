/*
 * Serializable settings that pair an Enemy prefab with included and excluded area types and a
 * maxCount.
 */
using UnityEngine;

[System.Serializable]
public class EnemyData {
    public Enemy prefab;
    public EnemyAreaType[] areaTypes;
    public EnemyAreaType[] exculdedAreaTypes;
    public int maxCount;
}
