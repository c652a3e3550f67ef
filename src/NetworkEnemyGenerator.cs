/*
 * Spawns the room's enemies as Photon scene objects. GenerateEnemies first places one giant boss
 * at each giant spawn point, then turns part of the surprise-object slots into normal enemies. A
 * normal enemy's type is chosen at random from networkEnemyData, limited by the area collider
 * around the slot and by whether the slot is a nest.
 */
using UnityEngine;

public class NetworkEnemyGenerator : MonoBehaviour {

	public Transform[] giantSpawnPoints;
	public Transform enemyAreasParent;
	public NetworkEnemyData[] networkEnemyData;
	
	private void GenerateGiantEnemies() {
		for (int i = 0; i < giantSpawnPoints.Length; i++) {
			Vector3 spawnPoint = giantSpawnPoints[i].position;
			// The prefab name follows the array index plus one, so index 0 loads
			// "GiantBosses/Giant_1".
			PhotonNetwork.InstantiateSceneObject ("GiantBosses/Giant_" + (i + 1), spawnPoint, Quaternion.identity, 0, null);
		}
	}

	/// <summary>
	/// Uses the first area collider whose bounds hold the position and falls back to AllArea. Area
	/// tags must match EnumAreaType member names exactly, or Enum.Parse throws.
	/// </summary>
	private EnemyAreaType GetAreaType(Vector3 position) {
		EnemyAreaType areaType = EnemyAreaType.AllArea;
		for (int i = 0; i < enemyAreasParent.childCount; i++) {
			Transform enemyArea = enemyAreasParent.GetChild (i);
			if (enemyArea.GetComponent<Collider> ().bounds.Contains (position)) {
				areaType = (EnemyAreaType)System.Enum.Parse(typeof(EnemyAreaType), enemyArea.tag);
				break;
			}
		}
		return areaType;
	}

	/// <summary>
	/// Shuffles in place: Random.Range with ints excludes the upper bound, so each slot swaps with
	/// one at or after it. The same array is returned.
	/// </summary>
	private NetworkEnemyData[] Shuffle(NetworkEnemyData[] array) {
		for (int i = 0; i < array.Length; i++) {
			NetworkEnemyData tmp = array[i];
			int randomIndex = Random.Range(i, array.Length);
			array[i] = array[randomIndex];
			array[randomIndex] = tmp;
		}
		return array;
	}

	/// <summary>
	/// Takes the first entry, after a fresh shuffle, that lists the area, matches canFly and does
	/// not exclude the area. Returns an empty string when none fits, and the caller then spawns
	/// nothing.
	/// </summary>
	private string GetEnemyName(EnemyAreaType area, bool canFly) {
		string enemyToPick = string.Empty;
		networkEnemyData = Shuffle (networkEnemyData);
		for (int i = 0; i < networkEnemyData.Length; i++) {
			NetworkEnemyData data = networkEnemyData [i];
			for (int j = 0; j < data.areaTypes.Length; j++) {
				if (data.areaTypes[j] == area && data.canFly == canFly) {
					enemyToPick = data.name;
					break;
				}
			}
			if (!string.IsNullOrEmpty(enemyToPick)) {
				for (int k = 0; k < data.excludedAreaTypes.Length; k++) {
					if (data.excludedAreaTypes[k] == area) {
						enemyToPick = string.Empty;
						break;
					}
				}
			}
			if (!string.IsNullOrEmpty(enemyToPick)) {
				break;
			}
		}
		return enemyToPick;
	}

	private void GenerateNormalEnemies() {
		Transform surprisesParent = GameController.SharedController().surpriseObjectController.transform;
		// Asks for three quarters of the slot count, cut down: 20 children give 15 indexes.
		int[] spawnPoints = GameController.SharedController ().surpriseObjectController.GetRandomUniqueIndexes (surprisesParent.childCount, (int)(surprisesParent.childCount * 0.75f));
		for (int i = 0; i < spawnPoints.Length; i++) {
			Transform spawnPoint = surprisesParent.GetChild (spawnPoints[i]);
			// Only inactive slots are used. They are turned on with their collider and
			// SurpriseObject disabled, and their particle effect is removed.
			if (!spawnPoint.gameObject.activeSelf) {
				spawnPoint.GetComponent<BoxCollider>().enabled = false;
				spawnPoint.GetComponent<SurpriseObject>().enabled = false;
				spawnPoint.gameObject.SetActive (true);
				EnemyAreaType enemyAreaType = GetAreaType(spawnPoint.position);
				if (spawnPoint.GetComponent<ParticleSystem>()) {
					Destroy(spawnPoint.GetComponent<ParticleSystem>());
					if (spawnPoint.childCount > 0) {
						Destroy(spawnPoint.GetChild (0).gameObject);
					}
				}
				Vector3 spawnPosition = spawnPoint.position;
				// A slot whose name contains "Nest" gets a flying enemy.
				string nameToInstantiate = GetEnemyName(enemyAreaType, spawnPoint.name.Contains ("Nest"));
				if (!string.IsNullOrEmpty(nameToInstantiate)) {
					PhotonNetwork.InstantiateSceneObject("NormalEnemies/" + nameToInstantiate, spawnPosition, Quaternion.identity, 0, null);
				}
			}
		}
	}

	public void GenerateEnemies() {
		GenerateGiantEnemies ();
		GenerateNormalEnemies ();
	}

	[System.Serializable]
	public class NetworkEnemyData {
		public string name;
		public bool canFly;
		public EnemyAreaType[] areaTypes;
		public EnemyAreaType[] excludedAreaTypes;
	}
}
