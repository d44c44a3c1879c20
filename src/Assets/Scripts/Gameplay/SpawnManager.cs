/*
 * Lets the player place characters, barricades and a single baby on a world grid of cells during
 * battle setup, and erase them again. Every placed object is stored under its cell ID in one of
 * four dictionaries, which serve both as the record of what was spawned and as the occupancy check
 * for new placements. Update runs only in the BattleSetup state while a tool is selected, and it
 * steps through cursor visibility, click tracking, cursor snapping and rotation, spawning and
 * erasing in a fixed order each frame. Characters and barricades become ECS entities created
 * through the EntityManager, while the baby is an ordinary GameObject. Running cost totals and the
 * BattleController spawn counters are updated on every spawn and erase, and campaign mode adds
 * budget checks and paybacks and places a baked baby and zombie layout at Start.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Scene-wide singleton: Awake publishes the component through Instance and OnDestroy clears it.
/// Select*ToSpawn and UnselectSpawnObject switch the active tool, and Update drives it from mouse
/// input.
/// </summary>
public class SpawnManager : MonoBehaviour
{
    /// <summary>
    /// Side length, in cells, of the square character brush. Even sizes snap the cursor to integer
    /// coordinates and odd sizes snap it to a cell centre. Set through SelectBrushSize.
    /// </summary>
    [HideInInspector]
    public int BrushSize = 1;

    [HideInInspector]
    public static SpawnManager Instance;

    /// <summary>
    /// Unscaled time of the last spawn or delete sound. Both sound methods share it, so a spawn
    /// sound also mutes a delete sound for 0.075 s, and the reverse.
    /// </summary>
    private float _lastTimePlayedSound;

    /// <summary>
    /// Set true by each Select*ToSpawn method and false by UnselectSpawnObject. Update does nothing
    /// while it is false.
    /// </summary>
    private bool _spawnToolActive;
    /// <summary>
    /// Recomputed every frame and false while the pointer is over a UI element. It gates all
    /// per-frame input handling, and it also gates barricade spawning on release.
    /// </summary>
    private bool _spawnCursorVisible;

    /// <summary>
    /// Scene object used as the character brush. Its position and forward give the cells and the
    /// facing of spawned characters, and new barricade and baby cursors start from its transform.
    /// </summary>
    public GameObject SpawnCursorCharacter;
    /// <summary>
    /// Follows the character cursor. Its diameter is set to twice the selected unit's AttackRange,
    /// and it is shown only for non-zombie units.
    /// </summary>
    public GameObject SpawnRangeCircle;

    /// <summary>
    /// Current character selection, filled by SelectCharacterTypeToSpawn and read by the spawning
    /// and brush methods.
    /// </summary>
    private UnitType _currentCharacterType;
    private UnitCaracRawData _currentCharacterCaracRawData;
    private GameObject _currentCharacterPrefab;

    /// <summary>
    /// Current barricade selection. The ECS prefab is what EntityManager.Instantiate copies, while
    /// _currentBarricadePrefab is the plain GameObject taken from its BarricadeRenderingDataWrapper
    /// for preview cursors.
    /// </summary>
    private BarricadeType _currentBarricadeType;
    private BarricadeCaracRawData _currentBarricadeCaracRawData;
    private GameObject _currentBarricadePrefab;
    private GameObject _currentBarricadeECSPrefab;

    /// <summary>
    /// Main barricade preview. While the left button is held it sits on the drag anchor, and
    /// otherwise it follows the mouse. GetCellsOccupiedByCurrentBarricade measures its footprint
    /// for erasing.
    /// </summary>
    private GameObject _spawnCursorBarricade;
    /// <summary>
    /// Extra previews laid along a drag line. They are reused between frames, grown or trimmed to
    /// the needed count, and all destroyed on mouse release.
    /// </summary>
    private List<GameObject> _spawnCursorChildBarricades;
    /// <summary>
    /// Rebuilt every frame by the barricade cursor code. It holds only the cells whose preview was
    /// valid, and ManageBarricadeSpawning spawns exactly these on release.
    /// </summary>
    private List<int> _cellIDsOccupiedByBarricadeCursors;

    private GameObject _spawnCursorBaby;
    /// <summary>
    /// Validity of the baby cursor's current cell, recomputed each frame in
    /// ManageSpawnCursorBabyPosition and read by ManageBabySpawning.
    /// </summary>
    private bool _currentBabyCanBeSpawned;

    /// <summary>
    /// Layer filter for every mouse raycast, each cast up to 1000 units.
    /// </summary>
    public LayerMask TerrainLayerMask;

    /// <summary>
    /// Preview materials for valid and invalid placement, shared by barricade and baby cursors.
    /// </summary>
    public Material BarricadeMaterialValid;
    public Material BarricadeMaterialNonValid;

    private EntityManager _entityManager;

    public GameObject BabyPrefab;

    // Simple dictionaries to store MonoBehaviours and share data
    private Dictionary<int, GameObject> _spawnedBabies; // The int key is the cell id
    private Dictionary<int, Entity> _spawnedBarricades; // The int key is the cell id

    /// <summary>
    /// Taken together, these maps form the occupancy grid. A cell found in any of them blocks
    /// barricade and character placement, and CanBabyBeSpawned checks all of them except the baby
    /// map.
    /// </summary>
    private Dictionary<int, Entity> _spawnedHumans; // The int key is the cell id
    private Dictionary<int, Entity> _spawnedZombies; // The int key is the cell id

    /// <summary>
    /// Running cost sums. Spawns add to them and erases subtract, and every change is pushed to
    /// UIBattleSetupManager.
    /// </summary>
    private int _barricadeTotalCost;
    private int _humansTotalCost;
    private int _zombiesTotalCost;

    /// <summary>
    /// Chooses which cursor, spawner and eraser branch runs in the per-frame switches.
    /// </summary>
    private SpawnToolType _spawnToolType;

    /// <summary>
    /// Drag state for barricade lines. _leftClickDown spans press to release.
    /// _firstCursorPositionInit stays false until the first cursor update after a press has stored
    /// the raw hit point in _firstCursorPositionAtClick.
    /// </summary>
    private bool _leftClickDown;
    private bool _firstCursorPositionInit;
    private Vector3 _firstCursorPositionAtClick;
    private Vector3 _dragDirection;

    /// <summary>
    /// Campaign layout asset: the baby's position and facing, plus the zombie cells and facings for
    /// each type.
    /// </summary>
    public BakedCampaignSpawn CampaignBakedSpawnAsset;
    
    private void Awake()
    {
       Instance = this;
    }

    private void Start()
    {
        // Init must come first because UnselectSpawnObject reaches DestroyBarricadeChildCursors,
        // which needs the list Init creates. InitReferences must precede campaign spawning, which
        // writes to the dictionaries and the EntityManager.
        Init();
        InitReferences();
        
        if (CampaignManager.Instance.IsCampaign)
        {
            InitCampaignSpawn();
        }
        
        // In campaign mode these totals already include the baked zombies spawned just above.
        UIBattleSetupManager.Instance.UpdateArmyCostsDisplay(_barricadeTotalCost, _humansTotalCost, _zombiesTotalCost);
    }

    private void Init()
    {
        _spawnCursorChildBarricades = new List<GameObject>();
        _cellIDsOccupiedByBarricadeCursors = new List<int>();

        UnselectSpawnObject();
        UIBrushGroup.Instance.SelectFirstBrush();
    }

    private void InitReferences()
    {
        _entityManager = World.Active.EntityManager;

        _spawnedBabies = new Dictionary<int, GameObject>();

        _spawnedBarricades = new Dictionary<int, Entity>();

        _spawnedHumans = new Dictionary<int, Entity>();

        _spawnedZombies = new Dictionary<int, Entity>();
    }

    private void Update()
    {
        // Outside battle setup, or with no tool selected, no cursor, spawn or erase logic runs.
        if (BattleController.Instance.GameState != GameState.BattleSetup || !_spawnToolActive)
        {
            return;
        }

        // Runs first because it sets _spawnCursorVisible, which gates everything below.
        ManageSpawnCursorVisibility();

        if (!_spawnCursorVisible)
        {
            return;
        }

        // Order matters. A press is recorded before the cursor update so the drag anchor is set in
        // that same frame. Release is handled after the cursor update, so barricades spawn from
        // the cells computed this frame. Left-held spawning and right-held erasing come last.
        ManageClickDown();
        ManageSpawnCursorPosition();
        ManageSpawnCursorRotation();
        ManageClickUp();
        ManageSpawning();
        ManageErasing();
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    public Entity[] GetSpawnedZombies()
    {
        // Returns a snapshot array, so later spawns or erases do not change it.
        return _spawnedZombies.Values.ToArray();
    }

    public bool IsBabySpawned()
    {
        // SpawnBaby clears this map before adding, so it holds at most one baby.
        return _spawnedBabies.Count > 0;
    }

    public void ClearHumans()
    {
        // The whole human total is paid back before EraseHumanData lowers it entry by entry below.
        if (CampaignManager.Instance.IsCampaign)
        {
            // Reset campaign budget only if it is a player made setup
            UIBudgetPanel.Instance.PayBackBudget(_humansTotalCost);
        }

        // EraseHumanData only reads the map, so enumerating it here does not change the
        // collection.
        foreach (KeyValuePair<int, Entity> entry in _spawnedHumans)
        {
            EraseHumanData(entry.Key);
        }

        // All entities are destroyed in one batch through a temporary native array, which must be
        // disposed afterwards.
        NativeArray<Entity> entitiesArray = new NativeArray<Entity>(_spawnedHumans.Values.ToArray(), Allocator.TempJob);
        _entityManager.DestroyEntity(entitiesArray);
        entitiesArray.Dispose();

        _spawnedHumans.Clear();

        UIBattleSetupManager.Instance.UpdateArmyCostsDisplay(_barricadeTotalCost, _humansTotalCost, _zombiesTotalCost);
    }

    public void ClearBarricades()
    {
        // Same sequence as ClearHumans: pay back the full total, lower totals and counters per
        // entry, batch-destroy the entities, then empty the map.
        if (CampaignManager.Instance.IsCampaign)
        {
            // Reset campaign budget only if it is a player made setup
            UIBudgetPanel.Instance.PayBackBudget(_barricadeTotalCost);
        }

        foreach (KeyValuePair<int, Entity> entry in _spawnedBarricades)
        {
            EraseBarricadeData(entry.Key);
        }
        
        NativeArray<Entity> entitiesArray = new NativeArray<Entity>(_spawnedBarricades.Values.ToArray(), Allocator.TempJob);
        _entityManager.DestroyEntity(entitiesArray);
        entitiesArray.Dispose();

        _spawnedBarricades.Clear();

        UIBattleSetupManager.Instance.UpdateArmyCostsDisplay(_barricadeTotalCost, _humansTotalCost, _zombiesTotalCost);
    }

    public void ClearZombies()
    {
        // Unlike the human and barricade clears, no campaign budget is paid back here.
        foreach (KeyValuePair<int, Entity> entry in _spawnedZombies)
        {
            EraseZombieData(entry.Key);
        }
        
        NativeArray<Entity> entitiesArray = new NativeArray<Entity>(_spawnedZombies.Values.ToArray(), Allocator.TempJob);
        _entityManager.DestroyEntity(entitiesArray);
        entitiesArray.Dispose();

        _spawnedZombies.Clear();

        UIBattleSetupManager.Instance.UpdateArmyCostsDisplay(_barricadeTotalCost, _humansTotalCost, _zombiesTotalCost);
    }

    public void ResetBattle()
    {
        // Overwrites the BattleController counters with the number of objects still registered in
        // each map.
        BattleController.Instance.NbHumansSpawned = _spawnedHumans.Count;
        BattleController.Instance.NbZombiesSpawned = _spawnedZombies.Count;
        BattleController.Instance.NbBarricadesSpawned = _spawnedBarricades.Count;
    }

    public void SelectBrushSize(int brushSize)
    {
        BrushSize = brushSize;
        // The cursor scales to cover the brush, for example BrushSize 3 gives a 3 x 3 unit
        // footprint.
        SpawnCursorCharacter.transform.localScale = new Vector3(BrushSize, 1f, BrushSize);
    }

    public void SelectCharacterTypeToSpawn(UnitType unitType, SpawnGroupType spawnGroupType)
    {
        _spawnToolType = SpawnToolType.Character;
        _currentCharacterType = unitType;
        _currentCharacterCaracRawData = UnitCaracManager.Instance.GetUnitCaracDataForUnitType(unitType);
        _currentCharacterPrefab = CharacterPrefabManager.Instance.GetCharacterPrefab(unitType);

        // The barricade data passed here is whatever barricade was selected last, with a fixed
        // barricade type.
        UISpawnTool.Instance.ShowPanel(_spawnToolType, spawnGroupType, _currentCharacterCaracRawData,
            _currentBarricadeCaracRawData, unitType, BarricadeType.High_Crate);

        SpawnCursorCharacter.SetActive(true);

        // Diameter = 2 x AttackRange, for example range 4 gives a circle 8 units wide.
        var circleScale = _currentCharacterCaracRawData.AttackRange * 2f;
        SpawnRangeCircle.transform.localScale = new Vector3(circleScale, circleScale, 1f);
        SpawnRangeCircle.SetActive(!_currentCharacterCaracRawData.IsZombie);

        // Barricade previews from a previous barricade tool are removed when switching to
        // characters.
        DestroyBarricadeSpawnCursors();

        _spawnToolActive = true;
        // Only human selection resets the brush to 1. Selecting a zombie keeps the current
        // BrushSize.
        if (!_currentCharacterCaracRawData.IsZombie)
        {
            ResetBrushSize();
        }
    }

    public void SelectBarricadeTypeToSpawn(BarricadeType barricadeType, SpawnGroupType spawnGroupType)
    {
        _spawnToolType = SpawnToolType.Barricade;
        _currentBarricadeType = barricadeType;
        _currentBarricadeCaracRawData = BarricadeCaracManager.Instance.GetBarricadeCaracDataForType(barricadeType);
        
        _currentBarricadeECSPrefab = BarricadePrefabManager.Instance.GetBarricadePrefab(barricadeType);
        // The preview uses the rendering GameObject stored in the ECS prefab's wrapper component,
        // not the ECS prefab itself.
        _currentBarricadePrefab = _currentBarricadeECSPrefab.GetComponent<BarricadeRenderingDataWrapper>().Value.ObjectPrefab;

        UISpawnTool.Instance.ShowPanel(_spawnToolType, spawnGroupType, _currentCharacterCaracRawData,
            _currentBarricadeCaracRawData, UnitType.H_Melee_Baseball, barricadeType);

        SpawnCursorCharacter.SetActive(false);

        SpawnRangeCircle.SetActive(false);

        DestroyBarricadeSpawnCursors();

        // The new preview copies the character cursor's position and rotation, so it starts with
        // the last brush rotation. It is parented under this manager.
        _spawnCursorBarricade = Instantiate(_currentBarricadePrefab,
            SpawnCursorCharacter.transform.position, SpawnCursorCharacter.transform.rotation, transform);

        _spawnToolActive = true;

        ResetBrushSize();
    }

    public void SelectBabyToSpawn(SpawnGroupType spawnGroupType)
    {
        _spawnToolType = SpawnToolType.Baby;

        UISpawnTool.Instance.ShowPanel(_spawnToolType, spawnGroupType, _currentCharacterCaracRawData,
            _currentBarricadeCaracRawData, UnitType.H_Melee_Baseball, BarricadeType.High_Crate);

        SpawnCursorCharacter.SetActive(false);

        SpawnRangeCircle.SetActive(false);

        DestroyBarricadeSpawnCursors();

        // Any previous baby cursor is destroyed so only one exists.
        if (_spawnCursorBaby != null)
        {
            Destroy(_spawnCursorBaby);
        }

        _spawnCursorBaby = Instantiate(BabyPrefab, SpawnCursorCharacter.transform.position,
            SpawnCursorCharacter.transform.rotation, transform);

        _spawnToolActive = true;

        ResetBrushSize();
    }

    public void UnselectSpawnObject()
    {
        UISpawnTool.Instance.HidePanel();

        SpawnCursorCharacter.SetActive(false);

        SpawnRangeCircle.SetActive(false);

        // Removes barricade previews. The baby cursor is destroyed just below, and the character
        // cursor and circle are only hidden.
        DestroyBarricadeSpawnCursors();

        if (_spawnCursorBaby != null)
        {
            Destroy(_spawnCursorBaby);
        }

        _spawnToolActive = false;
    }

    public void InitCampaignSpawn()
    {
        // The baby is placed before the zombie layout. Neither step checks occupancy or budget.
        InitCampaignBabySpawn();
        InitCampaignZombieSpawns();
    }

    private void InitCampaignZombieSpawns()
    {
        foreach (var item in CampaignBakedSpawnAsset.ZombieSpawnsPerType)
        {
            // Each baked entry supplies parallel lists of cell IDs and facings for one zombie
            // type.
            SpawnZombiesInBulkCampaign(item.CellIDs, item.Forwards, item.ZombieType);
        }
    }

    private void InitCampaignBabySpawn()
    {
        // useCursor false places the baby at the baked world position, facing WorldForward, with
        // no spawn sound.
        SpawnBaby(false, CampaignBakedSpawnAsset.BabySpawn.WorldPosition, CampaignBakedSpawnAsset.BabySpawn.WorldForward);
    }

    private void DestroyBarricadeSpawnCursors()
    {
        if (_spawnCursorBarricade != null)
        {
            Destroy(_spawnCursorBarricade);
        }

        DestroyBarricadeChildCursors();
    }

    private void DestroyBarricadeChildCursors()
    {
        // Unity's Destroy takes effect at the end of the frame, and the list is cleared at once so
        // stale references are not reused.
        var count = _spawnCursorChildBarricades.Count;
        for (var i = 0; i < count; i++)
        {
            Destroy(_spawnCursorChildBarricades[i]);
        }

        _spawnCursorChildBarricades.Clear();
    }

    private void ResetBrushSize()
    {
        SelectBrushSize(1);
        UIBrushGroup.Instance.SelectFirstBrush();
    }

    private void ManageClickDown()
    {
        if (Input.GetMouseButtonDown(0))
        {
            _leftClickDown = true;
        }
    }

    private void ManageClickUp()
    {
        // GetMouseButtonUp is true only on the frame the left button is released.
        if (!Input.GetMouseButtonUp(0))
            return;

        _leftClickDown = false;
        // Clearing the anchor flag makes the next press start a new drag.
        _firstCursorPositionInit = false;

        // Barricades spawn only on release, and only if the pointer is not over UI at that moment.
        if (_spawnToolType == SpawnToolType.Barricade && _spawnCursorVisible)
        {
            ManageBarricadeSpawning();
        }
  
        // After release only the main cursor remains. The child previews are removed even if
        // nothing was spawned.
        DestroyBarricadeChildCursors();
    }

    private void ManageSpawnCursorPosition()
    {
        switch (_spawnToolType)
        {
            case SpawnToolType.Character:
                ManageSpawnCursorCharacterPosition();
                break;

            case SpawnToolType.Barricade:
                ManageSpawnCursorBarricadePosition();
                break;

            case SpawnToolType.Baby:
                ManageSpawnCursorBabyPosition();
                break;
        }
    }

    private void ManageSpawnCursorCharacterPosition()
    {
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 1000f, TerrainLayerMask.value))
        {
            Vector3 hitPosition = hit.point;

            Vector3 spawnCursorPosition = SpawnCursorCharacter.transform.position;
            // The cursor height is fixed at 0.35 whatever the hit height.
            spawnCursorPosition.y = 0.35f;

            var hasSnapped = false;
            // Even brush: x and z round to the nearest integer, for example a hit at (3.4, 7.6)
            // gives (3, 7). This branch always snaps, with no grid check.
            if (BrushSize % 2 == 0)
            {
                // If it is a multiple of 2, snap the cell to the closest intersection
                spawnCursorPosition.x = Mathf.RoundToInt(hitPosition.x);
                spawnCursorPosition.z = Mathf.RoundToInt(hitPosition.z);

                hasSnapped = true;
            }
            else
            {
                var hoveredCellID = PathfindingHelper.GetWorldCellIDFromWorldPosition(hitPosition);

                // Odd brush over a cell outside the grid leaves hasSnapped false, so the cursor
                // and circle stay at their last positions.
                if (hoveredCellID > -1 && hoveredCellID < Consts.NBTOTALCELLSWORLD)
                {
                    // If odd number, snap the center of the cursor to the closest cell
                    Vector3 hoveredCellPosition = PathfindingHelper.GetWorldPositionFromWorldCellID(hoveredCellID);
                    spawnCursorPosition.x = hoveredCellPosition.x;
                    spawnCursorPosition.z = hoveredCellPosition.z;

                    hasSnapped = true;
                }
            }

            if (hasSnapped)
            {
                SpawnCursorCharacter.transform.position = spawnCursorPosition;

                SpawnRangeCircle.transform.position = spawnCursorPosition;
            }
        }
    }

    private void ManageSpawnCursorBarricadePosition()
    {
        if (!Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 1000f, TerrainLayerMask.value))
            return;

        Vector3 hitPosition = hit.point;

        var numberOfCursorsRequired = 0;
        var dragging = false;
        var distanceBetweenFirstClickCellAndCurrent = 0f;
        Vector3 dragDir = Vector3.zero;

        // The first cursor update after a press stores the raw hit point as the drag anchor. Later
        // frames measure the direction and length from that anchor.
        if (_leftClickDown)
        {
            if (!_firstCursorPositionInit)
            {
                _firstCursorPositionInit = true;
                _firstCursorPositionAtClick = hitPosition;
            }
            else
            {
                Vector3 diff = (hitPosition - _firstCursorPositionAtClick);

                dragDir = diff.normalized;
                distanceBetweenFirstClickCellAndCurrent = diff.magnitude; 

                dragging = true;
            }
        }

        // Cleared before ClampBarricadeCursor, which appends each valid cursor cell, so the list
        // always reflects only this frame.
        _cellIDsOccupiedByBarricadeCursors.Clear();

        // While held, the main preview stays on the anchor's cell, and otherwise it follows the
        // mouse.
        ClampBarricadeCursor(_spawnCursorBarricade, _leftClickDown ? _firstCursorPositionAtClick : hitPosition);

        if (dragging)
        {
            // Samples the drag line every 1 unit, from 1 up to the drag length. Each sample whose
            // cell differs from the last accepted cell gets one child preview. For example, a
            // 3.2-unit drag samples at 1, 2 and 3, giving at most 3 children, and fewer when two
            // samples share a cell.
            float distanceProgression = 1f;
            var firstCellID = PathfindingHelper.GetWorldCellIDFromWorldPosition(_firstCursorPositionAtClick);

            while (distanceProgression <= distanceBetweenFirstClickCellAndCurrent)
            {
                Vector3 progressionPosition = _firstCursorPositionAtClick + dragDir * distanceProgression;

                int currentCellID = PathfindingHelper.GetWorldCellIDFromWorldPosition(progressionPosition);

                if (currentCellID != firstCellID)
                {
                    numberOfCursorsRequired += 1;
                    // Children are reused by index, and a new one is instantiated only when the
                    // list is too short.
                    if (_spawnCursorChildBarricades.Count < numberOfCursorsRequired)
                    {
                        _spawnCursorChildBarricades.Add(Instantiate(_currentBarricadePrefab, Vector3.zero, _spawnCursorBarricade.transform.rotation, transform));
                    }

                    GameObject currentChildBarricadeCursor = _spawnCursorChildBarricades[numberOfCursorsRequired - 1];
                    ClampBarricadeCursor(currentChildBarricadeCursor, progressionPosition);

                    firstCellID = currentCellID;
                }

                distanceProgression += 1f;
            }
        }

        // If cursors children are in excess, destroy them
        if (numberOfCursorsRequired < _spawnCursorChildBarricades.Count)
        {
            // Removes surplus children from the end of the list, so the ones still in use keep
            // their indices.
            var numberOfCursorsInExcess = _spawnCursorChildBarricades.Count - numberOfCursorsRequired;
            for (var i = 0; i < numberOfCursorsInExcess; i++)
            {
                GameObject barricadeCursorToDestroy = _spawnCursorChildBarricades[_spawnCursorChildBarricades.Count - 1];
                _spawnCursorChildBarricades.Remove(barricadeCursorToDestroy);
                Destroy(barricadeCursorToDestroy);
            }
        }
    }

    private void ClampBarricadeCursor(GameObject cursor, Vector3 mousePosition)
    {
        Vector3 clampedCursorPosition = mousePosition;
        // Preview height is forced to ground level.
        clampedCursorPosition.y = 0f;

        // The cell is computed from the raw point, and the cursor snaps to that cell's centre when
        // it is inside the grid.
        var snappedCellID = PathfindingHelper.GetWorldCellIDFromWorldPosition(mousePosition);
        if (snappedCellID > -1 && snappedCellID < Consts.NBTOTALCELLSWORLD)
        {
            // Snap the center of the cursor to the closest cell
            Vector3 snappedCellPosition = PathfindingHelper.GetWorldPositionFromWorldCellID(snappedCellID);
            clampedCursorPosition.x = snappedCellPosition.x;
            clampedCursorPosition.z = snappedCellPosition.z;
        }

        // Cast again
        snappedCellID = PathfindingHelper.GetWorldCellIDFromWorldPosition(clampedCursorPosition);

        var cursorIsInGrid = snappedCellID > -1 && snappedCellID < Consts.NBTOTALCELLSWORLD;

        var barricadeCanBeSpawned = CanBarricadeBeSpawned(snappedCellID);

        // The material is swapped every frame to show whether this cell can take a barricade.
        cursor.GetComponent<MeshRenderer>().material = barricadeCanBeSpawned ? BarricadeMaterialValid : BarricadeMaterialNonValid;

        if (barricadeCanBeSpawned)
        {
            // Only valid cells are queued, so ManageBarricadeSpawning never spawns on a rejected
            // cell.
            _cellIDsOccupiedByBarricadeCursors.Add(snappedCellID);
        }

        // Off the grid, the preview keeps its last position but still takes the invalid material.
        if (cursorIsInGrid)
        {
            cursor.transform.position = clampedCursorPosition;
        }
    }

    private void ManageSpawnCursorBabyPosition()
    {
        if (!Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 1000f,
            TerrainLayerMask.value))
            return;

        Vector3 hitPosition = hit.point;

        // Starts from the current cursor position, so x and z are kept when the hovered cell is
        // off the grid.
        Vector3 spawnCursorPosition = _spawnCursorBaby.transform.position;
        spawnCursorPosition.y = 0f;

        var brushSize = 1;
        if (brushSize % 2 == 0)
        {
            // If it is a multiple of 2, snap the cell to the closest intersection
            spawnCursorPosition.x = Mathf.RoundToInt(hitPosition.x);
            spawnCursorPosition.z = Mathf.RoundToInt(hitPosition.z);
        }
        else
        {
            var hoveredCellID = PathfindingHelper.GetWorldCellIDFromWorldPosition(hitPosition);

            if (hoveredCellID > -1 && hoveredCellID < Consts.NBTOTALCELLSWORLD)
            {
                // If odd number, snap the cursor 
                Vector3 hoveredCellPosition = PathfindingHelper.GetWorldPositionFromWorldCellID(hoveredCellID);
                spawnCursorPosition.x = hoveredCellPosition.x;
                spawnCursorPosition.z = hoveredCellPosition.z;
            }
        }

        var snappedCellID = PathfindingHelper.GetWorldCellIDFromWorldPosition(spawnCursorPosition);

        var cursorIsInGrid = snappedCellID > -1 && snappedCellID < Consts.NBTOTALCELLSWORLD;

        // Validity comes from the snapped position even when the cursor did not move, so an
        // off-grid hover marks the baby as not placeable.
        _currentBabyCanBeSpawned = CanBabyBeSpawned(spawnCursorPosition);

        _spawnCursorBaby.GetComponentInChildren<MeshRenderer>().material = _currentBabyCanBeSpawned
            ? BarricadeMaterialValid
            : BarricadeMaterialNonValid;

        if (cursorIsInGrid)
        {
            _spawnCursorBaby.transform.position = spawnCursorPosition;
        }
    }

    /// <summary>
    /// Returns false for an out-of-range cell, a CostField entry of 255, or a cell already holding
    /// a baby, barricade, human or zombie. Otherwise it returns true.
    /// </summary>
    private bool CanBarricadeBeSpawned(int cellID)
    {
        if (cellID > -1 && cellID < Consts.NBTOTALCELLSWORLD)
        {
            if (PathfindingManager.Instance.CostField[cellID] == 255)
            {
                return false;
            }

            if (_spawnedBabies.TryGetValue(cellID, out var baby))
            {
                return false;
            }

            if (_spawnedBarricades.TryGetValue(cellID, out var barricade))
            {
                return false;
            }

            if (_spawnedHumans.TryGetValue(cellID, out var human))
            {
                return false;
            }

            if (_spawnedZombies.TryGetValue(cellID, out var zombie))
            {
                return false;
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Same tests as CanBarricadeBeSpawned except the baby map. A cell holding the current baby is
    /// accepted, and SpawnBaby then replaces that baby.
    /// </summary>
    private bool CanBabyBeSpawned(Vector3 babyPosition)
    {
        bool canBeSpawned = true;

        var cellID = PathfindingHelper.GetWorldCellIDFromWorldPosition(babyPosition);

        if (cellID > -1 && cellID < Consts.NBTOTALCELLSWORLD)
        {
            if (PathfindingManager.Instance.CostField[cellID] == 255)
            {
                canBeSpawned = false;
            }

            if (_spawnedBarricades.TryGetValue(cellID, out var barricade))
            {
                canBeSpawned = false;
            }

            if (_spawnedHumans.TryGetValue(cellID, out var human))
            {
                canBeSpawned = false;
            }

            if (_spawnedZombies.TryGetValue(cellID, out var zombie))
            {
                canBeSpawned = false;
            }
        }
        else
        {
            canBeSpawned = false;
        }

        return canBeSpawned;
    }

    ///////////////////////////////////////////////
    // CELL IDS OCCUPIED
    ///////////////////////////////////////////////

    private List<int> GetCellsOccupiedByCurrentBarricade()
    {
        // Footprint of the main barricade preview, used only for erasing. The walk starts at a
        // corner: the cursor position shifted back along its right axis by TransformCenterXOffset
        // plus CollisionRadiusX, and back along forward by CollisionRadiusZ. It then samples in
        // 1-unit steps across 2*RadiusX by 2*RadiusZ. For example, radii X = 1 and Z = 0.5 give x
        // samples 0 and 1 and a z sample 0, so two cells.
        var cellsOccupied = new List<int>();

        var topLeftCenterDrawPosition = _spawnCursorBarricade.transform.position - _spawnCursorBarricade.transform.right * _currentBarricadeCaracRawData.TransformCenterXOffset - _spawnCursorBarricade.transform.right * _currentBarricadeCaracRawData.CollisionRadiusX - _spawnCursorBarricade.transform.forward * _currentBarricadeCaracRawData.CollisionRadiusZ;

        var currentX = 0f;
        var currentZ = 0f;

        while (currentZ < _currentBarricadeCaracRawData.CollisionRadiusZ * 2)
        {
            while (currentX < _currentBarricadeCaracRawData.CollisionRadiusX * 2)
            {
                var currentWorldColumnsPosition = topLeftCenterDrawPosition +
                    _spawnCursorBarricade.transform.right * currentX + 
                    _spawnCursorBarricade.transform.forward * currentZ;

                var cellID =
                    PathfindingHelper.GetWorldCellIDFromWorldPosition(currentWorldColumnsPosition);

                // IDs are added unfiltered and may be out of range. ManageErasing skips those.
                cellsOccupied.Add(cellID);

                currentX += 1f;
            }

            currentX = 0f;
            currentZ += 1f;
        }

        return cellsOccupied;
    }

    private List<int> GetCellOccupiedByBaby()
    {
        List<int> cellsOccupied = new List<int>();

        // The baby footprint is the single cell under the baby cursor.
        int cellID = PathfindingHelper.GetWorldCellIDFromWorldPosition(_spawnCursorBaby.transform.position);
        cellsOccupied.Add(cellID);

        return cellsOccupied;
    }

    private void ManageSpawnCursorRotation()
    {
        if (InputManager.Instance.RTSCameraInputActionSet.RotateBrush.WasPressed)
        {
            // The sign of the input value picks the direction, for example a negative value
            // rotates by -90 degrees.
            float sign = Mathf.Sign(InputManager.Instance.RTSCameraInputActionSet.RotateBrush.Value);

            // Every existing cursor is turned together, so the character brush, the barricade
            // preview and the baby preview stay aligned.
            SpawnCursorCharacter.transform.Rotate(0f, sign * 90f, 0f);

            if (_spawnCursorBarricade != null)
            {
                _spawnCursorBarricade.transform.Rotate(0f, sign * 90f, 0f);
            }

            if (_spawnCursorBaby != null)
            {
                _spawnCursorBaby.transform.Rotate(0f, sign * 90f, 0f);
            }

            // This hover sound is not throttled by the spawn/delete timestamp.
            FMODManager.Instance.PlaySound("event:/2D/UI/UI_Hover", Vector3.zero);
        }
    }

    private void ManageSpawnCursorVisibility()
    {
        // True while the pointer is over an EventSystem UI element, which hides the cursors and
        // stops all placement input this frame.
        _spawnCursorVisible = !EventSystem.current.IsPointerOverGameObject();

        switch (_spawnToolType)
        {
            case SpawnToolType.Character:
                SpawnCursorCharacter.SetActive(_spawnCursorVisible);
                SpawnRangeCircle.SetActive(_spawnCursorVisible && !_currentCharacterCaracRawData.IsZombie);
                break;

            case SpawnToolType.Barricade:
                // The main barricade preview exists whenever the barricade tool was selected
                // through SelectBarricadeTypeToSpawn.
                _spawnCursorBarricade.SetActive(_spawnCursorVisible);
                foreach (var barricade in _spawnCursorChildBarricades)
                {
                    barricade.SetActive(_spawnCursorVisible);
                }

                break;

            case SpawnToolType.Baby:
                _spawnCursorBaby.SetActive(_spawnCursorVisible);
                break;
        }
    }

    private void ManageSpawning()
    {
        // GetMouseButton is true on every frame the left button is held, so characters are painted
        // continuously while dragging. Cells already filled are skipped.
        if (!Input.GetMouseButton(0))
        {
            return;
        }

        switch (_spawnToolType)
        {
            case SpawnToolType.Character:
                ManageCharacterSpawning();
                break;

            case SpawnToolType.Barricade:
                // Barricades are spawned on release in ManageClickUp, not while the button is
                // held.
                break;

            case SpawnToolType.Baby:
                ManageBabySpawning();
                break;
        }
    }

    private void ManageCharacterSpawning()
    {
        Vector3 bottomLeftCellPosition;

        // Brushes larger than 1 gather the free cells and spawn them in one batch. A 1-cell brush
        // spawns through SpawnCharacterIndividually.
        var shouldSpawnZombiesInBulk = BrushSize > 1;

        List<int> cellIDs = new List<int>();

        // Find the bottom left cell position
        // Case even
        if (BrushSize % 2 == 0)
        {
            // Even size: the cursor sits on an integer point, and the bottom-left is shifted by
            // 0.5 plus (BrushSize/2 - 1). For example BrushSize 4 with the cursor at (10, 10)
            // gives (8.5, 8.5).
            var offSetX = 0.5f;
            var centerOdd = (BrushSize / 2 - 1) * 1f;

            bottomLeftCellPosition = SpawnCursorCharacter.transform.position - Vector3.right * offSetX - Vector3.forward * offSetX - Vector3.right * centerOdd - Vector3.forward * centerOdd;        }
        // Case odd
        else
        {
            // Odd size: integer division gives (BrushSize-1)/2 cells from the centre. For example
            // 3 gives 1, and 1 gives 0.
            var centerOdd = (BrushSize  - 1) / 2 * 1f;

            if (centerOdd <= 0f)
            {
                centerOdd = 0f;
            }


            bottomLeftCellPosition = SpawnCursorCharacter.transform.position - Vector3.right * centerOdd - Vector3.forward * centerOdd;
        }


        // The bottom-left cell's integer (x, y) index. The loops below cover BrushSize x BrushSize
        // indices inclusively from it.
        int2 minMaxCell = PathfindingHelper.GetWorldCellIndexFromWorldPosition(bottomLeftCellPosition);

        for (int x = minMaxCell.x; x <= minMaxCell.x + BrushSize-1; x++)
        {
            for (var y = minMaxCell.y; y <= minMaxCell.y + BrushSize-1; y++)
            {
                var tmpCellID = PathfindingHelper.GetWorldCellIDFromCellIndex(x, y);

                // Indices past the grid edge can give IDs outside the valid range, which are
                // skipped.
                if (tmpCellID > -1 && tmpCellID < Consts.NBTOTALCELLSWORLD)
                {
                    // A cell is skipped if its CostField entry is 255 or any spawn map already
                    // holds it, so each cell gets at most one object.
                    if (PathfindingManager.Instance.CostField[tmpCellID] == 255)
                    {
                        continue;
                    }

                    if (_spawnedBabies.TryGetValue(tmpCellID, out var baby))
                    {
                        continue;
                    }

                    if (_spawnedBarricades.TryGetValue(tmpCellID, out var barricade))
                    {
                        continue;
                    }

                    if (_spawnedHumans.TryGetValue(tmpCellID, out var human))
                    {
                        continue;
                    }

                    if (_spawnedZombies.TryGetValue(tmpCellID, out var zombie))
                    {
                        continue;
                    }

                    if (shouldSpawnZombiesInBulk)
                    {
                        cellIDs.Add(tmpCellID);
                    }
                    else
                    {
                            SpawnCharacterIndividually(PathfindingHelper.GetWorldPositionFromWorldCellID(tmpCellID), SpawnCursorCharacter.transform.forward,tmpCellID, true);
                    }
                }
            }
        }

        // The batch is spawned only when at least one free cell was found.
        if (shouldSpawnZombiesInBulk && cellIDs.Count > 0)
        {
            SpawnZombiesInBulk(cellIDs, _currentCharacterCaracRawData, (int)_currentCharacterType, _currentCharacterPrefab, SpawnCursorCharacter.transform.forward);
        }
    }

    private void ManageBarricadeSpawning()
    {
        foreach (var cellID in _cellIDsOccupiedByBarricadeCursors)
        {
            SpawnBarricade(cellID);
        }

        // One sound plays for the whole line whenever cells were queued, even if SpawnBarricade
        // turns them all down on budget.
        if (_cellIDsOccupiedByBarricadeCursors.Count > 0)
        {
            PlaySoundSpawn();
        }
    }

    private void ManageBabySpawning()
    {
        // Validity was computed this frame by ManageSpawnCursorBabyPosition.
        if (!_currentBabyCanBeSpawned)
            return;

        SpawnBaby();
    }

    private void ManageErasing()
    {
        // GetMouseButton(1) is true on every frame the right button is held, so erasing is
        // continuous.
        if (!Input.GetMouseButton(1))
        {
            return;
        }

        List<int> cellIDsOccupied = null;

        // The erase footprint follows the active tool: the character brush square, the main
        // barricade preview's area, or the baby's cell.
        switch (_spawnToolType)
        {
            case SpawnToolType.Character:
                cellIDsOccupied = GetCellsOccupiedByCharacterBrush();
                break;

            case SpawnToolType.Barricade:
                cellIDsOccupied = GetCellsOccupiedByCurrentBarricade();
                break;

            case SpawnToolType.Baby:
                cellIDsOccupied = GetCellOccupiedByBaby();
                break;
        }

        if (cellIDsOccupied != null)
        {
            foreach (var cellID in cellIDsOccupied)
            {
                if (cellID <= -1 || cellID >= Consts.NBTOTALCELLSWORLD)
                {
                    continue;
                }

                // In campaign mode the baby and the zombies are never erased here. Barricades and
                // humans are erased in both modes.
                if (!CampaignManager.Instance.IsCampaign && _spawnedBabies.TryGetValue(cellID, out var baby))
                {
                    UIBabyPositionManager.Instance.HideBabyUI();

                    Destroy(baby);
                    _spawnedBabies.Remove(cellID);

                    PlaySoundDelete();
                }

                EraseBarricade(cellID);

                if (!CampaignManager.Instance.IsCampaign)
                {
                    EraseZombie(cellID);
                }

                EraseHuman(cellID);
            }
        }
    }

    private void EraseBarricade(int cellID)
    {
        if (_spawnedBarricades.TryGetValue(cellID, out var spawnedEntity))
        {
            // The cost is read from the entity before DestroyEntity, because its components cannot
            // be read once it is destroyed. The same value is paid back below in campaign mode.
            var barricadeCost = _entityManager.GetComponentData<BarricadeTransformData>(spawnedEntity).BarricadeCost;
            _barricadeTotalCost -= barricadeCost;
            _entityManager.DestroyEntity(spawnedEntity);
            _spawnedBarricades.Remove(cellID);
            BattleController.Instance.NbBarricadesSpawned--;

            UIBattleSetupManager.Instance.UpdateArmyCostsDisplay(_barricadeTotalCost, _humansTotalCost, _zombiesTotalCost);

            PlaySoundDelete();

            // Manage return campaign budget
            if (CampaignManager.Instance.IsCampaign)
            {
                UIBudgetPanel.Instance.PayBackBudget(barricadeCost);
            }
        }
    }

    private void EraseZombie(int cellID)
    {
        if (_spawnedZombies.TryGetValue(cellID, out var zombie))
        {
            // UnitCost is read from the entity's UnitCaracData before it is destroyed.
            _zombiesTotalCost -= _entityManager.GetComponentData<UnitCaracData>(zombie).UnitCost;
            _entityManager.DestroyEntity(zombie);
            _spawnedZombies.Remove(cellID);

            BattleController.Instance.NbZombiesSpawned--;

            UIBattleSetupManager.Instance.UpdateArmyCostsDisplay(_barricadeTotalCost, _humansTotalCost, _zombiesTotalCost);

            PlaySoundDelete();
        }
    }

    /// <summary>
    /// Adjusts only the total and the counter, and leaves both the entity and the map entry for the
    /// caller. ClearHumans destroys them in bulk afterwards.
    /// </summary>
    private void EraseHumanData(int cellID)
    {
        if (_spawnedHumans.TryGetValue(cellID, out var spawnedHuman))
        {
            _humansTotalCost -= _entityManager.GetComponentData<UnitCaracData>(spawnedHuman).UnitCost;

            BattleController.Instance.NbHumansSpawned--;
        }
    }

    /// <summary>
    /// Data-only counterpart for barricades, used by ClearBarricades before its batch destroy.
    /// </summary>
    private void EraseBarricadeData(int cellID)
    {
        if (_spawnedBarricades.TryGetValue(cellID, out var spawnedBarricade))
        {
            _barricadeTotalCost -= _entityManager.GetComponentData<BarricadeTransformData>(spawnedBarricade).BarricadeCost;

            BattleController.Instance.NbBarricadesSpawned--;
        }
    }

    /// <summary>
    /// Data-only counterpart for zombies, used by ClearZombies before its batch destroy.
    /// </summary>
    private void EraseZombieData(int cellID)
    {
        if (_spawnedZombies.TryGetValue(cellID, out var zombie))
        {
            _zombiesTotalCost -= _entityManager.GetComponentData<UnitCaracData>(zombie).UnitCost;

            BattleController.Instance.NbZombiesSpawned--;
        }
    }

    private void EraseHuman(int cellID)
    {
        if (_spawnedHumans.TryGetValue(cellID, out var spawnedEntity))
        {
            // Cost is read before destruction and paid back in campaign mode, mirroring
            // EraseBarricade.
            var humanCost = _entityManager.GetComponentData<UnitCaracData>(spawnedEntity).UnitCost;
            _humansTotalCost -= humanCost;

            // Manage return campaign budget
            if (CampaignManager.Instance.IsCampaign)
            {
                UIBudgetPanel.Instance.PayBackBudget(humanCost);
            }

            _entityManager.DestroyEntity(spawnedEntity);
            _spawnedHumans.Remove(cellID);

            BattleController.Instance.NbHumansSpawned--;

            UIBattleSetupManager.Instance.UpdateArmyCostsDisplay(_barricadeTotalCost, _humansTotalCost, _zombiesTotalCost);

            PlaySoundDelete();
        }
    }

    ///////////////////////////////////////////////
    // CELL IDS OCCUPIED
    ///////////////////////////////////////////////

    private List<int> GetCellsOccupiedByCharacterBrush()
    {
        // Same bottom-left math as ManageCharacterSpawning, with no filtering. It returns all
        // BrushSize x BrushSize IDs, including out-of-range ones.
        var cellsOccupied = new List<int>();

        // Find the bottom left cell position
        Vector3 bottomLeftCellPosition;

        // Case even
        if (BrushSize % 2 == 0)
        {
            var offSetX = 0.5f;
            var centerOdd = (BrushSize / 2 - 1) * 1f;

            bottomLeftCellPosition = SpawnCursorCharacter.transform.position - Vector3.right * offSetX - Vector3.forward * offSetX - Vector3.right * centerOdd - Vector3.forward * centerOdd;        }
        // Case odd
        else
        {
            var centerOdd = (BrushSize  - 1) / 2 * 1f;

            if (centerOdd <= 0f)
            {
                centerOdd = 0f;
            }

            bottomLeftCellPosition = SpawnCursorCharacter.transform.position - Vector3.right * centerOdd - Vector3.forward * centerOdd;        }


        int2 minMaxCell = PathfindingHelper.GetWorldCellIndexFromWorldPosition(bottomLeftCellPosition);

        for (int x = minMaxCell.x; x <= minMaxCell.x + BrushSize - 1; x++)
        {
                for (var y = minMaxCell.y; y <= minMaxCell.y + BrushSize - 1; y++)
                {
                    var cellID = PathfindingHelper.GetWorldCellIDFromCellIndex(x, y);
                    cellsOccupied.Add(cellID);
                }

        }

        return cellsOccupied;
    }

    private Entity SpawnZombieEntityPrefab(float3 forward, UnitCaracRawData carac, int unitType,
        GameObject characterPrefab)
    {
        // Builds a template entity with every zombie component, at the origin with the given
        // forward. SpawnZombiesInBulk copies it and then destroys it.
        var entity = _entityManager.Instantiate(_currentCharacterPrefab);

        TextureAnimatorData textureAnimatorData = new TextureAnimatorData();
        textureAnimatorData.TransitionProgress = -1f;
        textureAnimatorData.UnitType = unitType;
        textureAnimatorData.TransitionDuration = 0.25f;

        _entityManager.AddComponentData(entity, textureAnimatorData);

        UnitTransformData unitTransformData
            = new UnitTransformData(float3.zero, forward);
        unitTransformData.UnitType = unitType;
        unitTransformData.Scale = 1f;
        _entityManager.AddComponentData(entity, unitTransformData);

        _entityManager.AddComponentData(entity, new AnimEventTriggerData());

        _entityManager.AddComponentData(entity, new RigidbodyData());

        InitUnitCaracDataForEntity(entity, carac, unitType);

        var unitTypeFilterData = new UnitTypeFilterData
        {
            UnitType = unitType
        };
        _entityManager.AddSharedComponentData(entity, unitTypeFilterData);

        _entityManager.AddComponentData(entity, new CharacterData());
        _entityManager.AddComponentData(entity, new TargetData { TargetEntityIndex = -1 });
        _entityManager.AddComponentData(entity, new HealthData { HealthValue = carac.Health, StartHealth = carac.Health });

        _entityManager.AddComponentData(entity, new AnimTriggerData());

        _entityManager.AddComponentData(entity, new DeathCountData { });

        _entityManager.AddComponentData(entity, new ZombieData());
        _entityManager.AddComponentData(entity, new MeleeData());
        _entityManager.AddComponentData(entity, new NavAgentData());

        return entity;
    }

    private Entity SpawnZombieEntityPrefabCampaign(UnitCaracRawData carac, int unitType,
        GameObject characterPrefab)
    {
        // Campaign template: same zombie components, but with a zero forward, because each copy
        // gets its own facing afterwards.
        var entity = _entityManager.Instantiate(characterPrefab);

        TextureAnimatorData textureAnimatorData = new TextureAnimatorData();
        textureAnimatorData.TransitionProgress = -1f;
        textureAnimatorData.UnitType = unitType;
        textureAnimatorData.TransitionDuration = 0.25f;

        _entityManager.AddComponentData(entity, textureAnimatorData);

        UnitTransformData unitTransformData
            = new UnitTransformData(new float3(), new float3());
        unitTransformData.UnitType = unitType;
        unitTransformData.Scale = 1f;
        _entityManager.AddComponentData(entity, unitTransformData);

        _entityManager.AddComponentData(entity, new AnimEventTriggerData());

        _entityManager.AddComponentData(entity, new RigidbodyData());

        InitUnitCaracDataForEntity(entity, carac, unitType);

        var unitTypeFilterData = new UnitTypeFilterData
        {
            UnitType = unitType
        };
        _entityManager.AddSharedComponentData(entity, unitTypeFilterData);

        _entityManager.AddComponentData(entity, new CharacterData());
        _entityManager.AddComponentData(entity, new TargetData { TargetEntityIndex = -1 });
        _entityManager.AddComponentData(entity, new HealthData { HealthValue = carac.Health, StartHealth = carac.Health });

        _entityManager.AddComponentData(entity, new AnimTriggerData());

        _entityManager.AddComponentData(entity, new DeathCountData { });

        _entityManager.AddComponentData(entity, new ZombieData());
        _entityManager.AddComponentData(entity, new MeleeData());
        _entityManager.AddComponentData(entity, new NavAgentData());

        return entity;
    }

    ///////////////////////////////////////////////
    // SPAWNING
    ///////////////////////////////////////////////

    private void SpawnZombiesInBulk(List<int> cellIDs, UnitCaracRawData carac, int unitType, GameObject characterPrefab, float3 forwardDirection)
    {
        // Creates one template, instantiates amount copies of it into a temporary native array,
        // then fills in each copy's position and animation phase and registers it under its cell.
        var amount = cellIDs.Count;
        var entity = SpawnZombieEntityPrefab(forwardDirection, carac, unitType,characterPrefab);
        var entitiesArray = new NativeArray<Entity>(amount, Allocator.TempJob);

        _entityManager.Instantiate(entity, entitiesArray);

        
        for (var i = 0; i < amount; i++)
        {
            Entity entityAtIndex = entitiesArray[i];
            
            var textureAnimData = _entityManager.GetComponentData<TextureAnimatorData>(entityAtIndex);
            // Each copy gets its own random phase in [0, 1] as both its random and its current
            // normalised animation time.
            var randomNormTime = UnityEngine.Random.Range(0f, 1f);
            textureAnimData.RandomNormalizedTime = randomNormTime;
            textureAnimData.AnimationNormalizedTime = randomNormTime;
            _entityManager.SetComponentData(entityAtIndex, textureAnimData);

            var instantiatedCellPosition =
                PathfindingHelper.GetWorldPositionFromWorldCellID(cellIDs[i]);
            // Copies are spread randomly within 0.25 units of the cell centre. Position and
            // SpawnedPosition get the same value.
            var randomizedInstantiatedCellPosition = RandomizePosition(instantiatedCellPosition);

            UnitTransformData unitTransformData = _entityManager.GetComponentData<UnitTransformData>(entityAtIndex);
            unitTransformData.Position = randomizedInstantiatedCellPosition;
            unitTransformData.SpawnedPosition = randomizedInstantiatedCellPosition;
            _entityManager.SetComponentData(entityAtIndex, unitTransformData);

            // Dictionary.Add throws on a repeated key. The cells passed in by
            // ManageCharacterSpawning were already checked as free.
            _spawnedZombies.Add(cellIDs[i], entityAtIndex);
        }

        entitiesArray.Dispose();
        // The template is destroyed once the copies exist, so only the copies stay in the world.
        _entityManager.DestroyEntity(entity);

        BattleController.Instance.NbZombiesSpawned += amount;
        // Totals grow by the batch size, for example 9 cells at UnitCost 2 add 9 zombies and 18
        // cost.
        _zombiesTotalCost += amount * carac.UnitCost;

        UIBattleSetupManager.Instance.UpdateArmyCostsDisplay(_barricadeTotalCost, _humansTotalCost, _zombiesTotalCost);

        PlaySoundSpawn();
    }
    
    private void SpawnZombiesInBulkCampaign(List<int> cellIDs, List<float3> forwards, int unitType)
    {
        // Stats and prefab are looked up from the baked type rather than from the current
        // selection.
        var carac = UnitCaracManager.Instance.GetUnitCaracDataForUnitType((UnitType)unitType);
        var characterPrefab = CharacterPrefabManager.Instance.GetCharacterPrefab((UnitType)unitType);

        var amount = cellIDs.Count;
        var entity = SpawnZombieEntityPrefabCampaign(carac, unitType,characterPrefab);
        var entitiesArray = new NativeArray<Entity>(amount, Allocator.TempJob);

        _entityManager.Instantiate(entity, entitiesArray);

        for (var i = 0; i < amount; i++)
        {
            Entity entityAtIndex = entitiesArray[i];
            
            var textureAnimData = _entityManager.GetComponentData<TextureAnimatorData>(entityAtIndex);
            var randomNormTime = UnityEngine.Random.Range(0f, 1f);
            textureAnimData.RandomNormalizedTime = randomNormTime;
            textureAnimData.AnimationNormalizedTime = randomNormTime;
            _entityManager.SetComponentData(entityAtIndex, textureAnimData);

            var instantiatedCellPosition =
                PathfindingHelper.GetWorldPositionFromWorldCellID(cellIDs[i]);
            var randomizedInstantiatedCellPosition = RandomizePosition(instantiatedCellPosition);

            UnitTransformData unitTransformData = _entityManager.GetComponentData<UnitTransformData>(entityAtIndex);
            unitTransformData.Position = randomizedInstantiatedCellPosition;
            unitTransformData.SpawnedPosition = randomizedInstantiatedCellPosition;
            // forwards[i] pairs with cellIDs[i], so forwards must be at least as long as cellIDs
            // or the indexer throws.
            unitTransformData.Forward = forwards[i];
            unitTransformData.SpawnedForward = forwards[i];

            _entityManager.SetComponentData(entityAtIndex, unitTransformData);

            _spawnedZombies.Add(cellIDs[i], entityAtIndex);
        }

        entitiesArray.Dispose();
        _entityManager.DestroyEntity(entity);

        BattleController.Instance.NbZombiesSpawned += amount;
        _zombiesTotalCost += amount * carac.UnitCost;

        UIBattleSetupManager.Instance.UpdateArmyCostsDisplay(_barricadeTotalCost, _humansTotalCost, _zombiesTotalCost);
    }

    private void SpawnCharacterIndividually(float3 position, float3 forward, int cellID, bool useCursor = true)
    {
        // First - Check the budget if campaign setup
        if (CampaignManager.Instance.IsCampaign && !UIBudgetPanel.Instance.CheckBudget(_currentCharacterCaracRawData.UnitCost))
        {
            return;
        }

        var entity = _entityManager.Instantiate(_currentCharacterPrefab);

        TextureAnimatorData textureAnimatorData = new TextureAnimatorData();
        textureAnimatorData.TransitionProgress = -1f;
        textureAnimatorData.UnitType = (int)_currentCharacterType;
        textureAnimatorData.TransitionDuration = 0.25f;

        textureAnimatorData.RandomNormalizedTime = UnityEngine.Random.Range(0f, 1f);
        textureAnimatorData.AnimationNormalizedTime = textureAnimatorData.RandomNormalizedTime;

        _entityManager.AddComponentData(entity, textureAnimatorData);

        // Position is jittered up to 0.25 units from the requested point. Facing is the given
        // forward.
        var randomizedPosition =
            RandomizePosition(position);

        UnitTransformData unitTransformData
            = new UnitTransformData(randomizedPosition, forward);
        unitTransformData.UnitType = (int)_currentCharacterType;
        unitTransformData.Scale = 1f;
        _entityManager.AddComponentData(entity, unitTransformData);

        _entityManager.AddComponentData(entity, new AnimEventTriggerData());

        _entityManager.AddComponentData(entity, new RigidbodyData());

        InitUnitCaracDataForEntity(entity, _currentCharacterCaracRawData, (int)_currentCharacterType);

        var unitTypeFilterData = new UnitTypeFilterData
            { UnitType = (int)_currentCharacterType };
        _entityManager.AddSharedComponentData(entity, unitTypeFilterData);

        _entityManager.AddComponentData(entity, new CharacterData());
        _entityManager.AddComponentData(entity, new TargetData { TargetEntityIndex = -1 });
        _entityManager.AddComponentData(entity,
            new HealthData { HealthValue = _currentCharacterCaracRawData.Health, StartHealth = _currentCharacterCaracRawData.Health });

        _entityManager.AddComponentData(entity, new AnimTriggerData());

        _entityManager.AddComponentData(entity, new DeathCountData { });


        // The zombie branch registers the unit as a zombie and adds melee and navigation
        // components. The human branch adds HumanData, then either melee components or ranged data
        // with a pool of bullets.
        if (_currentCharacterCaracRawData.IsZombie)
        {
            _zombiesTotalCost += _currentCharacterCaracRawData.UnitCost;
            _spawnedZombies.Add(cellID, entity);
            BattleController.Instance.NbZombiesSpawned += 1;

            _entityManager.AddComponentData(entity, new ZombieData());
            _entityManager.AddComponentData(entity, new MeleeData());
            _entityManager.AddComponentData(entity, new NavAgentData());
        }
        else
        {
            _humansTotalCost += _currentCharacterCaracRawData.UnitCost;
            _spawnedHumans.Add(cellID, entity);
            BattleController.Instance.NbHumansSpawned += 1;

            _entityManager.AddComponentData(entity, new HumanData());

            if (_currentCharacterCaracRawData.IsMelee)
            {
                _entityManager.AddComponentData(entity, new MeleeData());
                _entityManager.AddBuffer<TargetDamageBufferElement>(entity);
            }
            else
            {
                var humanRangedData = new HumanRangedData
                {
                    NbBulletsToFire = _currentCharacterCaracRawData.NbBulletsToFire,
                    FireAngle = _currentCharacterCaracRawData.FireAngle,
                    DelayBetweenBullets = _currentCharacterCaracRawData.DelayBetweenBullets
                };
                _entityManager.AddComponentData(entity, humanRangedData);
                _entityManager.AddBuffer<UnitBulletBufferElement>(entity);

                var bulletPrefab =
                    BulletManager.Instance.GetBulletPrefab((BulletType)_currentCharacterCaracRawData.BulletType);

                // NbBulletToSpawn bullet entities are created up front, asleep and not drawn, and
                // linked to the unit through its bullet buffer.
                for (var i = 0; i < _currentCharacterCaracRawData.NbBulletToSpawn; i++)
                {
                    Entity bulletEntity = _entityManager.Instantiate(bulletPrefab);

                    BulletTransformData bulletEntityTransformData = new BulletTransformData
                    {
                        BulletType = _currentCharacterCaracRawData.BulletType,
                        BaseDamage = _currentCharacterCaracRawData.AttackDamage,
                        Speed = _currentCharacterCaracRawData.BulletSpeed,
                        DetectionZOffset = _currentCharacterCaracRawData.BulletDetectionZOffset,
                        DetectionRadius = _currentCharacterCaracRawData.BulletDetectionRadius,
                        Scale = _currentCharacterCaracRawData.BulletScale,
                        PreventDrawing = true,
                        IsSleeping = true,
                        HitParticleType = _currentCharacterCaracRawData.HitParticleType,
                        HitWallParticleType = _currentCharacterCaracRawData.HitWallParticleType,
                        DamageLeft = _currentCharacterCaracRawData.AttackDamage,
                        BulletZoneEffectRadius = _currentCharacterCaracRawData.BulletZoneEffectRadius
                    };

                    _entityManager.AddComponentData(bulletEntity, bulletEntityTransformData);

                    var bulletPrefabTypeFilterData = new BulletTypeFilterData
                    {
                        BulletType = _currentCharacterCaracRawData.BulletType
                    };
                    _entityManager.AddSharedComponentData(bulletEntity, bulletPrefabTypeFilterData);

                    // The buffer is fetched again on each pass, because the Instantiate and
                    // AddComponentData calls above are structural changes that invalidate earlier
                    // DynamicBuffer handles.
                    _entityManager.GetBuffer<UnitBulletBufferElement>(entity).Add(
                        new UnitBulletBufferElement { Value = bulletEntity });
                }
            }
        }

        UIBattleSetupManager.Instance.UpdateArmyCostsDisplay(_barricadeTotalCost, _humansTotalCost, _zombiesTotalCost);

        // useCursor only controls the sound. Position and facing always come from the parameters.
        if (useCursor)
        {
            PlaySoundSpawn();
        }
    }

    private void SpawnBarricade(int cellID)
    {
        // First - Check the budget if campaign setup
        if (CampaignManager.Instance.IsCampaign && !UIBudgetPanel.Instance.CheckBudget(_currentBarricadeCaracRawData.BarricadeCost))
        {
            return;
        }

        // Barricades spawn ON THE CELL CENTER
        var worldPosition =
            PathfindingHelper.GetWorldPositionFromWorldCellID(cellID);

        var barricadeEntity = _entityManager.Instantiate(_currentBarricadeECSPrefab);

        // Draw and centre positions are the cell centre. Facing comes from the main preview's
        // forward and right. BarricadeCost is stored so EraseBarricade can read it back.
        BarricadeTransformData barricadeTransformData = new BarricadeTransformData
        {
            BarricadeType = (int)_currentBarricadeType,
            Scale = 1f,
            PreventDrawing = false,
            DrawPosition = worldPosition,
            CenterPosition = worldPosition,
            Forward = _spawnCursorBarricade.transform.forward,
            Right = _spawnCursorBarricade.transform.right,
            CollisionRadiusX = _currentBarricadeCaracRawData.CollisionRadiusX,
            CollisionRadiusZ = _currentBarricadeCaracRawData.CollisionRadiusZ,
            CanShootAbove = _currentBarricadeCaracRawData.CanShootAbove,
            DeathParticleType = _currentBarricadeCaracRawData.DeathParticleType,
            BarricadeCost = _currentBarricadeCaracRawData.BarricadeCost
        };
        _entityManager.AddComponentData(barricadeEntity, barricadeTransformData);

        HealthData barricadeHealthData = new HealthData
        {
            HealthValue = _currentBarricadeCaracRawData.Health,
            StartHealth = _currentBarricadeCaracRawData.Health
        };
        _entityManager.AddComponentData(barricadeEntity, barricadeHealthData);

        var barricadeTypeFilterData = new BarricadeTypeFilterData
            { BarricadeType = (int)_currentBarricadeType };
        _entityManager.AddSharedComponentData(barricadeEntity, barricadeTypeFilterData);

        _barricadeTotalCost += _currentBarricadeCaracRawData.BarricadeCost;
        // Registered under the cell, which blocks that cell for all later placement checks.
        _spawnedBarricades.Add(cellID, barricadeEntity);
        BattleController.Instance.NbBarricadesSpawned += 1;

        UIBattleSetupManager.Instance.UpdateArmyCostsDisplay(_barricadeTotalCost, _humansTotalCost, _zombiesTotalCost);
    }

    private void SpawnBaby(bool useCursor = true, float3 position = new float3(), float3 forward = new float3())
    {
        // Replace if already existing a baby
        foreach (var spawnedBaby in _spawnedBabies)
        {
            Destroy(spawnedBaby.Value);
        }

        _spawnedBabies.Clear();

        Vector3 spawnPosition;

        // From the cursor when useCursor is true, otherwise from the parameter. Height is forced
        // to 0 either way.
        spawnPosition = useCursor ? _spawnCursorBaby.transform.position : (Vector3)position;
        spawnPosition.y = 0f;

        var baby = Instantiate(BabyPrefab, spawnPosition, useCursor ? _spawnCursorBaby.transform.rotation :  Quaternion.LookRotation(forward));

        // The baby is registered under the cell of its final position, which is the cell character
        // and barricade checks will see.
        var cellID = PathfindingHelper.GetWorldCellIDFromWorldPosition(spawnPosition);
        _spawnedBabies.Add(cellID, baby);

        UIBabyPositionManager.Instance.ShowBabyUI(spawnPosition);

        if (useCursor)
        {
            PlaySoundSpawn();
        }
    }

    private Vector3 RandomizePosition(Vector3 originalPosition)
    {
        float maxOffsetMagnitude = 0.25f;
        // Offset length is uniform in [0, 0.25].
        float randomOffsetMagnitude = UnityEngine.Random.Range(0f, maxOffsetMagnitude);


        // The int overload of Range gives whole degrees from 0 to 359. For example, length 0.2 at
        // 90 degrees turns (0, 0, 0.2) into (0.2, 0, 0), leaving y unchanged.
        float randomAngle = UnityEngine.Random.Range(0, 360); 
        Vector3 randomOffset = Quaternion.Euler(0f, randomAngle, 0f) * new Vector3(0f, 0f, randomOffsetMagnitude);

        Vector3 randomizedPosition = originalPosition + randomOffset;

        return randomizedPosition;
    }

    private void InitUnitCaracDataForEntity(Entity entity, UnitCaracRawData caracRawData, int unitType)
    {
        // Copies the raw stats into the entity's UnitCaracData. The UnitCost stored here is what
        // the erase and clear methods read back.
        UnitCaracData unitCaracData = new UnitCaracData
        {
            IsZombie = caracRawData.IsZombie,
            IsMelee = caracRawData.IsMelee,
            UnitType = unitType,
            NavMaxSpeed = caracRawData.NavMaxSpeed,
            NavNeighbourRadius = caracRawData.NavNeighbourRadius,
            CollisionRadius = caracRawData.CollisionRadius,
            AttackRange = caracRawData.AttackRange,
            AttackDamage = caracRawData.AttackDamage,
            BulletType = caracRawData.BulletType,
            AttackCooldown = caracRawData.AttackCooldown,
            BulletSpawnOffsetX = caracRawData.BulletSpawnOffsetX,
            BulletSpawnOffsetY = caracRawData.BulletSpawnOffsetY,
            BulletSpawnOffsetZ = caracRawData.BulletSpawnOffsetZ,
            HitParticleType = caracRawData.HitParticleType,
            ShootParticleType = caracRawData.ShootParticleType,
            MeleeHitYOffset = caracRawData.MeleeHitYOffset,
            HitWallParticleType = caracRawData.HitWallParticleType,
            UnitCost = caracRawData.UnitCost
        };

        _entityManager.AddComponentData(entity, unitCaracData);
    }

    ///////////////////////////////////////////////
    // SOUNDS
    ///////////////////////////////////////////////

    private void PlaySoundSpawn()
    {
        // Throttle based on unscaled time, so it holds even when the time scale is 0. For example,
        // a sound at t = 1.00 blocks another at 1.05, and one at 1.08 plays.
        if (Time.unscaledTime - _lastTimePlayedSound <= 0.075f)
            return;

        FMODManager.Instance.PlaySound("event:/2D/BattleSetup/BS_Spawn", Vector3.zero);

        _lastTimePlayedSound = Time.unscaledTime;
    }

    private void PlaySoundDelete()
    {
        // Shares the same timestamp and 0.075 s window as PlaySoundSpawn.
        if (Time.unscaledTime - _lastTimePlayedSound <= 0.075f)
            return;

        FMODManager.Instance.PlaySound("event:/2D/BattleSetup/BS_Delete", Vector3.zero);

        _lastTimePlayedSound = Time.unscaledTime;
    }
}
