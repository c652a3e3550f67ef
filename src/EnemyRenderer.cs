/*
 * Forwards visibility callbacks to the parent Enemy and records whether the renderer is on screen.
 */
using UnityEngine;

public class EnemyRenderer : MonoBehaviour
{
    public Enemy parentEnemy;
    private bool isVisible = true;

    void OnBecameInvisible()
    {
        // Components are disabled only when Remove(false) reports no removal.
        bool removed = parentEnemy.Remove(false);
        if (!removed)
            parentEnemy.EnableComponents(false, true);
        isVisible = false;
    }

    void OnBecameVisible()
    {
        if (parentEnemy)
        {
            parentEnemy.EnableComponents(true, true);
        }
        isVisible = true;
    }

    public bool IsVisible
    {
        get { return isVisible; }
    }
}
