/*
 * Snaps this object onto a parent so its reference point meets the parent's position. It also
 * holds an eat flag, which offline play stores locally and networked play hands to NetworkEnemy.
 */
using UnityEngine;
/*component responsible for item pickup
this should only be attached to pickup point in animal, for kt and team mates */
public class EnemyEatTransform : MonoBehaviour
{
    public Vector3 eatPosition;
    public Vector3 eatRotation;
    public Transform pickUpRefPoint;
    Vector3 refPointOriginalPos;
    bool canBeEaten = true;

    void Awake()
    {
        if (pickUpRefPoint != null)
        {
            // Saved once so that every pickup restores the same starting offset before measuring.
            refPointOriginalPos = pickUpRefPoint.localPosition;
        }
    }
    public void SetPickUpPosition(Transform parentTransform)
    { //sets hotspotted item
        transform.SetParent(parentTransform);
        if (pickUpRefPoint != null)
        {
            pickUpRefPoint.localPosition = refPointOriginalPos;
            // The rotation is fixed first because the world offset measured next depends on it.
            transform.localEulerAngles = new Vector3(0, 90, 0);
            Vector3 pickupDiff = pickUpRefPoint.position - transform.position;
            pickUpRefPoint.position = parentTransform.position;
            // If the reference point sits one unit ahead of the object, the object ends one unit
            // behind the parent's position.
            transform.position = pickUpRefPoint.position - pickupDiff;
        }
        else
        {
            transform.localPosition = Vector3.zero;
        }
    }
    public bool CanBeEaten()
    {
        return canBeEaten;
    }
    public void SetCanBeEaten(bool canBeEaten)
    {
        if (Controller.gameModeType == GameModeType.kOffline)
        {
            this.canBeEaten = canBeEaten;
        }
        else
        {
            if (GetComponent<NetworkEnemy>())
            {
                GetComponent<NetworkEnemy>().SetCanBeEaten(canBeEaten);
            }
        }
    }
}
