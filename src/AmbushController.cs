/*
 * Spawns one randomly chosen enemy prefab at a fixed interval once ScheduleAmbush is called. Each
 * spawn is weakened and announced, placed behind and above the player, then dropped onto the
 * ground below. An AmbushEnemy component is then attached so the enemy runs off later.
 * ScheduleAmbush picks the interval once, and the repeat keeps that spacing until OnDestroy
 * cancels it.
 */
using UnityEngine;

/// <summary>
/// Periodically spawns ambush enemies that run away after a delay.
/// </summary>

public class AmbushController : MonoBehaviour {

	public Enemy[] ambushEnemyPrefabs;
	public float ambushStartingTimeRange = 1.0f;//in minutes
	public float ambushEndingTimeRange = 3.0f;//in minutes
	public float runAwayDelayInSeconds = 15.0f;

	public float enemyAttributesMult = 0.3f;//multiplier for the enemy's health and damage

	void Start() {
	}

	void OnDestroy() {
		CancelInvoke();
	}

	public void ScheduleAmbush() {
		// Integer Random.Range excludes the upper bound, so the choice is 0 to 14 and each of the
		// three branches covers five values.
		int random_range_choice = Random.Range(0, 15);//total = 15
		float random_range = ambushStartingTimeRange;

		if (random_range_choice < 5) {//range = 5/15
			random_range = ambushStartingTimeRange;
		}
		else if(random_range_choice < 10) {//range = 5/15
			// The middle third uses the midpoint of the two ranges; the defaults give 1, 2 or 3
			// minutes.
			random_range = (ambushStartingTimeRange + ambushEndingTimeRange) / 2f;
		}
		else {//range = 5/15
			random_range = ambushEndingTimeRange;
		}

		// The same value is both the first delay and the repeat period, so a 2-minute pick gives
		// the first ambush at 120 s and then one every 120 s.
		InvokeRepeating("CreateAmbush", random_range * 60.0f, random_range * 60.0f);
	}

	void CreateAmbush() {
		Enemy enemyObj = Instantiate(ambushEnemyPrefabs[Random.Range(0, ambushEnemyPrefabs.Length)]);
		enemyObj.isColliderTriggerEnemy = true;
		enemyObj.canColliderTriggerEnemyBeAttacked = true;

		enemyObj.isAmbushEnemy = true;

		// The cast truncates, so a maxHealth of 100 becomes 30 and a damageValue of 5 becomes 1
		// (1.5 truncated).
		enemyObj.maxHealth = (int) (enemyObj.maxHealth * enemyAttributesMult);
		enemyObj.damageValue = (int) (enemyObj.damageValue * enemyAttributesMult);

		GameController.SharedController().ShowAchNotification("Enemy Owl Attack!", 12);
		GameController.SharedController().soundManager.PlayAmbushSound();

		float xOffset = -0.5f;

		float spawnDistance = GameController.SharedController().enemyGenerator.placementDifference * 0.5f;
		// The point is in the player's local space: with spawn distance d it lies d behind and
		// 0.5·d to the left.
		Vector3 pos = GameController.SharedController().player.transform.TransformPoint(new Vector3(xOffset, 0, -1) * spawnDistance);
		// Raising the point 20 units above the player lets the downward ray start above the
		// ground.
		pos.y = GameController.SharedController().player.transform.position.y + 20.0f;

		enemyObj.transform.position = pos;

		RaycastHit hit;
		// If the ray hits nothing, the enemy stays at the raised point.
		if(Physics.Raycast(pos, -Vector3.up, out hit)) {
			enemyObj.transform.position = hit.point;
		}
		else {
			enemyObj.transform.position = pos;
		}

		AmbushEnemy ambushEnemy = enemyObj.gameObject.AddComponent<AmbushEnemy>();
		ambushEnemy.Init(runAwayDelayInSeconds);

		GameController.SharedController().player.CheckForEnablingCallButton();
	}
}
