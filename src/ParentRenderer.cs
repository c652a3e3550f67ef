/*
 * Forwards Unity's OnBecameInvisible, sent when this object's renderer leaves every camera's view,
 * to OnGotInvisible.
 */
using System;
using UnityEngine;

public class ParentRenderer : MonoBehaviour {
    public Action OnGotInvisible;

    void OnBecameInvisible () {
        if (OnGotInvisible != null) {
            OnGotInvisible ();
        }
    }
}
