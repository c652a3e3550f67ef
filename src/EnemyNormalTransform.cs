/*
 * Holds a position and a set of angles as inspector data, with no behaviour of its own.
 */
using UnityEngine;

public class EnemyNormalTransform : MonoBehaviour {

    public Vector3 normalPosition;
    public Vector3 normalAngles;
}
