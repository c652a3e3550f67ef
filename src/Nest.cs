/*
 * Tracks whether a nest is free: a trigger entry by an object tagged SurpriseObject fills it, and
 * the end of a collision with Player frees it again.
 */
using UnityEngine;

public class Nest : MonoBehaviour
{
    private bool isFree = true;

    private void OnTriggerEnter(Collider other)
    {
        if (other.transform.CompareTag("SurpriseObject"))
        {
            Fill();
        }
    }

    private void OnCollisionExit(Collision other)
    {
        if (other.transform.CompareTag("Player"))
        {
            isFree = true;
        }
    }

    public bool IsFree => isFree;

    public void Fill()
    {
        isFree = false;
    }
}
