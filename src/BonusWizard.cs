/*
 * Runs a networked bonus pickup that exists only in online games. Offline it deletes itself;
 * online it shows a minimap marker. Touching it first requests ownership, then after a delay
 * broadcasts a Touch RPC. The owner gets 500 points and a two-second cutscene camera view before
 * the object is removed across the network.
 */
using UnityEngine;

public class BonusWizard : Photon.MonoBehaviour
{
	private bool isTouched = false;
	private Camera cutSceneCamera = null;
	private const int pointsToAward = 500;

	private void Start()
	{
		Invoke("RegisterForGameStart", 0.25f);
	}

	private void OnGameStarted(GameModeType gameMode)
	{
		// Unsubscribing here means only the first game start is handled.
		GameController.SharedController().OnGameStarted -= OnGameStarted;
		if (gameMode == GameModeType.kOffline)
		{
			if (GetComponent<MiniMapItemPlacer>())
			{
				GetComponent<MiniMapItemPlacer>().DestroyMiniMapItem();
			}
			Destroy(gameObject);
		}
		else
		{
			if (GetComponent<MiniMapItemPlacer>())
			{
				GetComponent<MiniMapItemPlacer>().CreateMiniMapItem();
			}
		}
	}

	private void RegisterForGameStart()
	{
		GameController.SharedController().OnGameStarted += OnGameStarted;
	}

	public void TouchWizard()
	{
		if (!isTouched)
		{
			photonView.RequestOwnership();
			// The ownership request is asynchronous, so the RPC waits 0.5 s for the transfer to
			// finish first.
			Invoke("SendRPCAfterDelay", PhotonMatchMaker.ownershipTransferCallDelay);
		}
	}

	private void SendRPCAfterDelay()
	{
		photonView.RPC("Touch", PhotonTargets.AllViaServer, null);
	}

	[PunRPC]
	private void Touch()
	{
		// The flag drops duplicate Touch RPCs, so points are awarded at most once.
		if (!isTouched)
		{
			isTouched = true;

			cutSceneCamera = GameController.SharedController().cutSceneCamera;

			if (photonView.isMine)
			{
				// Award points for the quest.
				GameController.SharedController().player.GetComponent<NetworkCharacter>().UpdateScore(pointsToAward);
				GameController.SharedController().ShowAchNotification("You got " + pointsToAward + " free points!", 20);
				Controller.UpdateCurrency(pointsToAward);
				GameController.SharedController().UpdateData(pointsToAward, Constants.EnemyType.kEnemyNone, Constants.ExtraType.kExtraNone);
			}
			else
			{
				// Non-owners skip the cutscene and finish at once.
				cutSceneCamera = null;
			}

			if (cutSceneCamera)
			{
				cutSceneCamera.gameObject.SetActive(true);
				cutSceneCamera.transform.position = transform.TransformPoint(transform.forward + new Vector3(4f, 4f, 4f));
				cutSceneCamera.transform.LookAt(transform);
				Invoke("CompleteQuest", 2f);
			}
			else
			{
				CompleteQuest();
			}
		}
	}

	private void CompleteQuest()
	{
		if (cutSceneCamera)
		{
			cutSceneCamera.gameObject.SetActive(false);
		}
		if (GetComponent<MiniMapItemPlacer>())
		{
			GetComponent<MiniMapItemPlacer>().DestroyMiniMapItem();
		}
		if (photonView.isMine)
		{
			// Only the owner calls this, and it removes the wizard on every client.
			PhotonNetwork.Destroy(gameObject); // Destroy our wizard :'(
		}
	}
}
