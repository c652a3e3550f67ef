/*
 * Keeps a pool of inactive enemies built from enemiesData and, on a repeating timer, shows a few
 * of them around the player. Init must run first: it builds the pool, computes the maxCount total
 * and starts the timer that drives PlaceRegularEnemies. Each placement draws a type weighted by
 * maxCount, looks for a free pooled enemy of that type that fits currentArea, and positions it
 * relative to the player. Shown enemies raise totalEnemies, and ReduceEnemies lowers it again.
 * Special groups are instantiated outside the pool and are destroyed when reduced.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyGenerator : MonoBehaviour
{
    /// <summary>
    /// Parent for every spawned enemy; Init moves it to the top level of the scene, because
    /// transform.root never has a parent.
    /// </summary>
    public Transform enemyPool;
    /// <summary>
    /// Each entry's maxCount sets both how many copies are pooled and that type's weight when a
    /// type is drawn.
    /// </summary>
    public EnemyData[] enemiesData;
    /// <summary>
    /// Base distance that GetAddValue adds before its random part and its 2.5 scaling.
    /// </summary>
    public float placementDifference;
    public LayerMask enemyPlacementLayer;
    public int easyEnemyMaxCount = 3;

    /// <summary>
    /// Sum of every maxCount, recomputed before each placement round; placement stops once
    /// totalEnemies reaches it.
    /// </summary>
    private int maxEnemies;
    /// <summary>
    /// Raised only when AddEnemy actually shows an enemy, and lowered by ReduceEnemies.
    /// </summary>
    private int totalEnemies;
    private List<Enemy> enemyList;
    private bool canPlaceEnemies;
    private bool isInCave;
    /// <summary>
    /// A pooled enemy qualifies only if it contains this area or covers every area, and does not
    /// exclude it.
    /// </summary>
    private EnemyAreaType currentArea = EnemyAreaType.AllArea;

    void Start()
    {

    }

    void OnDestroy()
    {
        StopGeneration();
    }

    /// <summary>
    /// Creates maxCount disabled, inactive copies per entry and copies the area lists onto each, so
    /// that GetEnemyToAdd can filter by area later.
    /// </summary>
    void GenerateAllEnemies()
    {
        for (int i = 0; i < enemiesData.Length; i++)
        {
            EnemyData enemyData = enemiesData[i];

            for (int j = 0; j < enemyData.maxCount; j++)
            {
                Enemy newEnemy = Instantiate(enemyData.prefab);
                newEnemy.Reset();
                newEnemy.EnableComponents(false, false);
                newEnemy.gameObject.SetActive(false);
                enemyList.Add(newEnemy);

                newEnemy.AreaTypes = enemyData.areaTypes;
                newEnemy.ExculdedAreaTypes = enemyData.exculdedAreaTypes;

                newEnemy.transform.parent = enemyPool;
            }
        }
    }

    /// <summary>
    /// Returns a free pooled enemy of a drawn type that fits currentArea, or null when no drawn
    /// type has one.
    /// </summary>
    Enemy GetEnemyToAdd()
    {
        Enemy enemyToAdd = null;
        Constants.EnemyType enemyTypeToAdd = GetEnemyTypeToAdd(Constants.EnemyType.kEnemyNone);
        bool shouldContinue = true;
        int tryTimeout = 0;

        // Each pass tries one type, and a different type is drawn when it fails. Drawing
        // kEnemyNone ends the search, and the search gives up after a fourth pass finds nothing.
        do
        {
            /*check for current types */
            for (int i = 0; i < enemyList.Count; i++)
            {
                if (enemyList[i].IsFree() && enemyList[i].Type == enemyTypeToAdd
                    && !enemyList[i].isColliderTriggerEnemy)
                {
                    if (enemyList[i].ContainsArea(currentArea) || enemyList[i].CoversEntireArea())
                    {
                        if (!enemyList[i].IsAreaExcluded(currentArea))
                        {
                            enemyToAdd = enemyList[i];
                            break;
                        }
                    }
                }
            }

            // The random probes use the same tests as the ordered scan, so they can only swap the
            // scan's match for a random one; when the scan found nothing they find nothing either.
            int repeatCount = 0;
            do
            {
                int i = Random.Range(0, enemyList.Count);
                if (enemyList[i].IsFree() && enemyList[i].Type == enemyTypeToAdd
                    && !enemyList[i].isColliderTriggerEnemy)
                {
                    if (enemyList[i].ContainsArea(currentArea) || enemyList[i].CoversEntireArea())
                    {
                        if (!enemyList[i].IsAreaExcluded(currentArea))
                        {
                            enemyToAdd = enemyList[i];
                            break;
                        }
                    }
                }

                repeatCount++;
            }
            while (repeatCount < 10);

            if (enemyToAdd != null)
            {
                shouldContinue = false;
            }
            else
            {
                // Redraws a type that differs from the one that just failed.
                enemyTypeToAdd = GetEnemyTypeToAdd(enemyTypeToAdd);
                if (enemyTypeToAdd == Constants.EnemyType.kEnemyNone)
                {
                    enemyToAdd = null;
                    shouldContinue = false;
                }
            }

            tryTimeout++;

            if (tryTimeout > 3)
            {
                break;
            }
        } while (shouldContinue);

        return enemyToAdd;
    }

    /// <summary>
    /// Needs maxEnemies to be current. It redraws while the result equals oldType. Only the first
    /// three draws can be kept, and on the fourth pass it returns kEnemyNone whatever was drawn.
    /// </summary>
    Constants.EnemyType GetEnemyTypeToAdd(Constants.EnemyType oldType)
    {
        Constants.EnemyType enemyType = Constants.EnemyType.kEnemyNone;
        int tryTimeout = 0;

        do
        {
            // Draws 1..maxEnemies and takes the first entry whose running maxCount sum reaches the
            // draw. With counts 3 and 2, draws 1-3 pick the first type and 4-5 pick the second.
            int randomIndex = Random.Range(0, maxEnemies) + 1;
            int enemySampleCount = 0;
            for (int j = 0; j < enemiesData.Length; j++)
            {
                EnemyData dataForType = enemiesData[j];
                enemySampleCount += dataForType.maxCount;
                if (randomIndex <= enemySampleCount)
                {
                    enemyType = dataForType.prefab.type;
                    break;
                }
            }

            tryTimeout++;
            if (tryTimeout > 3)
            {
                enemyType = Constants.EnemyType.kEnemyNone;
                break;
            }
        } while (enemyType == oldType);

        return enemyType;
    }

    void PlaceRegularEnemies()
    {
        PlaceEnemies(false);
    }

    /// <summary>
    /// Tops the active count up toward maxEnemies. With more than five slots left and no cap, 3 to
    /// 5 enemies are added (Random.Range(2, 5) gives 2 to 4, plus one). With five or fewer slots
    /// left, one enemy is added. With maxEnemies 12 and totalEnemies 4, that is 3 to 5.
    /// </summary>
    void PlaceEnemies(bool areInitialOnes, int maxEnemiesToPlace = -1)
    {
        if (canPlaceEnemies)
        {
            CalculateMaxEnemies();

            if (totalEnemies < maxEnemies)
            {
                int enemiesToAdd = 0;
                int remainingEnemies = maxEnemies - totalEnemies;
                if (maxEnemiesToPlace == -1 && remainingEnemies > 5)
                {
                    enemiesToAdd = Random.Range(2, 5) + 1;
                }
                else if (remainingEnemies <= 5)
                {
                    enemiesToAdd = 1;
                }
                else
                {
                    enemiesToAdd = maxEnemiesToPlace;
                }

                // Slots fix the spread: first behind the player, second to the left and third to
                // the right, all at the plain distance. The fourth and fifth repeat right and
                // left, shifted by 35 to 69 in world X (positive, then negative) and pulled back
                // by 35 to 69 in world Z.
                Vector3[] enemyDirs = new Vector3[enemiesToAdd];
                Vector2[] enemyXZAddVector = new Vector2[enemiesToAdd];
                int i = 0;
                enemyDirs[0] = Vector3.back;
                enemyXZAddVector[0] = Vector2.zero;
                if (enemiesToAdd > 1)
                {
                    enemyDirs[1] = Vector3.left;
                    enemyXZAddVector[1] = Vector2.zero;
                }
                if (enemiesToAdd > 2)
                {
                    enemyDirs[2] = Vector3.right;
                    enemyXZAddVector[2] = Vector2.zero;
                }
                if (enemiesToAdd > 3)
                {
                    enemyDirs[3] = Vector3.right;
                    Vector2 xzAddVal = GetXAndZRandomAddValues(areInitialOnes);
                    enemyXZAddVector[3] = new Vector2(xzAddVal.x, -xzAddVal.y);
                }
                if (enemiesToAdd > 4)
                {
                    enemyDirs[4] = Vector3.left;
                    Vector2 xzAddVal = GetXAndZRandomAddValues(areInitialOnes);
                    enemyXZAddVector[4] = new Vector2(-xzAddVal.x, -xzAddVal.y);
                }

                for (i = 0; i < enemiesToAdd; i++)
                {
                    // In battles the first pool entries are passed directly by index instead of
                    // being picked by type and area, while they are still free.
                    if (Controller.GetGameType() == Constants.GameType.kGameTypeBattles)
                    {
                        // A pool entry that isn't free is passed as null, so AddEnemy falls back
                        // to the normal type-and-area search.
                        AddEnemy(enemyDirs[i], areInitialOnes, enemyXZAddVector[i], enemyList[i].IsFree() ? enemyList[i] : null);
                    }
                    else
                    {
                        AddEnemy(enemyDirs[i], areInitialOnes, enemyXZAddVector[i], null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Random.Range with ints excludes the maximum, so each random term is 5 to 19. With
    /// placementDifference 10, regular spawns get 37.5 to 72.5. Initial ones get -10 to 60, and a
    /// negative value puts the enemy on the opposite side of the player.
    /// </summary>
    float GetAddValue(bool areInitialOnes)
    {
        float addValue = placementDifference;
        addValue += Random.Range(5, 20);

        if (areInitialOnes)
        {
            addValue -= Random.Range(5, 20);
        }

        addValue *= 2.5f;

        return addValue;
    }

    /// <summary>
    /// Both values fall in 35 to 69, since the integer maximum is excluded.
    /// </summary>
    Vector2 GetXAndZRandomAddValues(bool areInitialOnes)
    {
        int xAdd = Random.Range(35, 70);
        int zAdd = Random.Range(35, 70);

        return new Vector2(xAdd, zAdd);
    }

    /// <summary>
    /// Places the enemy along dir in the player's local space at GetAddValue distance, then shifts
    /// it in world X and Z.
    /// </summary>
    void AddEnemy(Vector3 dir, bool areInitialOnes, Vector2 addVector, Enemy enemy)
    {
        if (enemy == null)
        {
            enemy = GetEnemyToAdd();
        }

        if (enemy != null)
        {
            //Check whether enemy needs to attack mate
            FamilyMember mate = null;
            if (GameController.SharedController().CanAttackMate
                && enemy.canAttack
            && mate != null)
            {
                float dist = Vector3.Distance(GameController.SharedController().player.transform.position, mate.transform.position);
                if (dist > 75.0f)
                {
                    GameController.SharedController().CanAttackMate = false;
                }
                else
                {
                    mate = null;
                }
            }

            Vector3 newEnemyPos = Vector3.zero;

            if (mate == null)
            {
                newEnemyPos = GameController.SharedController().player.transform.TransformPoint(dir * GetAddValue(areInitialOnes));
            }
            else
            {
                newEnemyPos = mate.transform.TransformPoint(dir * GetAddValue(areInitialOnes));
                GameController.SharedController().ShowMateAttackText();
            }

            newEnemyPos.x += addVector.x;
            newEnemyPos.z += addVector.y;
            // Height is set to a fixed 200 regardless of the player's height.
            newEnemyPos.y = 200.0f;
            enemy.transform.position = newEnemyPos;
            /*flying enemies land on a free nest */
            bool shouldShowEnemy = true;
            if (enemy.canFly)
            {
                if (enemy.canFlyAndWalk)
                {
                    // Enemies that both fly and walk try a nest half the time, on draws 0 to 4 of
                    // 0 to 9; pure fliers always try one.
                    int enemyFlyChance = Random.Range(0, 10);
                    if (enemyFlyChance < 5)
                    {
                        shouldShowEnemy = CanPlaceOnNest(enemy);
                    }
                }
                else
                {
                    shouldShowEnemy = CanPlaceOnNest(enemy);
                }

            }


            // When no nest was found, the enemy has been moved but stays inactive and is not
            // counted.
            if (shouldShowEnemy)
            {
                totalEnemies++;
                enemy.gameObject.SetActive(true);
                enemy.Init(mate);

                if (mate != null)
                {
                    enemy.Provoked(GameController.SharedController().player, false);
                    mate.RegisterDelegate();
                }
            }

        }
    }

    /// <summary>
    /// Sphere-casts with radius 60 along the player's forward direction against the terrain layer.
    /// It fills the first free Nest-tagged hit in the returned array and moves the enemy onto it.
    /// </summary>
    bool CanPlaceOnNest(Enemy enemy)
    {
        bool shouldShowenemy = false;
        KTPlayer player = GameController.SharedController().player;
        RaycastHit[] nestHits = Physics.SphereCastAll(player.transform.position, 60.0f, player.transform.forward, Mathf.Infinity, player.terrainLayer);
        for (int i = 0; i < nestHits.Length; i++)
        {
            RaycastHit nestHit = nestHits[i];
            if (nestHit.transform.CompareTag("Nest"))
            {
                if (nestHit.transform.GetComponent<Nest>().IsFree)
                {
                    nestHit.transform.GetComponent<Nest>().Fill();
					nestHit.transform.name = "Found Nest " + i;
                    enemy.transform.position = nestHit.transform.position;
                    shouldShowenemy = true;
                    break;
                }
            }
        }
        return shouldShowenemy;
    }

    /// <summary>
    /// Puts the enemy 30 units along dir from the player, with no nest check and without raising
    /// totalEnemies.
    /// </summary>
    void AddColliderDefinedEnemy(Vector3 dir, Enemy enemy)
    {
        if (enemy == null)
        {
            enemy = GetEnemyToAdd();
        }

        if (enemy != null)
        {
            Vector3 newEnemyPos = GameController.SharedController().player.transform.TransformPoint(dir * 30.0f);

            newEnemyPos.y = 200.0f;
            enemy.transform.position = newEnemyPos;
            enemy.gameObject.SetActive(true);
            enemy.Init(null);
        }
    }

    /// <summary>
    /// Spawns a group of three new instances at the same distance behind, left of or right of the
    /// player, each side with a one-in-three chance (0 to 4, 5 to 9, 10 to 14). The directions
    /// differ sideways by 0.04, so with addVal near 80 the members stand about 3.2 units apart.
    /// </summary>
    void AddSpecialEnemy(Constants.ExtraType extra, int extraCount, Constants.EnemyType parentType)
    {        
        int enemyIndex = 0;
        Enemy extraEnemy = null;
        bool addDuplicates = false;

        int chanceOfExtraEnemyAddition = Random.Range(0, 15);
        Vector3 extraEnemyDir1 = Vector3.zero;
        Vector3 extraEnemyDir2 = Vector3.zero;
        Vector3 extraEnemyDir3 = Vector3.zero;
        Vector3 extraEnemyDir4 = Vector3.zero;
        float totalDifference = 0.04f;
        if (chanceOfExtraEnemyAddition < 5)
        {
            extraEnemyDir1 = new Vector3(-totalDifference, 0, -1);
            extraEnemyDir2 = new Vector3(0, 0, -1);
            extraEnemyDir3 = new Vector3(totalDifference, 0, -1);
            extraEnemyDir4 = new Vector3(totalDifference * 1.5f, 0, -1);
        }
        else if (chanceOfExtraEnemyAddition < 10)
        {
            extraEnemyDir1 = new Vector3(-1, 0, -totalDifference);
            extraEnemyDir2 = new Vector3(-1, 0, 0);
            extraEnemyDir3 = new Vector3(-1, 0, totalDifference);
            extraEnemyDir4 = new Vector3(-1, 0, totalDifference * 1.5f);
        }
        else if (chanceOfExtraEnemyAddition < 15)
        {
            extraEnemyDir1 = new Vector3(1, 0, -totalDifference);
            extraEnemyDir2 = new Vector3(1, 0, 0);
            extraEnemyDir3 = new Vector3(1, 0, totalDifference);
            extraEnemyDir4 = new Vector3(1, 0, totalDifference * 1.5f);
        }

        // For parentType, the last entry whose extra matches becomes the centre prefab, and the
        // last other entry supplies the flanking prefab. If no other entry exists, index 0 is
        // used.
        for (int i = 0; i < enemiesData.Length; i++)
        {
            if (enemiesData[i].prefab.type == parentType)
            {
                if (enemiesData[i].prefab.extra == extra)
                {
                    extraEnemy = enemiesData[i].prefab;
                }
                else
                {
                    enemyIndex = i;
                }
            }
        }

        float addVal = GetAddValue(false);
        // Keeps the group 30 units farther out than a regular spawn. All members then share one
        // world X and Z shift.
        addVal += 30.0f;
        Vector2 xzAddVal = GetXAndZRandomAddValues(false);

        Vector3 extraPos1 = GameController.SharedController().player.transform.TransformPoint(extraEnemyDir1 * addVal);
        Vector3 extraPos2 = GameController.SharedController().player.transform.TransformPoint(extraEnemyDir2 * addVal);
        Vector3 extraPos3 = GameController.SharedController().player.transform.TransformPoint(extraEnemyDir3 * addVal);
        Vector3 extraPos4 = GameController.SharedController().player.transform.TransformPoint(extraEnemyDir4 * addVal);
        extraPos1.x += xzAddVal.x;
        extraPos1.z += xzAddVal.y;
        extraPos2.x += xzAddVal.x;
        extraPos2.z += xzAddVal.y;
        extraPos3.x += xzAddVal.x;
        extraPos3.z += xzAddVal.y;
        extraPos4.x += xzAddVal.x;
        extraPos4.z += xzAddVal.y;

        // Flank, centre, flank; a fourth member is added only when addDuplicates is set.
        AddSpecialEnemy(enemiesData[enemyIndex].prefab, extraPos1);
        AddSpecialEnemy(extraEnemy, extraPos2);
        AddSpecialEnemy(enemiesData[enemyIndex].prefab, extraPos3);
        if (addDuplicates)
        {
            AddSpecialEnemy(enemiesData[enemyIndex].prefab, extraPos4);
        }
    }

    /// <summary>
    /// Instantiates a fresh enemy instead of taking one from the pool, and adds it to enemyList
    /// without raising totalEnemies.
    /// </summary>
    void AddSpecialEnemy(Enemy prefab, Vector3 pos)
    {
        Enemy newEnemy = Instantiate(prefab);
        newEnemy.Reset();
        newEnemy.transform.position = pos;
        newEnemy.gameObject.SetActive(true);
        enemyList.Add(newEnemy);
        newEnemy.transform.parent = enemyPool;
        newEnemy.Init(null);
    }

    /// <summary>
    /// With maxCount values 3 and 2, maxEnemies becomes 5.
    /// </summary>
    void CalculateMaxEnemies()
    {
        maxEnemies = 0;
        for (int i = 0; i < enemiesData.Length; i++)
        {
            maxEnemies += enemiesData[i].maxCount;
        }
    }

    #region Public methods

    /// <summary>
    /// Must run before any placement. It builds the list and pool before the timer starts, and the
    /// first timed placement comes 20 seconds later.
    /// </summary>
    public void Init()
    {
        canPlaceEnemies = true;

        enemyPool.transform.parent = transform.root.parent;
        CalculateMaxEnemies();
        totalEnemies = 0;

        enemyList = new List<Enemy>();
        GenerateAllEnemies();

        SetEnemyPlacementForLand();
    }

    public void SetEnemyAreaType(EnemyAreaType area)
    {
        currentArea = area;
    }

    public void SetEnemyPlacementForWater()
    {
        SetEnemyPlacementInterval(20.0f);
    }

    public void SetEnemyPlacementForLand()
    {
        SetEnemyPlacementInterval(20.0f);
    }

    /// <summary>
    /// Cancelling first stops land and water switches from stacking two repeating timers.
    /// </summary>
    void SetEnemyPlacementInterval(float time)
    {
        CancelInvoke("PlaceRegularEnemies");
        InvokeRepeating("PlaceRegularEnemies", time, time);
    }

    /// <summary>
    /// Always lowers the count. Enemies with extra set to kExtraNone stay in the list for reuse;
    /// any other enemy is removed and destroyed if it is listed.
    /// </summary>
    public void ReduceEnemies(Enemy enemy)
    {
        totalEnemies -= 1;

        if (enemy.extra == Constants.ExtraType.kExtraNone)
        {
            return;
        }

        if (enemyList.Contains(enemy))
        {
            enemyList.Remove(enemy);
            Destroy(enemy.gameObject);
        }
    }

    /// <summary>
    /// Registers an outside enemy once; before Init the list is null, so the call is ignored.
    /// </summary>
    public void AddEnemy(Enemy enemy)
    {
        if (enemyList != null && !enemyList.Contains(enemy))
        {
            enemyList.Add(enemy);
        }
    }

    /// <summary>
    /// CancelInvoke with no arguments cancels every pending Invoke on this component, including the
    /// placement timer.
    /// </summary>
    public void StopGeneration()
    {
        CancelInvoke();
    }

    /// <summary>
    /// Returns an empty array before Init.
    /// </summary>
    public Enemy[] GetProvokedEnemies()
    {
        List<Enemy> provokedList = new List<Enemy>();
        if (enemyList != null)
        {
            foreach (Enemy enemy in enemyList)
            {
                if (enemy.IsProvoked())
                {
                    provokedList.Add(enemy);
                }
            }
        }
        return provokedList.ToArray();
    }

    /// <summary>
    /// Setting false pauses placement; the timer keeps firing, but PlaceEnemies checks this flag on
    /// each tick.
    /// </summary>
    public bool CanPlaceEnemies
    {
        set
        {
            canPlaceEnemies = value;
        }
    }

    public bool IsInCave
    {
        set
        {
            isInCave = value;
        }
    }
    #endregion
}
