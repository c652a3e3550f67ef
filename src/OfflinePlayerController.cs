/*
 * Binds a local player's game events to the PlayerActions component on the same object, so each
 * event from KTPlayer, the main camera's KTCamera or the shared GameController's move input is
 * forwarded to a matching action. Start subscribes every handler and OnDestroy removes the same
 * set, skipping a player or camera that is already gone. Melee and magic handlers take the
 * colliders PlayerActions reports and damage each hit Enemy that is not dead. Feet burn drives a
 * repeating self-damage timer, and the player's material and tatoo are applied shortly after
 * startup.
 */
using UnityEngine;

public class OfflinePlayerController : MonoBehaviour {
	
	private KTPlayer player;
	private PlayerActions playerActions;
	
	// Use this for initialization
	void Start () {
		// Both components are looked up on this GameObject, so they must exist here before Start
		// runs; every handler below dereferences them.
		playerActions = GetComponent<PlayerActions>();
		player = GetComponent<KTPlayer>();
		player.onDeath += PlayerDeath;
		player.onJump += Jump;
		player.onAttack += Attack;
		
		player.onMagicInvincible += MagicInvincible;
		player.onMagicLightening += MagicLightening;
		player.onMagicFireball += MagicFireBall;
		player.onMagicFrostBall += MagicFrostBall;
		
		
		player.onStartDrink += StartDrink;
		player.onEndDrink += EndDrink;
		
		player.onStartFeetBurn += OnStartFeetBurn;
		player.onEndFeetBurn += OnEndFeetBurn;
		
		player.onStartHighFly += OnStartHighFly;
		player.onEndHighFly += OnEndHighFly;
		
		player.onPorted += OnPorted;
		
		// Assumes Camera.main exists and carries a KTCamera at Start; OnDestroy checks the camera
		// before unsubscribing.
		Camera.main.GetComponent<KTCamera>().onCameraRotationComplete += CameraRotationComplete;
		GameController.SharedController().onMove += Move;
		
		// Runs 0.2 seconds later instead of at once; the CancelInvoke in OnDestroy stops it if
		// this object goes away first.
		Invoke("SetupMaterialAndTatoo", 0.2f);
	}
	
	void OnDestroy()
	{
		// Unity's overloaded bool check skips unsubscribing when the KTPlayer has already been
		// destroyed.
		if(player)
		{
			player.onDeath -= PlayerDeath;
			player.onJump -= Jump;
			player.onAttack -= Attack;
			
			player.onMagicInvincible -= MagicInvincible;
			player.onMagicLightening -= MagicLightening;
			player.onMagicFireball -= MagicFireBall;
			player.onMagicFrostBall -= MagicFrostBall;
			
			
			player.onStartDrink -= StartDrink;
			player.onEndDrink -= EndDrink;
			
			player.onStartFeetBurn -= OnStartFeetBurn;
			player.onEndFeetBurn -= OnEndFeetBurn;
			
			player.onStartHighFly -= OnStartHighFly;
			player.onEndHighFly -= OnEndHighFly;
			
			player.onPorted -= OnPorted;
		}
		
		if(Camera.main)
		{
			Camera.main.GetComponent<KTCamera>().onCameraRotationComplete -= CameraRotationComplete;
		}
		
		// Called without a check, so GameController.SharedController() must still return a
		// controller when this object is destroyed.
		GameController.SharedController().onMove -= Move;
		
		// Cancels both a pending SetupMaterialAndTatoo and any ApplyDamageToSelf repetition still
		// running.
		CancelInvoke();
	}
	
	void Move (Vector2 moveVector) {
		playerActions.Move(moveVector);
	}

	void CameraRotationComplete()
	{
		playerActions.CameraRotationComplete();
	}
	
	void PlayerDeath (int killingId) {
		// Unsubscribes itself first so a repeated death event reaches PlayerActions.PlayerDeath
		// only once; killingId is not used here.
		player.onDeath -= PlayerDeath;
		playerActions.PlayerDeath();
	}
	
	void Jump () {
		playerActions.Jump();
	}

	void Attack ()
	{
		// PlayerActions decides which colliders the swing reached; an empty array falls through
		// with no damage.
		Collider[] hitColliders = playerActions.Attack();
		
		//Check whether any object is hit
		if(hitColliders.Length > 0)
		{
			for(int index = 0; index < hitColliders.Length; index++)
			{
				if(hitColliders[index].gameObject.GetComponent<Enemy>())
				{
					Enemy hittedEnemy = hitColliders[index].gameObject.GetComponent<Enemy>();
					// Dead enemies are skipped so they take no further damage; every handler here
					// passes -1 as the second ApplyDamage argument.
					if(hittedEnemy.State != Constants.EnemyState.kEnemyDead)
					{
						int damage = player.damageValue;
						hittedEnemy.ApplyDamage(damage, -1);
					}
				}
			}
		}
	}

	void MagicInvincible()
	{
		// Invincibility time grows with stamina, with the fractional part truncated: 10 stamina
		// points give 4 + 5 = 9 seconds.
		int invincibleTime = (int)(4f + Controller.GetStaminaPoints() * 0.5f);
		playerActions.MagicInvincible(invincibleTime);
	}
	
	void MagicLightening()
	{
		// Damage scales with base damage and stamina, then truncates: damageValue 20 with 10
		// stamina points gives 20 * 10 * 0.25 = 50.
		int damageAmount = (int)(player.damageValue * Controller.GetStaminaPoints() * 0.25f);
		playerActions.MagicLightening(damageAmount);
		// The callback is assigned after the cast call and replaces any earlier one; it uses the
		// damage amount PlayerActions passes back, not a value captured here.
		playerActions.onApplyThunderEffect = delegate(Collider[] hitColliders, int damage) 
		{
			//Check whether any object is hit
			if(hitColliders.Length > 0)
			{
				for(int index = 0; index < hitColliders.Length; index++)
				{
					if(hitColliders[index].gameObject.GetComponent<Enemy>())
					{
						Enemy hittedEnemy = hitColliders[index].gameObject.GetComponent<Enemy>();
						if(hittedEnemy.State != Constants.EnemyState.kEnemyDead)
						{
							hittedEnemy.ApplyDamage(damage, -1);
						}
					}
				}
			}
		};
	}
	
	void MagicFireBall()
	{
		playerActions.MagicFireBall(player.damageValue);
		// As with lightning, the effect callback replaces the previous one and applies the damage
		// PlayerActions hands it, starting from the player's unscaled damageValue.
		playerActions.onApplyFireBallEffect = delegate(Collider[] hitColliders, int damage) 
		{
			//Check whether any object is hit
			if(hitColliders.Length > 0)
			{
				for(int index = 0; index < hitColliders.Length; index++)
				{
					if(hitColliders[index].gameObject.GetComponent<Enemy>())
					{
						Enemy hittedEnemy = hitColliders[index].gameObject.GetComponent<Enemy>();
						if(hittedEnemy.State != Constants.EnemyState.kEnemyDead)
						{
							hittedEnemy.ApplyDamage(damage, -1);
						}
					}
				}
			}
		};
	}
	
	void MagicFrostBall()
	{
		playerActions.MagicFrostBall(player.damageValue);
		// Same flow as the fireball: unscaled damageValue in, each living Enemy among the reported
		// colliders damaged.
		playerActions.onApplyFrostBallEffect = delegate(Collider[] hitColliders, int damage) 
		{
			//Check whether any object is hit
			if(hitColliders.Length > 0)
			{
				for(int index = 0; index < hitColliders.Length; index++)
				{
					if(hitColliders[index].gameObject.GetComponent<Enemy>())
					{
						Enemy hittedEnemy = hitColliders[index].gameObject.GetComponent<Enemy>();
						if(hittedEnemy.State != Constants.EnemyState.kEnemyDead)
						{
							hittedEnemy.ApplyDamage(damage, -1);
						}
					}
				}
			}
		};
	}
	
	private void SetupMaterialAndTatoo()
	{
		// Slot 0 is read for both the texture and tatoo indices stored by Controller.
		int materialIndex = Controller.GetTextureIndex(0);
		int tatooIndex = Controller.GetTatooIndex(0);
		
		player.UpdateMaterial(materialIndex);
		player.UpdateTatoo(tatooIndex);
	}
	
	void StartDrink(bool canPlayEatSound)
	{
		playerActions.StartDrink(canPlayEatSound);
	}
	
	void EndDrink()
	{
		playerActions.EndDrink();
	}
	
	void OnStartFeetBurn()
	{
		playerActions.StartFeetSmoke();
		// First tick comes 2 seconds after the burn starts, then every 2 seconds until
		// OnEndFeetBurn cancels it.
		InvokeRepeating("ApplyDamageToSelf", 2.0f, 2.0f);
	}
	
	void OnEndFeetBurn()
	{
		CancelInvoke("ApplyDamageToSelf");
		playerActions.EndFeetSmoke();
	}
	
	private void ApplyDamageToSelf()
	{
		// A quarter of the player's own damage, truncated: damageValue 30 costs 7 per tick.
		int damage = (int)(player.damageValue * 0.25f); 
		player.ApplyDamage(damage, false, false);
	}
	
	void OnStartHighFly()
	{
		playerActions.StartHighFly(false);
	}
	
	void OnEndHighFly()
	{
		playerActions.EndHighFly();
	}
	
	void OnPorted(Vector3 targetPos)
	{
		playerActions.Port(targetPos);
	}
}
