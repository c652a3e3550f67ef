/*
 * Runs a one-time play scene between the player and a parent character. Touching the trigger
 * removes it and starts Play, which hides game UI, moves the camera from KTCamera to a spline, and
 * triggers the play animations; four seconds later ReturnToNormalRoutine restores UI and camera
 * and moves the object to the Family layer. The state field guards each step, and after
 * kBecameFamily the object destroys itself once its first renderer goes off screen.
 */
using DG.Tweening;
using UnityEngine;
using SWS;
using UnityEngine.SocialPlatforms;

public class Parent : MonoBehaviour {

    public GameObject model;

    public Renderer[] myRenderer;
    public int parentIndex;

    Animator myAnimator;
    FamilyInteractionState state;

    const float walkSpeed = 100;
    const float runSpeed = 250;

    void Start () {
        myAnimator = model.GetComponent<Animator> ();

        if (myRenderer.Length > 0) {
            // The callback acts only after the play sequence finishes, so going off screen earlier
            // has no effect.
            ParentRenderer parentRenderer = myRenderer [0].gameObject.AddComponent<ParentRenderer> ();
            parentRenderer.OnGotInvisible = () => {
                if (state == FamilyInteractionState.kBecameFamily) {
                    Destroy (gameObject);
                }
            };
        }

        Invoke ("Sit", 0.25f);
    }

    void OnTriggerEnter(Collider other) {
        if (other.CompareTag ("Player")) {
            // Removing the sphere collider stops the trigger from firing again.
            Destroy (GetComponent<SphereCollider> ());
            Play ();
        }
    }

    void Sit() {
        myAnimator.SetTrigger ("Sit");
    }

    void Play () {
        // Only the enum's default value starts the sequence, so repeat calls do nothing.
        if (state == default (FamilyInteractionState)) {
            state = FamilyInteractionState.kBecomingFamily;

		    GameController.SharedController ().uiController.DisableGameUI ();
            Camera.main.GetComponent<KTCamera> ().enabled = false;
            myAnimator.SetTrigger ("JumpAndPlay");
            GameController.SharedController ().player.JumpAndPlay ();
		    GameController.SharedController ().StopJoystickMovement ();

            Camera.main.GetComponent<splineMove> ().StartMove ();
            Camera.main.GetComponent<splineMove> ().pathContainer.enabled = true;
            Camera.main.GetComponent<CameraLookAt> ().enabled = true;
            transform.LookAt (GameController.SharedController ().player.transform);
            GameController.SharedController ().soundManager.PlayCubPlaySound ();
		    GameController.SharedController ().ShowAchNotification ("Playtime", 12);

            // The delay sets how long the camera follows the spline before control returns.
            Invoke ("ReturnToNormalRoutine", 4);
        }
    }

    void ReturnToNormalRoutine () {
        if (state == FamilyInteractionState.kBecomingFamily) {
            state = FamilyInteractionState.kBecameFamily;

            GameController.SharedController().uiController.EnableGameUI ();
            Camera.main.GetComponent<KTCamera> ().startingRotation = true;
            Camera.main.GetComponent<KTCamera> ().enabled = true;
            Camera.main.GetComponent<KTCamera> ().SetNormalValues (true);
            myAnimator.SetTrigger ("Idle");
            GameController.SharedController().player.StopJumpAndPlay ();
            gameObject.layer = LayerMask.NameToLayer ("Family");

            CheckForQuestCompletion ();
        }
    }

    void CheckForQuestCompletion () {
    }
}
