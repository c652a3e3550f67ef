/*
 * Registers every prefab the game loads from Resources and fills it with placeholder parts, once a
 * run before the scene is built. The map icon and chat row come first, because the player, the
 * enemies and the scene refer to them. Then come the player and the enemies. Enemy is also used by
 * Scene to put enemy bodies on scene objects. Network adds network parts to the online variants.
 */
using UnityEngine;
using UnityEngine.UI;
using static Host.Parts;

namespace Host {
	/// <summary>
	/// The prefabs the game loads through Resources, built once per run as plain placeholders.
	/// </summary>
	static class Prefabs {
		/// <summary>
		/// The one map icon prefab, shared by the player, enemies, bonfire, wizard and full-screen
		/// map; it must exist before any of them is built.
		/// </summary>
		public static GameObject MapIcon;

		public static void Make () {
			GameObject icon = Resources.NewPrefab ("UI/MapIcon");
			Text info = Txt ("InfoText", icon.transform);
			icon.AddComponent<Image> ();
			// The icon's text becomes its InfoText. Snapshot skips texts under bl_IconItem, so map
			// icons add nothing to the report.
			Add<bl_IconItem> (icon).InfoText = info;
			MapIcon = icon;

			GameObject row = Resources.NewPrefab ("UI/ChatRow");
			Text main = Txt ("MainText", row.transform);
			row.AddComponent<LayoutElement> ();
			// Scene hands this row to the chat panel as the prefab for each message.
			Add<ChatMessageRow> (row).mainText = main;

			Player ();
			Wolf ("Enemies/Wolf");
			// The numbers follow Enemy's order of parameters: health 150, damage 30, speed 350,
			// reward 120.
			Enemy (Resources.NewPrefab ("Enemies/Bear"), Constants.EnemyType.kEnemyBear, 150, 30, 350, 120);
			Eagle ("Enemies/Eagle");
			// The scene's ambush controller loads this prefab by its path.
			Enemy (Resources.NewPrefab ("Enemies/Owl"), Constants.EnemyType.kEnemyEagle, 100, 20, 450, 100);
			for (int i = 1; i <= 2; i++) {
				// Giant_1 and Giant_2, both networked, each with 400 health and 500 reward.
				Network (Enemy (Resources.NewPrefab ("GiantBosses/Giant_" + i), Constants.EnemyType.kEnemyGiant, 400, 40, 300, 500));
			}
			// The offline wolf and eagle under "Enemies/" feed the scene's enemy generator. The
			// networked copies under "NormalEnemies/" are separate prefabs with the same stats.
			Network (Wolf ("NormalEnemies/Wolf"));
			Network (Eagle ("NormalEnemies/Eagle"));

			// The wolf and the eagle are built the same offline and online.
			Enemy Wolf (string path) { return Enemy (Resources.NewPrefab (path), Constants.EnemyType.kEnemyWolf, 80, 20, 450, 60); }
			Enemy Eagle (string path) {
				Enemy e = Enemy (Resources.NewPrefab (path), Constants.EnemyType.kEnemyEagle, 60, 16, 500, 80);
				e.canFly = true;
				return e;
			}
		}

		/// The player's creature: body, attack reach, head, home marker, model, name and health bar.
		static void Player () {
			GameObject root = Resources.NewPrefab ("Player");
			root.tag = "Player";
			root.layer = L ("Player");
			Transform t = root.transform;
			// The attack reach is a 2 × 2 × 3 trigger box centred 1.5 ahead of the body. It is
			// tagged for attack checks and placed on Ignore Raycast.
			Box (Obj ("AttackCheckCollider", t, 0, 0, 1.5f, "AttackCheckCollider", "Ignore Raycast"), 2, 2, 3, true);
			Obj ("TargetHead", t, 0, 2, 0.8f);
			GameObject home = Obj ("Home", t);
			GameObject model = Obj ("Model", t);
			// Feet smoke starts inactive and is handed to PlayerActions.
			GameObject smoke = Obj ("FeetSmoke", t, 0, 0, 0, null, null, false);
			Text nameText = Txt ("NameText", t);
			nameText.transform.localPosition = new Vector3 (0, 3, 0);
			// The bar sits at 3.5, just above the name text at 3.
			EnergyBarToolkit.EnergyBar bar = Bar (t, 3.5f);

			bl_MiniMapItem homeItem = Add<bl_MiniMapItem> (home);
			homeItem.GraphicPrefab = MapIcon;
			homeItem.Icon = Icon ("map_home");
			Model (model, "SpeedX", "SpeedY", "Idle", "Jump", "Attack", "Eat", "Drink", "Dead", "Hurt", "Howl", "JumpAndPlay");
			Box (root, 1, 2, 2);
			// Rotation is frozen so collisions push the body without tipping it over.
			root.AddComponent<Rigidbody> ().constraints = RigidbodyConstraints.FreezeRotation;
			KTPlayer player = Add<KTPlayer> (root);
			player.model = model;
			// A layer mask, not a layer number: one bit shifted to the Terrain layer's index.
			player.terrainLayer = 1 << L ("Terrain");
			player.runningClip = Clip ("runningClip");
			player.materials = new[] { new Material ("skin0"), new Material ("skin1") };
			player.tatooMaterials = new[] { new Material ("tattoo0"), new Material ("tattoo1") };
			Add<PlayerActions> (root).feetSmoke = smoke;
			Add<OfflinePlayerController> (root);
			root.AddComponent<PhotonView> ();
			Add<NetworkCharacter> (root).nameText = nameText;
			Add<NetworkHealth> (root).energyBar = bar;
			MiniMapItemPlacer placer = Add<MiniMapItemPlacer> (root);
			placer.miniMapGraphicPrefab = MapIcon;
			placer.miniMapIcon = Icon ("map_blue");
		}

		/// An enemy body on root (a prefab or a scene object): model, line-cast end, health bar, collider, rigidbody, eat transform.
		public static Enemy Enemy (GameObject root, Constants.EnemyType type, int health, int damage, int speed, int reward) {
			root.layer = L ("Enemy");
			Transform t = root.transform;
			GameObject model = Obj ("Model", t);
			Transform lineCastEnd = Obj ("LineCastEnd", t, 0, 1, 1.5f).transform;
			// The enemy bar sits at 3, half a unit lower than the player's.
			EnergyBarToolkit.EnergyBar bar = Bar (t, 3);
			Model (model, "Idle", "Run", "Attack", "Dead");
			Box (root, 1.5f, 2, 2.5f);
			root.AddComponent<Rigidbody> ().constraints = RigidbodyConstraints.FreezeRotation;
			Enemy e = Add<Enemy> (root);
			e.model = model;
			e.lineCastEnd = lineCastEnd;
			e.energyBar = bar;
			e.type = type;
			e.maxHealth = health;
			e.damageValue = damage;
			e.speed = speed;
			e.rewardValue = reward;
			e.canAttack = true;
			e.flyingModelYPos = 3;
			e.graphicPrefab = MapIcon;
			e.icon = Icon ("map_red");
			e.attackClip = Clip ("attackClip");
			e.deathClip = Clip ("deathClip");
			e.attackBeginClip = Clip ("attackBeginClip");
			Add<PhysicalIdleMovement> (root);
			Add<EnemyEatTransform> (root);
			return e;
		}

		/// Online enemies: a network view, and collider-trigger enemies so that their own Start sets them up.
		static Enemy Network (Enemy e) {
			// Both collider-trigger flags are set, as for the scene's group enemies, and the
			// network view is added before NetworkEnemy.
			e.isColliderTriggerEnemy = true;
			e.canColliderTriggerEnemyBeAttacked = true;
			e.gameObject.AddComponent<PhotonView> ();
			Add<NetworkEnemy> (e.gameObject);
			return e;
		}
	}
}
