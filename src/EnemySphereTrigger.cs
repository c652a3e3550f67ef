/*
 * A component whose only method, Start, is empty; it holds no state.
 */
using UnityEngine;

public class EnemySphereTrigger : MonoBehaviour {

    private void Start() {
        
    }
}
