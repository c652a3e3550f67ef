/*
 * Handles a bonfire checkpoint: it sets its lit state and minimap marker at game start, and on
 * first touch awards points, lights the fire, plays sounds and shows a short cut scene. Offline,
 * the unlock state comes from Controller, and an already unlocked fire starts lit and counts as
 * touched. Online, it adds NetworkBonFire, and only the owner of its photon view gets the reward
 * and cut scene. The isTouched flag keeps the touch work to a single run.
 */
using UnityEngine;

public class Bonfire : MonoBehaviour {

    public int bonFireNumber;
    public int pointsToAward = 200;
    public GameObject fireObj;

    //Audios
    public AudioClip bonFireStartClip, bonFireLoopClip;
    AudioSource loopSource;

    Camera cutSceneCamera;
    bool isTouched;

    public GameObject miniMapGraphicPrefab;
    public Sprite miniMapIcon;
    bl_MiniMapItem mapItem;

    void Start() {
        Invoke("RegisterForGameStart", 0.25f);
    }

    void RegisterForGameStart() {
        GameController.SharedController().OnGameStarted += OnGameStarted;
    }

    void OnGameStarted(GameModeType gameMode) {
        // Unsubscribing first means Init runs only once, even if the start event fires again.
        GameController.SharedController().OnGameStarted -= OnGameStarted;
        Init();
    }

    void DestroyMiniMapItem() {
        if (mapItem != null) {
            mapItem.DestroyItem(true);
            Destroy(mapItem);
        }
    }

    void CreateMiniMapItem() {
        // Without both a prefab and an icon no marker is made and mapItem stays null, which
        // DestroyMiniMapItem tolerates.
        if (miniMapGraphicPrefab != null && miniMapIcon != null) {
            mapItem = gameObject.AddComponent<bl_MiniMapItem>();
            mapItem.GraphicPrefab = miniMapGraphicPrefab;
            mapItem.Icon = miniMapIcon;
            mapItem.Size = 15f;
            mapItem.OffScreen = false;
            mapItem.isInteractable = false;
            mapItem.BorderOffScreen = 0.01f;
            mapItem.OffScreenSize = 10f;
            mapItem.m_Effect = ItemEffect.None;
        }
    }

    void CompleteQuest() {
        if (cutSceneCamera) {
            cutSceneCamera.gameObject.SetActive(false);
        }

        // The unlock is recorded after the cut-scene camera is hidden, whether this runs from the
        // 2 s timer or directly.
        Controller.UnlockBonFire(bonFireNumber);

        DestroyMiniMapItem();
    }

    void PlayLoopingSound() {
        loopSource = GetAudioSource(bonFireLoopClip, true, true);
        loopSource.Play();
        // The volume event keeps the loop in step with later sound setting changes, and
        // AdjustVolume ignores it until loopSource exists.
        GameController.SharedController().soundManager.AdjustVolume += AdjustVolume;
    }

    void AdjustVolume(float volume) {
        if (loopSource) {
            loopSource.volume = volume;
        }
    }

    AudioSource GetAudioSource(AudioClip clip, bool isLoop, bool is3D) {
        AudioSource audio = gameObject.AddComponent<AudioSource>();
        audio.clip = clip;
        // New sources start at the saved SFX volume; when 3D, linear rolloff fades them to silence
        // at 50 units.
        audio.volume = Controller.GetSFXValue();
        audio.loop = isLoop;
        audio.rolloffMode = AudioRolloffMode.Linear;
        audio.maxDistance = 50f;
        audio.playOnAwake = false;
        // Only 3D sources get full spatial blend, so the start clip plays as 2D at the same volume
        // however far away the player is.
        if (is3D) {
            audio.spatialBlend = 1f;//3D
        }
        return audio;
    }

    public void Init() {
        if (Controller.gameModeType == GameModeType.kOffline) {
            
            if (GetComponent<PhotonView>())
                Destroy(GetComponent<PhotonView>());

            bool isUnlocked = Controller.IsBonFireUnlocked(bonFireNumber);

            fireObj.SetActive(isUnlocked);

            if(!isUnlocked)
                CreateMiniMapItem();

            // Marking an already unlocked fire as touched stops it awarding points a second time.
            isTouched = isUnlocked;
        } else {//Online Mode
            CreateMiniMapItem();
            gameObject.AddComponent<NetworkBonFire>();
        }
    }

    public void TouchBoneFire() {
        if (!isTouched) {
            isTouched = true;

            cutSceneCamera = GameController.SharedController().cutSceneCamera;

            if (Controller.gameModeType == GameModeType.kOnlineMultiplayer) {//Online Mode
                // A non-owner gets no reward and no cut scene, because the null camera makes
                // CompleteQuest run at once, but the fire and sounds still start.
                if (!GetComponent<NetworkBonFire>().photonView.isMine) {
                    cutSceneCamera = null;
                } else {
                    GameController.SharedController().player.GetComponent<NetworkCharacter>().UpdateScore(pointsToAward);
                    GameController.SharedController().ShowAchNotification("You got " + pointsToAward + " free points!", 20);

                    Controller.UpdateCurrency(pointsToAward);
                    GameController.SharedController().UpdateData(pointsToAward, Constants.EnemyType.kEnemyNone, Constants.ExtraType.kExtraNone);
                }
            } else {
                GameController.SharedController().ShowAchNotification("You got " + pointsToAward + " free points!", 20);

                Controller.UpdateCurrency(pointsToAward);
                GameController.SharedController().UpdateData(pointsToAward, Constants.EnemyType.kEnemyNone, Constants.ExtraType.kExtraNone);
            }

            fireObj.SetActive(true);

            AudioSource bonfireStartSource = GetAudioSource(bonFireStartClip, false, false);
            bonfireStartSource.Play();
            // The start source is removed when its clip ends, the same moment the looping sound
            // begins.
            Destroy(bonfireStartSource, bonfireStartSource.clip.length);

            Invoke("PlayLoopingSound", bonfireStartSource.clip.length);

            DestroyMiniMapItem();

            if (cutSceneCamera) {
                cutSceneCamera.gameObject.SetActive(true);
                // The camera sits at the fire's local point made from its forward vector plus (4,
                // 4, 4), aims at the fire, and is hidden again by CompleteQuest 2 s later.
                cutSceneCamera.transform.position = transform.TransformPoint(transform.forward + new Vector3(4f, 4f, 4f));
                cutSceneCamera.transform.LookAt(transform);
                Invoke("CompleteQuest", 2.0f);
            } else {
                CompleteQuest();
            }
        }
    }
}
