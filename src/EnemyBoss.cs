/*
 * Keeps a boss's minimap marker and its whole group in step with the saved kill state.
 * CheckIfKilled asks Controller whether the boss is dead, using the simple or the super boss query
 * chosen by bossCategory. If it is dead, it hides the group and removes the marker; if not, it
 * enables the marker. Killed activates any attached task, removes the marker, records the kill
 * with Controller and shows the matching alert. PlayBossSound plays the attack sound at most once
 * per instance.
 */
using UnityEngine;

public class EnemyBoss : MonoBehaviour {

    public GameObject myCompleteGroup;
    public Constants.BossCategory bossCategory;
    public Constants.EnemyBossType bossType;
    public Task task;

    private bool canPlayBossAttackSound = true;

    private void HideMeAndUnlockDependentItems() {
        HideMiniMapItem();

        myCompleteGroup.SetActive(false);
    }

    public void PlayBossSound() {
        if (canPlayBossAttackSound) {
            canPlayBossAttackSound = false;
            GameController.SharedController().soundManager.PlayBossAttackSound();
        }
    }

    public void CheckIfKilled() {
        bool isKilled = false;

        // Any category other than kSimpleBoss is treated as a super boss here and in Killed.
        if (bossCategory == Constants.BossCategory.kSimpleBoss) {
            if (Controller.IsBossKilled(bossType)) {
                HideMeAndUnlockDependentItems();
                isKilled = true;
            }
        } else {
            if (Controller.IsSuperBossKilled(bossType)) {
                HideMeAndUnlockDependentItems();
                isKilled = true;
            }
        }

        if (!isKilled) {
            ShowMiniMapItem();
        }
    }

    public void Killed() {
        CheckForTask();
        HideMiniMapItem();

        if (bossCategory == Constants.BossCategory.kSimpleBoss) {
            Controller.KillBoss(bossType);
            GameController.SharedController().ShowBossAlert();
        } else {
            Controller.KillSuperBoss(bossType);
            GameController.SharedController().ShowSuperBossAlert();
        }
    }

    private void CheckForTask() {
        if (task) {
            task.Activate();
        }
    }

    private void HideMiniMapItem() {
        // The marker destroys its item first, then the component itself is destroyed. From the
        // next frame on, Show and Hide find no component and do nothing.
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
