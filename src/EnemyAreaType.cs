/// <summary>
/// Areas of the map; area objects in the scene are tagged with these names.
/// </summary>
public enum EnemyAreaType {
	AllArea
}
