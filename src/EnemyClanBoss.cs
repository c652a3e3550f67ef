/*
 * Follows the boss pattern but is keyed by enemyClanNumber. CheckIfKilled hides the group and
 * removes the minimap marker when Controller reports the clan killed; otherwise it enables the
 * marker. Killed only activates any task and removes the marker. PlayBossSound plays the attack
 * sound at most once.
 */
using UnityEngine;

public class EnemyClanBoss : MonoBehaviour {

    public GameObject myCompleteGroup;
    public int enemyClanNumber;
    public Task task;

    private bool canPlayBossAttackSound = true;

    public void PlayBossSound() {
        if (canPlayBossAttackSound) {
            canPlayBossAttackSound = false;
            GameController.SharedController().soundManager.PlayBossAttackSound();
        }
    }

    public void CheckIfKilled() {
        if (Controller.IsEnemyClanKilled(enemyClanNumber)) {
            HideMiniMapItem();
            myCompleteGroup.SetActive(false);
        } else {
            ShowMiniMapItem();
        }
    }

    public void Killed() {
        CheckForTask();
        HideMiniMapItem();
    }

    private void CheckForTask() {
        if (task) {
            task.Activate();
        }
    }

    private void HideMiniMapItem() {
        // Once the component is destroyed, later calls to this method and to ShowMiniMapItem find
        // nothing.
        if (GetComponent<bl_MiniMapItem>()) {
            GetComponent<bl_MiniMapItem>().DestroyItem(true);
            Destroy(GetComponent<bl_MiniMapItem>());
        }
    }

    private void ShowMiniMapItem() {
        if (GetComponent<bl_MiniMapItem>()) {
            GetComponent<bl_MiniMapItem>().enabled = true;
        }
    }
}
