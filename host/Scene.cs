/*
 * Builds the one scene in full: ground, light, cameras, menu player, spawn points, nests, water,
 * pickups, bonfire, rock, wizard, question marks and enemy areas. It then adds the offline enemy
 * groups, which start inactive, and the controllers on the GameController object. Next it builds
 * the canvas with menu, game, game-over, chat, match-making and map UI. GameController is added
 * last and wired to nearly all of these. Group and GroupEnemy build the offline enemy groups. Data
 * and NetData describe what the generators spawn. GameHost registers Make under both scene names,
 * so every scene load runs the whole build again.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using static Host.Parts;

namespace Host {
	/// <summary>
	/// The game's one scene, built as the editor would load it. The player starts at the origin facing
	/// north (+z). North: mushroom (0,0,12), wolf pack trigger (0,0,60), bear boss (0,0,155). East: water
	/// (25,0,0), first clan boss (160,0,0). West: family member (-20,0,0), second clan boss (-160,0,0).
	/// South: portal (0,0,-4), food (0,0,-14), bonfire (0,0,-30), rock (0,0,-45) and a fragment. The
	/// second portal is at (120,0,-120).
	/// </summary>
	static class Scene {
		/// <summary>
		/// GameHost loads this name first, and it is also the key the builder is registered under.
		/// </summary>
		public const string Name = "Birds";

		public static void Make (int roomSize) {
			GameObject terrain = Obj ("Terrain - Birds", null, 0, 0, 0, "Terrain", "Terrain");
			terrain.AddComponent<Terrain> ();
			// The ground is 2000 across and 10 deep, centred at y −5, so its top is at y 0.
			Box (terrain, 2000, 10, 2000).center = new Vector3 (0, -5, 0);
			Light light = Obj ("Directional Light", null, 0, 50, 0).AddComponent<Light> ();
			light.shadows = LightShadows.Soft;
			// The cut-scene camera starts inactive; Snapshot lists it as a panel whenever it is
			// active.
			Camera cutScene = Obj ("CutSceneCamera", null, 0, 10, 0, null, null, false).AddComponent<Camera> ();

			// The main camera, with the family scene's path and the look-at that follows it.
			GameObject cam = Obj ("Main Camera", null, 0, 8, -15, "MainCamera");
			cam.AddComponent<Camera> ();
			cam.AddComponent<AudioListener> ();
			Add<KTCamera> (cam);
			Add<CameraLookAt> (cam);
			SWS.PathManager path = Obj ("CameraPath", null).AddComponent<SWS.PathManager> ();
			path.enabled = false;
			// Four waypoints at radius 5 and height 2, each turned 90° further round. i = 0 gives
			// (0, 2, −5), and i = 1 gives (−5, 2, 0).
			for (int i = 0; i < 4; i++) Obj ("Waypoint " + i, path.transform, Quaternion.Euler (0, 90 * i, 0) * new Vector3 (0, 2, -5));
			SWS.splineMove spline = cam.AddComponent<SWS.splineMove> ();
			spline.pathContainer = path;

			// The rig follows the player; its big trigger is how enemies notice the player.
			GameObject rig = Obj ("CameraRig", null, 0, 5, -10, "EnemyGeneratorTrigger", "Ignore Raycast");
			rig.AddComponent<SmoothFollow> ().enabled = false;
			CameraMove move = Add<CameraMove> (rig);
			// The rig's target starts where the rig itself starts, at (0, 5, −10).
			move.targetPos = rig.transform.position;
			// A 50 × 40 × 50 trigger centred on the rig itself; the zero centre replaces the
			// lifted one.
			Box (rig, 50, 40, 50, true).center = Vector3.zero;

			GameObject preview = Obj ("MenuPlayer", null, 0, 0, 3);
			GameObject previewModel = Obj ("Model", preview.transform);
			Model (previewModel, "Idle");
			preview.AddComponent<Rigidbody> ();
			KTPlayer menuPlayer = Add<KTPlayer> (preview);
			menuPlayer.model = previewModel;
			menuPlayer.materials = new[] { new Material ("skin0"), new Material ("skin1") };

			Transform spawns = Obj ("SpawnPoints", null).transform;
			PlayerSpawnPoint[] spawnPoints = new PlayerSpawnPoint[4];
			// Online players appear 2 above their point and nothing here makes them fall: the points sit 2 below the ground.
			for (int i = 0; i < 4; i++) spawnPoints[i] = Add<PlayerSpawnPoint> (Obj ("SpawnPoint " + i, spawns, new Vector3 (i == 1 ? 8 : i == 2 ? -8 : 0, -2, i == 3 ? -8 : 0)));

			Transform nests = Obj ("Nests", null).transform;
			foreach (Vector3 p in new[] { new Vector3 (30, 0, 80), new Vector3 (-30, 0, 80), new Vector3 (40, 0, -70), new Vector3 (-40, 0, -70) }) {
				// Nests are tagged "Nest" and placed on the Terrain layer, so anything that masks
				// for Terrain also sees them.
				GameObject nest = Obj ("Nest", nests, p, "Nest", "Terrain");
				Box (nest, 4, 2, 4);
				nest.AddComponent<Nest> ();
			}

			GameObject water = Obj ("Water", null, 25, 0, 0, "Water", "Water");
			// A 16 × 1 × 16 box centred at −0.45, so the water's surface is at 0.05, just above
			// the ground.
			Box (water, 16, 1, 16).center = new Vector3 (0, -0.45f, 0);
			water.AddComponent<UnityStandardAssets.Water.Water> ();

			GameObject mushroom = Obj ("Mushroom", null, 0, 0, 12);
			// A trigger, so the player walks into the mushroom rather than against it.
			Box (mushroom, 1.5f, 1.5f, 1.5f, true);
			Add<Mushroom> (mushroom);

			GameObject family = Obj ("FamilyMember", null, -20, 0, 0);
			GameObject familyModel = Obj ("Model", family.transform);
			Model (familyModel, "Idle", "Sit", "JumpAndPlay");
			// A trigger sphere of radius 3 around the family member.
			Sphere (family, 3);
			Parent parent = Add<Parent> (family);
			parent.model = familyModel;
			parent.myRenderer = new Renderer[] { familyModel.GetComponent<Renderer> () };
			Add<FamilyMember> (family);

			Transform portals = Obj ("Portals", null).transform;
			// The order of this array is the order in which PortalController receives the portals.
			Transform[] portalList = { Obj ("Portal 1", portals, 0, 0, -4).transform, Obj ("Portal 2", portals, 120, 0, -120).transform };

			Transform foodItems = Obj ("FoodItems", null).transform;
			for (int i = 0; i < 2; i++) {
				// Food 1 is at (0, 0, −14) and food 2 at (−10, 0, −30). Their view IDs 10 and 11
				// stay clear of the bonfire's 1 and the wizard's 2.
				GameObject food = Obj ("Food " + (i + 1), foodItems, i * -10, 0, -14 - i * 16);
				Box (food, 1, 1, 1, true);
				Add<Food> (food);
				food.AddComponent<PhotonView> ().viewID = 10 + i;
			}

			GameObject bonfire = Obj ("Bonfire", null, 0, 0, -30);
			// The fire child starts inactive and has its own trigger, apart from the bonfire's
			// wider 4 × 4 trigger.
			GameObject fireObj = Obj ("Fire", bonfire.transform, 0, 0, 0, "Fire", null, false);
			Box (fireObj, 2, 2, 2, true);
			Box (bonfire, 4, 2, 4, true);
			Bonfire fire = Add<Bonfire> (bonfire);
			fire.bonFireNumber = 1;
			fire.fireObj = fireObj;
			fire.bonFireStartClip = Clip ("bonFireStartClip");
			fire.bonFireLoopClip = Clip ("bonFireLoopClip");
			fire.miniMapGraphicPrefab = Prefabs.MapIcon;
			fire.miniMapIcon = Icon ("map_fire");
			bonfire.AddComponent<PhotonView> ().viewID = 1;

			GameObject rock = Obj ("Rock", null, 0, 0, -45);
			Box (rock, 2, 2, 2);
			AudioSource rockSound = rock.AddComponent<AudioSource> ();
			rockSound.clip = Clip ("rockHitClip");
			// The rock's hit clip waits for PlaySoundOnHit rather than playing when the scene
			// loads.
			rockSound.playOnAwake = false;
			Add<PlaySoundOnHit> (rock);
			// The fragment is a separate root object beside the rock, with only a renderer added.
			Add<BreakableFragment> (Obj ("RockFragment", null, 2, 0, -46)).gameObject.AddComponent<MeshRenderer> ();

			GameObject wizard = Obj ("BonusWizard", null, 8, 0, 8);
			Box (wizard, 1.5f, 2, 1.5f, true);
			wizard.AddComponent<PhotonView> ().viewID = 2;
			Add<BonusWizard> (wizard);
			MiniMapItemPlacer wizardItem = Add<MiniMapItemPlacer> (wizard);
			wizardItem.miniMapGraphicPrefab = Prefabs.MapIcon;
			wizardItem.miniMapIcon = Icon ("map_wizard");

			// Question marks: half shown at the start; online the hidden ones are enemy spawn places.
			GameObject marks = Obj ("QuestionMarks", null);
			Vector3[] markPos = { new Vector3 (15, 0, 25), new Vector3 (-15, 0, 25), new Vector3 (30, 0, -15), new Vector3 (-30, 0, -15),
				new Vector3 (45, 0, 45), new Vector3 (-45, 0, 45), new Vector3 (50, 0, -50), new Vector3 (-50, 0, -50) };
			for (int i = 0; i < markPos.Length; i++) {
				// Indices 6 and 7 get a "Nest " prefix, giving "Nest QuestionMark 7" and "Nest
				// QuestionMark 8". All eight are tagged "SurpriseObject".
				GameObject mark = Obj ((i >= 6 ? "Nest " : "") + "QuestionMark " + (i + 1), marks.transform, markPos[i], "SurpriseObject");
				Box (mark, 1, 1, 1, true);
				Add<SurpriseObject> (mark);
			}
			SurpriseObjectController surprises = Add<SurpriseObjectController> (marks);

			Transform areas = Obj ("EnemyAreas", null).transform;
			// A disabled trigger box 2000 × 400 × 2000. Placed at y −100 with the usual lift, it
			// spans y −100 to 300. The generators' data all name this area.
			Box (Obj ("AllArea", areas, 0, -100, 0, "AllArea"), 2000, 400, 2000, true, false);
			Transform giants = Obj ("GiantSpawnPoints", null).transform;
			Transform[] giantPoints = { Obj ("Giant 1", giants, 60, 0, 60).transform, Obj ("Giant 2", giants, -60, 0, -60).transform };

			// Offline-only enemy groups, shown when an offline game starts.
			GameObject pack = Group ("WolfPack", 0, 60, Constants.EnemyTriggerType.kEnemyTriggerTypeSmallEnemies, "The Wolf Pack is after you!");
			EnemyCreatorPlace packPlace = pack.GetComponent<EnemyCreatorPlace> ();
			packPlace.smallEnemies = new[] { GroupEnemy (pack, "Wolf 1", -6, 15, Constants.EnemyType.kEnemyWolf, 80, 20), GroupEnemy (pack, "Wolf 2", 6, 15, Constants.EnemyType.kEnemyWolf, 80, 20) };
			foreach (Enemy wolf in packPlace.smallEnemies) wolf.gameObject.SetActive (false);
			GameObject bossGroup = Group ("BossGroup", 0, 140, Constants.EnemyTriggerType.kEnemyTriggerTypeBigEnemy, "The Bear Boss is after you!");
			// With the group at z 140 and the boss 15 further on, the bear boss stands at (0, 0,
			// 155).
			Enemy boss = GroupEnemy (bossGroup, "Bear Boss", 0, 15, Constants.EnemyType.kEnemyBear, 300, 40);
			bossGroup.GetComponent<EnemyCreatorPlace> ().bigEnemy = boss;
			EnemyBoss bossInfo = Add<EnemyBoss> (boss.gameObject);
			bossInfo.myCompleteGroup = bossGroup;
			bossInfo.task = Add<Task> (Obj ("BossTask", bossGroup.transform));
			// The boss's task text is what sends the player east toward the first clan.
			bossInfo.task.taskText = "Find the Enemy Clan in the East";
			// One clan group for each clan that Controller counts: the first east, the second west.
			List<GameObject> offlineItems = new List<GameObject> { pack, bossGroup };
			for (int clan = 1; clan <= Controller.enemyClanCount; clan++) {
				// Clan 1 faces east and every later clan west. Clan 1's group is at (140, 0, 0)
				// with its boss at (160, 0, 0); clan 2's are at (−140, 0, 0) and (−160, 0, 0).
				float side = clan == 1 ? 1 : -1;
				GameObject clanGroup = Group ("ClanGroup " + clan, 140 * side, 0, Constants.EnemyTriggerType.kEnemyTriggerTypeBigEnemy, "The Enemy Clan is after you!");
				Enemy clanBoss = GroupEnemy (clanGroup, "Clan Boss " + clan, 20 * side, 0, Constants.EnemyType.kEnemyWolf, 200, 30);
				clanGroup.GetComponent<EnemyCreatorPlace> ().bigEnemy = clanBoss;
				EnemyClanBoss clanInfo = Add<EnemyClanBoss> (clanBoss.gameObject);
				clanInfo.myCompleteGroup = clanGroup;
				clanInfo.enemyClanNumber = clan;
				offlineItems.Add (clanGroup);
			}
			// All offline groups start inactive. GameController gets the same list as
			// otherOfflineItems below.
			foreach (GameObject g in offlineItems) g.SetActive (false);

			// The controllers.
			GameObject gcObj = Obj ("GameController", null);
			GameObject pool = Obj ("EnemyPool", gcObj.transform);
			EnemyGenerator generator = Add<EnemyGenerator> (gcObj);
			generator.enemyPool = pool.transform;
			generator.placementDifference = 10;
			// Enemies are placed on terrain or water: one bit for each of the two layers.
			generator.enemyPlacementLayer = (1 << L ("Terrain")) | (1 << L ("Water"));
			// At most 3 wolves, 2 bears and 2 eagles, all in AllArea and excluding no area.
			generator.enemiesData = new[] { Data ("Enemies/Wolf", 3), Data ("Enemies/Bear", 2), Data ("Enemies/Eagle", 2) };
			AmbushController ambush = Add<AmbushController> (gcObj);
			ambush.ambushEnemyPrefabs = new[] { Resources.Load<Enemy> ("Enemies/Owl") };
			SoundManager sound = Add<SoundManager> (gcObj);
			// Every public AudioClip field gets a blank clip named after the field, and every
			// AudioClip[] field a one-element array. Other fields are left alone.
			foreach (FieldInfo f in typeof(SoundManager).GetFields ()) {
				if (f.FieldType == typeof(AudioClip)) f.SetValue (sound, Clip (f.Name));
				else if (f.FieldType == typeof(AudioClip[])) f.SetValue (sound, new[] { Clip (f.Name) });
			}
			ScoringController scoring = Add<ScoringController> (gcObj);
			Add<PortalController> (gcObj).portals = portalList;
			PhotonMatchMaker matchMaker = Add<PhotonMatchMaker> (gcObj);
			// The room size comes from ROOM_SIZE through Start.
			matchMaker.maxPlayers = roomSize;
			NetworkEnemyGenerator netGenerator = Add<NetworkEnemyGenerator> (gcObj);
			netGenerator.giantSpawnPoints = giantPoints;
			netGenerator.enemyAreasParent = areas;
			// Network enemies are described by name only: a wolf on foot and an eagle that flies.
			netGenerator.networkEnemyData = new[] { NetData ("Wolf", false), NetData ("Eagle", true) };
			Add<NetworkFoodConfigurer> (gcObj).foodItemsParent = foodItems;

			// The canvas: menu, game and game-over panels, texts, bars, chat, match-making popup, map.
			Transform canvas = Rect ("Canvas", null);
			UIController ui = Add<UIController> (canvas.gameObject);
			Transform menu = Rect ("MenuUI", canvas);
			ui.menuCurrencyText = Txt ("MenuCurrencyText", menu);
			// Both volume sliders run from 0 to 1 and start full; the volume command writes into
			// them.
			ui.musicSlider = Sld ("MusicSlider", menu, 1, 1);
			ui.sfxSlider = Sld ("SFXSlider", menu, 1, 1);
			Toggle mapToggle = Rect ("MapToggle", menu).gameObject.AddComponent<Toggle> ();

			// The game UI starts inactive, so the two button entries in Snapshot stay absent until
			// a game starts.
			Transform game = Rect ("GameUI", canvas, 0, 0, false);
			ui.levelText = Txt ("LevelText", game);
			ui.currencyText = Txt ("CurrencyText", game);
			ui.instructionsText = Txt ("InstructionsText", game, "Drag the joystick to move", false);
			ui.adText = Txt ("AdText", game, "", false);
			ui.scoreText = Txt ("ScoreText", game);
			// A KTSlider, not a Slider; Snapshot reads its CurrentValue and MaxValue under the key
			// "bar HealthSlider".
			ui.healthSlider = Add<KTSlider> (Rect ("HealthSlider", game).gameObject);
			ui.waterSlider = Sld ("WaterSlider", game, 100, 100);
			ui.staminaSlider = Sld ("StaminaSlider", game, 100, 100);
			// The joystick sits at local (150, 150); Drag measures its moves from this position.
			UIJoystick joystick = Add<UIJoystick> (Rect ("Joystick", game, 150, 150).gameObject);
			ui.callButton = Btn ("CallButton", game);
			// The call button starts disabled, and Snapshot reports it as such while the game UI
			// is active.
			ui.callButton.interactable = false;
			ui.eatButton = Btn ("EatButton", game, false).gameObject;
			ui.gameQuitButton = Btn ("QuitButton", game);
			ui.chatButton = Btn ("ChatButton", game, false).gameObject;
			// The unread badge is an inactive child of the chat button; it is handed to the chat
			// panel with its count text.
			GameObject badge = Rect ("UnreadBadge", ui.chatButton.transform, 0, 0, false).gameObject;
			Text badgeText = Txt ("UnreadCount", badge.transform, "0");
			GameObject miniMap = Rect ("MiniMap", game, 0, 0, false).gameObject;
			bl_MiniMap smallMap = Add<bl_MiniMap> (miniMap);

			// Both texts sit directly under the canvas and start hidden. Frames watches them
			// between steps for flashes.
			ui.messageText = Txt ("MessageText", canvas, "", false);
			ui.helpText = Txt ("HelpText", canvas, "", false);
			BackAndForth arrow = Add<BackAndForth> (Rect ("Arrow", canvas).gameObject);
			arrow.enabled = false;

			Transform over = Rect ("GameOverItems", canvas, 0, 0, false);
			ui.gameOverItems = over.gameObject;
			RectTransform removeAds = Rect ("RemoveAdsButton", over, 0, -120);
			RectTransform restart = Rect ("RestartButton", over, 0, 0);
			RectTransform moreGames = Rect ("MoreGamesButton", over, 0, -60);
			// The reset-bosses button starts hidden; the other game-over buttons are stacked 60
			// apart.
			RectTransform resetBosses = Rect ("ResetBossesButton", over, 0, 60, false);

			ChatUIPanel chat = Add<ChatUIPanel> (Rect ("ChatPanel", canvas, 0, 0, false).gameObject);
			ui.chatPanel = chat;
			chat.rowPrefab = Resources.Load<ChatMessageRow> ("UI/ChatRow");
			chat.sendButton = Btn ("SendButton", chat.transform);
			// Send starts not interactable, so Say presses it only after the panel's handlers
			// enable it.
			chat.sendButton.interactable = false;
			chat.inputField = Rect ("InputField", chat.transform).gameObject.AddComponent<InputField> ();
			chat.counterParentObj = badge;
			chat.counterText = badgeText;
			RectTransform viewport = Rect ("Viewport", chat.transform);
			viewport.sizeDelta = new Vector2 (400, 300);
			chat.contentRect = Rect ("Content", viewport);

			// The popup starts hidden, and so do its timer, leave and close controls; the
			// matchmaker is given this instance.
			MatchMakerPopup popup = Add<MatchMakerPopup> (Rect ("MatchMakerPopup", canvas, 0, 0, false).gameObject);
			matchMaker.matchMakerPopup = popup;
			popup.statusText = Txt ("StatusText", popup.transform);
			popup.timerText = Txt ("TimerText", popup.transform, "", false);
			popup.leaveButton = Btn ("LeaveButton", popup.transform, false);
			popup.closeButton = Btn ("CloseButton", popup.transform, false);

			GameObject fullMap = Rect ("FullScreenMap", canvas, 0, 0, false).gameObject;
			FullScreenMap map = Add<FullScreenMap> (fullMap);
			RectTransform icons = Rect ("Icons", fullMap.transform, 0, 40);
			icons.sizeDelta = new Vector2 (1000, 1000);
			map.iconsParent = icons;
			map.playerIconRect = Rect ("PlayerIcon", fullMap.transform);
			// The full map builds its buttons from the shared icon prefab's bl_IconItem.
			map.buttonItemPrefab = Prefabs.MapIcon.GetComponent<bl_IconItem> ();
			map.fullScreenMapCamera = Obj ("MapCamera", null, 0, 100, 0).AddComponent<Camera> ();
			map.fullScreenMapCamera.orthographic = true;
			// An orthographic map camera 100 above the origin, with a half-height of 250.
			map.fullScreenMapCamera.orthographicSize = 250;

			GameController gc = Add<GameController> (gcObj);
			gc.player = menuPlayer;
			gc.enemyGenerator = generator;
			gc.soundManager = sound;
			gc.uiController = ui;
			gc.amubshController = ambush;
			gc.scoringController = scoring;
			gc.tutorialController = Add<TutorialController> (Obj ("TutorialController", null));
			gc.familyController = Add<FamilyController> (Obj ("FamilyController", null));
			gc.characterEditor = Add<CharacterEditor> (Obj ("CharacterEditor", null));
			Add<EffectsHandler> (Obj ("EffectsHandler", null));
			gc.fadeInfadeOut = Add<FadeInFadeOut> (Rect ("Fade", canvas).gameObject);
			gc.spawnPoints = spawnPoints;
			// One array serves both the spawn points and the nearer spawn points.
			gc.nearerSpawnPoints = spawnPoints;
			gc.cutSceneCamera = cutScene;
			gc.joystick = joystick;
			gc.shadowsLight = light;
			gc.miniMap = miniMap;
			gc.fullMiniMap = fullMap;
			gc.menuUITransform = menu;
			gc.miniMapUITransform = miniMap.transform;
			gc.gameUITransform = game;
			gc.gameOverUITransform = over;
			gc.smallMiniMap = smallMap;
			gc.arrow = arrow;
			gc.removeAdsButtonRectTransform = removeAds;
			gc.restartButtonRectTransform = restart;
			gc.moreGamesButtonRectTransform = moreGames;
			gc.resetBossesRectTransform = resetBosses;
			gc.defaultUI = menu.gameObject;
			gc.menuUI = menu.gameObject;
			gc.gameUI = game.gameObject;
			gc.mapToggle = mapToggle;
			gc.magicItemsParent = Obj ("MagicItems", null);
			gc.surpriseObjectController = surprises;
			gc.giantBossesParent = Obj ("GiantBosses", null, 0, 0, 0, null, null, false);
			// These are the pack, the bear boss group and every clan group, all inactive at this
			// point.
			gc.otherOfflineItems = offlineItems.ToArray ();

			Add<ShareController> (Obj ("ShareController", null));
			Add<ChatController> (Obj ("ChatController", null));
		}

		/// A group of collider-trigger enemies with the trigger sphere that wakes them, placed at (x, 0, z).
		static GameObject Group (string name, float x, float z, Constants.EnemyTriggerType type, string message) {
			GameObject group = Obj (name, null, x, 0, z);
			Add<EnemyAttackNotification> (group).message = message;
			EnemyCreatorPlace place = Add<EnemyCreatorPlace> (group);
			GameObject trigger = Obj (name + "Trigger", group.transform);
			Sphere (trigger, 8);
			EnemyTrigger enemyTrigger = Add<EnemyTrigger> (trigger);
			enemyTrigger.creatorPlace = place;
			enemyTrigger.type = type;
			return group;
		}

		static Enemy GroupEnemy (GameObject group, string name, float x, float z, Constants.EnemyType type, int health, int damage) {
			GameObject go = Obj (name, group.transform, x, 0, z);
			// Every group enemy moves at speed 400, and its reward equals its health.
			Enemy e = Prefabs.Enemy (go, type, health, damage, 400, health);
			e.isColliderTriggerEnemy = true;
			e.canColliderTriggerEnemyBeAttacked = true;
			// Kinematic, so group enemies stand still under physics until their own code moves
			// them.
			go.GetComponent<Rigidbody> ().isKinematic = true;
			return e;
		}

		static EnemyData Data (string path, int count) {
			// Each offline enemy is spawned from its Resources prefab, up to count at a time, in
			// AllArea only.
			return new EnemyData { prefab = Resources.Load<Enemy> (path), maxCount = count, areaTypes = new[] { EnemyAreaType.AllArea }, exculdedAreaTypes = new EnemyAreaType[0] };
		}

		static NetworkEnemyGenerator.NetworkEnemyData NetData (string name, bool canFly) {
			// Network enemies are also limited to AllArea and exclude no area.
			return new NetworkEnemyGenerator.NetworkEnemyData { name = name, canFly = canFly, areaTypes = new[] { EnemyAreaType.AllArea }, excludedAreaTypes = new EnemyAreaType[0] };
		}
	}
}
