/*
 * Mirrors an enemy's AI across the room: the client that owns the enemy's PhotonView drives its
 * behaviour and sends each AI event to all clients by RPC, while the rest ease toward streamed
 * positions. The master client asks for ownership at spawn. Being provoked or made eatable moves
 * ownership to the client that caused it. Before sending, the code waits
 * ownershipTransferCallDelay and then checks isMine again, so only the new owner speaks.
 */
using UnityEngine;
using System.Collections;

public class NetworkEnemy : Photon.MonoBehaviour {

	private Enemy enemy;
	private EnemyActions enemyActions;
	private Transform myTransform;
	private Vector3 realPosition = Vector3.zero;
	private Quaternion realRotation = Quaternion.identity;

	// Use this for initialization
	void Start () {
		myTransform = transform;
		// Starting from the current transform keeps remote copies from sliding toward the origin
		// before the first stream update.
		realPosition = myTransform.position;
		realRotation = myTransform.rotation;
		enemyActions = GetComponent<EnemyActions> ();
		enemy = GetComponent<Enemy> ();
		// Only the owner runs the AI; CallProvoked sets this again after a handover.
		enemy.isControllable = photonView.isMine;
		enemy.onProvoked += OnProvoked;
		enemy.onAttack += OnAttack;
		enemy.onBecomeSafe += OnBecomeSafe;
		enemy.onEndAttack += OnEndAttack;
		enemy.onApplyDamage += OnApplyDamage;
		enemy.onRemove += OnRemove;
		if (PhotonNetwork.isMasterClient) {
			photonView.RequestOwnership ();
		}
	}

	void OnDestroy() {
		if (enemy) {
			enemy.onProvoked -= OnProvoked;
			enemy.onAttack -= OnAttack;
			enemy.onBecomeSafe -= OnBecomeSafe;
			enemy.onEndAttack -= OnEndAttack;
			enemy.onApplyDamage -= OnApplyDamage;
			enemy.onRemove -= OnRemove;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (!photonView.isMine && enemy.State != Constants.EnemyState.kEnemyDead && enemy.State != Constants.EnemyState.kEnemyEaten) {
			// Dead or eaten enemies are no longer moved toward streamed positions.
			myTransform.position = Vector3.Lerp (myTransform.position, this.realPosition, Time.deltaTime * 5.0f);
			myTransform.rotation = Quaternion.Lerp (myTransform.rotation, this.realRotation, Time.deltaTime * 5.0f);
		}
	}

	/// <summary>
	/// The client whose player provoked the enemy claims it. After the delay it only goes on if the
	/// handover reached it; otherwise it drops control.
	/// </summary>
	void OnProvoked(KTPlayer player, bool isForced) {
		CheckAndRequestOwnership ();
		StartCoroutine (CallProvoked (player, isForced));
	}

	IEnumerator CallProvoked(KTPlayer player, bool isForced) {
		yield return new WaitForSeconds (PhotonMatchMaker.ownershipTransferCallDelay);
		enemy.isControllable = photonView.isMine;
		if (photonView.isMine) {
			// A KTPlayer cannot be sent by RPC, so the player's view ID is sent and looked up on
			// each client.
			photonView.RPC ("Provoked", PhotonTargets.All, isForced, player.GetComponent<PhotonView> ().viewID);
		}
	}

	[PunRPC]
	void Provoked(bool isForced, int viewId) {
		PhotonView playerView = PhotonView.Find(viewId);
		// The provoking player may have left during the delay before this call arrived.
		if (playerView == null) {
			return;
		}
		KTPlayer player = playerView.GetComponent<KTPlayer> ();
		enemyActions.Provoked (player, isForced);
	}

	void OnAttack() {
		if (photonView.isMine) {
			photonView.RPC("Attack", PhotonTargets.All);
		}
	}

	[PunRPC]
	void Attack() {
		enemyActions.Attack ();
	}

	void OnBecomeSafe() {
		if (photonView.isMine) {
			photonView.RPC("BecomeSafe", PhotonTargets.All);
		}
	}

	[PunRPC]
	void BecomeSafe() {
		enemyActions.BecomeSafe ();
	}

	void OnEndAttack() {
		if (photonView.isMine) {
			photonView.RPC("EndAttack", PhotonTargets.All);
		}
	}

	[PunRPC]
	void EndAttack() {
		enemyActions.EndAttack ();
	}

	void OnApplyDamage(int damage, int playerId) {
		if (photonView.isMine) {
			photonView.RPC("ApplyEnemyDamage", PhotonTargets.All, damage, playerId);
		}
	}

	[PunRPC]
	void ApplyEnemyDamage(int damage, int playerId) {
		// Each client checks whether the damage came from its own local player; only then does
		// ApplyDamage count it for score, and only a kill adds the enemy's rewardValue.
		bool canUpdateScore = false;
		if (PhotonNetwork.player.IsLocal && playerId == GameController.SharedController().player.GetComponent<PhotonView>().viewID) {
			canUpdateScore = true;
		}
		bool dead = enemyActions.ApplyDamage (damage, canUpdateScore);
		if (dead && canUpdateScore) {
			GameController.SharedController().player.GetComponent<NetworkCharacter> ().UpdateScore (enemy.rewardValue);
		}
	}

	void OnRemove(bool isEaten) {
		if (photonView.isMine) {
			photonView.RPC ("RemoveEnemy", PhotonTargets.All, isEaten);
		}

	}

	[PunRPC]
	void RemoveEnemy(bool isEaten) {
		// Fetched here in case this RPC arrives before Start has set it.
		if (enemyActions == null) {
			enemyActions = GetComponent<EnemyActions> ();
		}
		enemyActions.Remove (isEaten);
	}

	IEnumerator CallCanBeEaten(bool canBeEaten) {
		yield return new WaitForSeconds (PhotonMatchMaker.ownershipTransferCallDelay);
		if (photonView.isMine) {
			photonView.RPC("SetEnemyCanBeEaten", PhotonTargets.All, canBeEaten);
		}
	}

	[PunRPC]
	void SetEnemyCanBeEaten(bool canBeEaten) {
		if (GetComponent<EnemyEatTransform>()) {
			GetComponent<EnemyEatTransform> ().SetCanBeEaten (canBeEaten);
		}
	}

	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
		if (stream.isWriting) {
			stream.SendNext(myTransform.position);
			stream.SendNext(myTransform.rotation);
		} else {
			this.realPosition = (Vector3)stream.ReceiveNext();
			this.realRotation = (Quaternion)stream.ReceiveNext();
		}
	}

	/// <summary>
	/// Ignored once the enemy is dead or eaten. Otherwise the owner sends the change after the same
	/// handover delay as provoking.
	/// </summary>
	public void SetCanBeEaten(bool canBeEaten) {
		if (enemy.State != Constants.EnemyState.kEnemyDead && enemy.State != Constants.EnemyState.kEnemyEaten) {
			StartCoroutine (CallCanBeEaten (canBeEaten));
		}
	}

	/// <summary>
	/// Asks for ownership only if this client does not already own the view.
	/// </summary>
	public void CheckAndRequestOwnership() {
		if (!photonView.isMine) {
			photonView.RequestOwnership();
		}
	}
}
