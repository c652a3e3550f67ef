/*
 * Links Enemy's events to EnemyActions on the same object: it subscribes in Awake and unsubscribes
 * in OnDestroy. Each handler passes the call on to the matching action. Provoking is always forced
 * and damage always updates stats. playerId and the actions' return values are not used.
 */
using UnityEngine;

public class EnemyOfflineController : MonoBehaviour {
    private Enemy enemy;
    private EnemyActions enemyActions;

    private void Awake() {
        enemyActions = GetComponent<EnemyActions>();
        enemy = GetComponent<Enemy>();

        enemy.onProvoked += OnProvoked;
        enemy.onAttack += OnAttack;
        enemy.onBecomeSafe += OnBecomeSafe;
        enemy.onEndAttack += OnEndAttack;
        enemy.onApplyDamage += OnApplyDamage;
        enemy.onRemove += OnRemove;
    }

    private void OnDestroy() {
        // Skips unsubscribing when the Enemy has already been destroyed.
        if (enemy) {
            enemy.onProvoked -= OnProvoked;
            enemy.onAttack -= OnAttack;
            enemy.onBecomeSafe -= OnBecomeSafe;
            enemy.onEndAttack -= OnEndAttack;
            enemy.onApplyDamage -= OnApplyDamage;
            enemy.onRemove -= OnRemove;
        }
    }

    private void OnProvoked(KTPlayer player, bool isForced) {
        enemyActions.Provoked(player, true);
    }

    private void OnAttack() {
        enemyActions.Attack();
    }

    private void OnBecomeSafe() {
        enemyActions.BecomeSafe();
    }

    private void OnEndAttack() {
        enemyActions.EndAttack();
    }

    private void OnApplyDamage(int damage, int playerId) {
        enemyActions.ApplyDamage(damage, true);
    }

    private void OnRemove(bool isEaten) {
        enemyActions.Remove(isEaten);
    }
}
