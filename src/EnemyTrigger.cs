/*
 * Provokes a creator place's enemies when a Player-tagged collider enters, choosing the small
 * group or the big enemy according to type.
 */
using UnityEngine;

public class EnemyTrigger : MonoBehaviour {

    public EnemyCreatorPlace creatorPlace;
    public Constants.EnemyTriggerType type;

    private void Start() {
        
    }

    private void OnTriggerEnter(Collider other) {
        if (other.gameObject.CompareTag("Player")) {
            if (type == Constants.EnemyTriggerType.kEnemyTriggerTypeSmallEnemies) {
                // The entering collider's object must carry a KTPlayer, since it is passed on as
                // the target.
                creatorPlace.ProvokeSmallEnemies(other.GetComponent<KTPlayer>());
            } else {
                creatorPlace.ProvokeBigEnemy(other.GetComponent<KTPlayer>());
            }

            // Disabling the sphere collider stops later entries from firing this trigger again.
            GetComponent<SphereCollider>().enabled = false;
        }
    }
}
