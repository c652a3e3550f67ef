/*
 * Shows its message once through GameController's achievement notification, passing 12 as the
 * second argument; later calls do nothing because the flag is never reset.
 */
using UnityEngine;

public class EnemyAttackNotification : MonoBehaviour {

    public string message;
    private bool hasShownNotification;

    public void ShowNotification() {
        if (!hasShownNotification) {
            hasShownNotification = true;
            GameController.SharedController().ShowAchNotification(message, 12);
        }
    }
}
