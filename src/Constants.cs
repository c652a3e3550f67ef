/// <summary>
/// Shared game enums and switches.
/// </summary>
public static class Constants {

	/// <summary>
	/// One static switch shared by all code in the process; it starts true, and any writer changes
	/// it for every reader.
	/// </summary>
	public static bool canAttack = true;

	public enum GameState {
		kGameStateNotStarted,
		kGameStateStarted,
		kGameStatePaused,
		kGameStateEnded
	}

	public enum GameType {
		kGameTypeFreeRoam,
		kGameTypeAdventures,
		kGameTypeBattles
	}

	/// <summary>
	/// Controller saves this setting as its int value, so kQualityLow is 0 and kQualityHigh is 1;
	/// reordering the members changes what saved settings mean.
	/// </summary>
	public enum Quality {
		kQualityLow,
		kQualityHigh
	}

	public enum EnemyState {
		kEnemyFree,
		kEnemyIdle,
		kEnemyRunning,
		kEnemyChangingDirection,
		kEnemeyChangingForcedDirection,
		kEnemyAttacking,
		kEnemyRunAway,
		kEnemyDead,
		kEnemyEaten
	}

	public enum EnemyType {
		kEnemyNone,
		kEnemyWolf,
		kEnemyBear,
		kEnemyEagle,
		kEnemyGiant
	}

	public enum ExtraType {
		kExtraNone,
		kExtraMate
	}

	public enum PlayerState {
		kPlayerIdle,
		kPlayerRunning,
		kPlayerDead
	}

	public enum HelpState {
		kHelpNoEnemy,
		kHelpNoFamily,
		kHelpOn
	}

	public enum BossCategory {
		kSimpleBoss,
		kSuperBoss
	}

	/// <summary>
	/// Controller builds save keys from these member names and loops over every member, so renaming
	/// one loses saved kills and adding one means it must also be killed.
	/// </summary>
	public enum EnemyBossType {
		kEnemyBossBear,
		kEnemyBossEagle,
		kEnemyBossGiant
	}

	public enum EnemyTriggerType {
		kEnemyTriggerTypeSmallEnemies,
		kEnemyTriggerTypeBigEnemy
	}
}
