/*
 * Carries out the state changes for the Enemy component on the same object: provoking it into
 * running, starting and ending attacks, returning it to idle, applying damage and removing it
 * after death. Each public method reads enemy.State first and acts only from the states it allows,
 * so a call in any other state changes nothing. Attack schedules repeating DecreasePlayerHealth
 * calls on the enemy. EndAttack and BecomeSafe cancel them, and Attack cancels any earlier
 * schedule before starting a new one. EndAttack then calls Provoked with force, so the enemy goes
 * back to running toward the player.
 */
using UnityEngine;

public class EnemyActions : MonoBehaviour {
    private Enemy enemy;

    /// <summary>
    /// Caches the sibling Enemy; every method except Remove relies on this having run first.
    /// </summary>
    private void Awake() {
        enemy = GetComponent<Enemy>();
    }

    public void Provoked(KTPlayer player, bool isForced) {
        Constants.EnemyState state = enemy.State;
        Rigidbody rigidbody = enemy.GetComponent<Rigidbody>();
        Animator animator = enemy.myAnimator;

        // An idle enemy always responds. A forced call also wakes a running or attacking enemy,
        // but never a dead or eaten one.
        if (state == Constants.EnemyState.kEnemyIdle || (isForced && state != Constants.EnemyState.kEnemyDead && state != Constants.EnemyState.kEnemyEaten)) {
            enemy.playerTransform = player.transform;
            enemy.StopIdleMovement(false);
            enemy.EnableComponents(true, false);

            // A fully frozen body is freed to move but still cannot rotate; any other constraint
            // setting is left as it is.
            if (rigidbody.constraints == RigidbodyConstraints.FreezeAll) {
                rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
            }

            enemy.CalculateInitialDirection(player.transform);
            state = Constants.EnemyState.kEnemyRunning;
            enemy.State = state;

            // Swim is used only on water and only when the animator has that parameter; animators
            // without it fall back to Run.
            if (enemy.isOnWater && animator.ContainsParam("Swim")) {
                animator.SetTrigger("Swim");
            } else {
                animator.SetTrigger("Run");
            }

            enemy.CheckAndPlayAttackSound();
            enemy.SetFlyingModelPos(false);

            enemy.ShowBossNotification();
            enemy.StopSpecialEffects();
        }
    }

    public void Attack() {
        Constants.EnemyState state = enemy.State;
        Animator animator = enemy.myAnimator;

        // Needs a target whose KTPlayer can take damage; the target transform must carry a
        // KTPlayer for this lookup to work.
        if (state != Constants.EnemyState.kEnemyAttacking && state != Constants.EnemyState.kEnemyDead && state != Constants.EnemyState.kEnemyEaten && enemy.playerTransform != null && enemy.playerTransform.GetComponent<KTPlayer>().CanTakeDamage()) {
            state = Constants.EnemyState.kEnemyAttacking;
            enemy.State = state;

            animator.SetTrigger("Attack");

            if (enemy.attackInAir) {
                enemy.SetFlyingModelPos(true);
            } else {
                enemy.SetGroundedModelPos(false, true);
            }

            // Cancelling first keeps at most one repeating damage schedule alive when an earlier
            // one is still running.
            enemy.CancelInvoke("DecreasePlayerHealth");
            enemy.CheckForPlayerRotation();

            // Damage repeats every half of the length of the current layer-0 state. For a 1.2 s
            // state the first hit lands at 0.6 s, then every 0.6 s after that.
            float duration = animator.GetCurrentAnimatorStateInfo(0).length;
            enemy.InvokeRepeating("DecreasePlayerHealth", duration / 2f, duration / 2f);
            enemy.PlayAttackSource();
        }

        // Facing runs on every call, even when the attack branch above was skipped. A playerMate
        // takes priority over the player, and with neither set targetDir keeps its old value.
        if (enemy.playerMate == null && enemy.playerTransform != null) {
            enemy.targetDir = Vector3.Normalize(enemy.playerTransform.position - enemy.transform.position);
        } else if (enemy.playerMate != null) {
            enemy.targetDir = Vector3.Normalize(enemy.playerMate.transform.position - enemy.transform.position);
        }

        // Zeroing y keeps the enemy upright. Each call turns it only part of the way, a fraction
        // of 2 × deltaTime, so it needs repeated per-frame calls to face the target.
        enemy.targetDir.y = 0;
        enemy.transform.forward = Vector3.Slerp(enemy.transform.forward, enemy.targetDir, Time.deltaTime * 2f);
    }

    public void EndAttack() {
        Constants.EnemyState state = enemy.State;

        if (state == Constants.EnemyState.kEnemyAttacking) {
            enemy.CancelInvoke("DecreasePlayerHealth");

            // Forcing the provoke lets an attacking enemy switch straight back to running toward
            // the same player.
            if (enemy.playerTransform) {
                Provoked(enemy.playerTransform.GetComponent<KTPlayer>(), true);
            }
        }
    }

    public void BecomeSafe() {
        Constants.EnemyState state = enemy.State;

        // Only a chasing or attacking enemy can be made safe; it drops its target and stops any
        // damage schedule.
        if (state == Constants.EnemyState.kEnemyRunning || state == Constants.EnemyState.kEnemyAttacking) {
            enemy.IsSafe = true;

            state = Constants.EnemyState.kEnemyIdle;
            enemy.State = state;

            enemy.isBeginAttackSoundPlayed = false;
            enemy.PlayIdleAnimation();
            enemy.StopLooking();

            enemy.playerTransform = null;
            enemy.CancelInvoke("DecreasePlayerHealth");
        }
    }

    public bool ApplyDamage(int damageToApply, bool canUpdateStats) {
        bool isEnemyDead = false;
        Constants.EnemyState state = enemy.State;

        // Returns true when the enemy was already dead or dies from this hit. Health can go below
        // zero.
        if (state != Constants.EnemyState.kEnemyDead) {
            enemy.health -= damageToApply;
            enemy.energyBar.SetValueCurrent(enemy.health);
            // With maxHealth 100, health 25 gives 25 and turns the bar yellow, and health 8 turns
            // it red. Casting to int truncates, so 10.9% counts as 10. Above 30 the colour is left
            // unchanged.
            float healthPerccentage = ((float)enemy.health / enemy.maxHealth) * 100f;
            int currentHealthPercentage = (int)healthPerccentage;

            if (enemy.health <= 0) {
                // canUpdateStats lets the caller apply a killing hit without recording it in the
                // stats.
                if (canUpdateStats) {
                    enemy.UpdateStats();
                }

                enemy.Die(true);
                isEnemyDead = true;
            }

            if (currentHealthPercentage <= 10) {
                EnergyBarToolkit.FilledRendererUGUI energyBarRenderer = enemy.energyBar.gameObject.GetComponent<EnergyBarToolkit.FilledRendererUGUI>();

                if (energyBarRenderer.spriteBarColor != Color.red) {
                    energyBarRenderer.spriteBarColor = Color.red;
                }
            } else if (currentHealthPercentage <= 30) {
                EnergyBarToolkit.FilledRendererUGUI energyBarRenderer = enemy.energyBar.gameObject.GetComponent<EnergyBarToolkit.FilledRendererUGUI>();

                if (energyBarRenderer.spriteBarColor != Color.yellow) {
                    energyBarRenderer.spriteBarColor = Color.yellow;
                }
            }
        } else {
            isEnemyDead = true;
        }

        return isEnemyDead;
    }

    /// <summary>
    /// Returns true for any dead enemy and removes it from GameController's count. Only an eaten
    /// removal also deactivates the object and sets kEnemyEaten. Any other state returns false and
    /// changes nothing.
    /// </summary>
    public bool Remove(bool isEaten) {
        // Fetches the Enemy again in case Awake has not set it yet.
        if (enemy == null) {
            enemy = GetComponent<Enemy>();
        }

        Constants.EnemyState state = enemy.State;

        if (state == Constants.EnemyState.kEnemyDead) {
            GameController.SharedController().ReduceEnemies(enemy);

            if (isEaten) {
                if (enemy.ragdollSwitcher) {
                    enemy.ragdollSwitcher.EnableRagdoll(false);
                }

                enemy.isEaten = true;
                gameObject.SetActive(false);
                enemy.State = Constants.EnemyState.kEnemyEaten;

                // Listeners are told only after the object is inactive and its state is
                // kEnemyEaten.
                if (enemy.onRemoveFromScene != null) {
                    enemy.onRemoveFromScene(enemy);
                }
            }

            return true;
        }

        return false;
    }
}
