/*
 * Groups the enemies placed at one spot and wakes them when asked. Start activates every small
 * enemy. Each provoke method turns off kinematic physics so the enemy can move, calls Provoked
 * without force, and asks the player to check its call button.
 */
using UnityEngine;

public class EnemyCreatorPlace : MonoBehaviour {

    public Enemy[] smallEnemies;
    public Enemy bigEnemy;

    private void Start() {
        for (int j = 0; j < smallEnemies.Length; j++) {
            smallEnemies[j].gameObject.SetActive(true);
        }
    }

    public void ProvokeSmallEnemies(KTPlayer player) {
        for (int j = 0; j < smallEnemies.Length; j++) {
            smallEnemies[j].GetComponent<Rigidbody>().isKinematic = false;
            smallEnemies[j].Provoked(player, false);
        }

        // An empty small group skips the call button check.
        if (smallEnemies.Length > 0) {
            GameController.SharedController().player.CheckForEnablingCallButton();
        }
    }

    public void ProvokeBigEnemy(KTPlayer player) {
        bigEnemy.GetComponent<Rigidbody>().isKinematic = false;
        bigEnemy.Provoked(player, false);
        GameController.SharedController().player.CheckForEnablingCallButton();
    }
}
