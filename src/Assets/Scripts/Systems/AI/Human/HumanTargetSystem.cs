/*
 * Chooses, for each living human unit, the zombie it should shoot, stores its index and position
 * in TargetData, and starts the fight music the first time any human acquires a target. OnUpdate
 * completes last frame's job and lets ManageFightMusic drain the notifications that job queued. It
 * then snapshots all agents and barricades into temporary arrays and schedules HumanFindTargetJob,
 * which reads PathfindingManager's per-cell collision and barricade maps and its cost field on a
 * 516 by 516 grid. A current target is kept while it stays alive, in range and visible; otherwise
 * a straight-ahead probe runs first, then a scan of the surrounding cells for the closest
 * candidate.
 */
using Unity.Entities;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

[UpdateInGroup(typeof(SimulationSystemGroup))]
[UpdateAfter(typeof(ZombieNavigationSystem))]
public class HumanTargetSystem : JobComponentSystem
{
    /// <summary>
    /// Reset by OnStopRunning so that the notification queue is recreated on restart.
    /// </summary>
    private bool _refInit = false;

    private JobHandle _previousFrameFence;

    private NativeArray<int> _costField;

    /// <summary>
    /// Written in parallel by the job whenever a human finds a target before the fight has started;
    /// only whether it holds anything matters.
    /// </summary>
    private NativeQueue<bool> _fightNotifications;

    protected override void OnStopRunning()
    {
        base.OnStopRunning();

        _previousFrameFence.Complete();

        if (_fightNotifications.IsCreated)
        {
            _fightNotifications.Dispose();
        }

        _refInit = false;
    }

    protected override JobHandle OnUpdate(JobHandle inputDeps)
    {
        if (BattleController.Instance == null)
        {
            return inputDeps;
        }

        if (!_refInit)
        {
            InitReferences();
        }

        if (BattleController.Instance == null || !BattleController.Instance.BattleStarted)
        {
            return inputDeps;
        }

        // The job indexes CostField and both maps, so nothing is scheduled until pathfinding has
        // created them.
        if (PathfindingManager.Instance == null || !PathfindingManager.Instance.CostField.IsCreated || !PathfindingManager.Instance.BarricadesMatrix.IsCreated)
        {
            return inputDeps;
        }


        // Must finish before ManageFightMusic reads the queue the job writes to.
        _previousFrameFence.Complete();
        ManageFightMusic();

        //Get references
        EntityQuery allAgentsQuery = GetEntityQuery(ComponentType.ReadOnly<CharacterData>(), ComponentType.ReadOnly<UnitTransformData>(),
            ComponentType.ReadOnly<UnitCaracData>(), ComponentType.ReadOnly<RigidbodyData>(), ComponentType.ReadOnly<HealthData>());
        // These TempJob arrays are freed by DeallocateOnJobCompletion on the job fields. All four
        // come from one query, so the same index refers to the same agent in each; the job uses
        // CollisionMatrix values and TargetEntityIndex as that index.
        NativeArray<Entity> allEntities = allAgentsQuery.ToEntityArray(Allocator.TempJob);
        NativeArray<UnitTransformData> allTransforms = allAgentsQuery.ToComponentDataArray<UnitTransformData>(Allocator.TempJob);
        NativeArray<UnitCaracData> allCarac = allAgentsQuery.ToComponentDataArray<UnitCaracData>(Allocator.TempJob);
        NativeArray<HealthData> allHealth = allAgentsQuery.ToComponentDataArray<HealthData>(Allocator.TempJob);

        EntityQuery barricadesQuery = GetEntityQuery(ComponentType.ReadOnly<BarricadeTransformData>(), ComponentType.ReadOnly<HealthData>());
        // BarricadesMatrix values are used as indices into this array.
        NativeArray<BarricadeTransformData> allBarricadesTransforms = barricadesQuery.ToComponentDataArray<BarricadeTransformData>(Allocator.TempJob);

        var handle = new HumanFindTargetJob()
        {
            CostField = PathfindingManager.Instance.CostField,
            CollisionMatrix = PathfindingManager.Instance.CollisionMatrix,
            AllAgentEntities = allEntities,
            AllAgentTransforms = allTransforms,
            AllAgentCaracData = allCarac,
            AllAgentHealthData = allHealth,
            BarricadesMatrix = PathfindingManager.Instance.BarricadesMatrix,
            AllBarricadeTransforms = allBarricadesTransforms,
            FightStarted = BattleController.Instance.FightStarted,
            FightNotifications = _fightNotifications.AsParallelWriter()

        }.Schedule(this, inputDeps);
        // Kept so that the next update and OnStopRunning can wait on this job.
        _previousFrameFence = handle;

        return _previousFrameFence;
    }

    private void ManageFightMusic()
    {
        // Any queued notification while the fight has not started triggers a single
        // NotifyFightStarted; setting FightStarted then stops later jobs from queueing more.
        if (!BattleController.Instance.FightStarted && _fightNotifications.Count > 0)
        {
            //Clear for optimisation
            _fightNotifications.Clear();

            FMODManager.Instance.NotifyFightStarted();
            BattleController.Instance.FightStarted = true;
        }
    }

    private void InitReferences()
    {
        _costField = PathfindingManager.Instance.CostField;

        _fightNotifications = new NativeQueue<bool>(Allocator.Persistent);

        _refInit = true;
    }

    [BurstCompile]
    public struct HumanFindTargetJob : IJobForEachWithEntity<UnitTransformData, UnitCaracData, TargetData, HealthData, HumanData>
    {
        /// <summary>
        /// The grid uses 1-unit cells over a 516 by 516 world, 266256 cells in all, matching the
        /// fixed length declared for CostField.
        /// </summary>
        private const float CellSize = 1f;
        private const int WorldXCellsNb = 516;
        private const int WorldZCellsNb = 516;

        [ReadOnly, NativeFixedLength(WorldXCellsNb * WorldZCellsNb)]
        public NativeArray<int> CostField;
        /// <summary>
        /// Maps a cell ID to the indices of the agents in it, read as positions in the agent arrays
        /// below.
        /// </summary>
        [ReadOnly]
        public NativeMultiHashMap<int, int> CollisionMatrix;
        [DeallocateOnJobCompletion, ReadOnly]
        public NativeArray<UnitTransformData> AllAgentTransforms;
        [DeallocateOnJobCompletion, ReadOnly]
        public NativeArray<UnitCaracData> AllAgentCaracData;
        [DeallocateOnJobCompletion, ReadOnly]
        public NativeArray<HealthData> AllAgentHealthData;
        [DeallocateOnJobCompletion, ReadOnly]
        public NativeArray<Entity> AllAgentEntities;

        [DeallocateOnJobCompletion, ReadOnly]
        public NativeArray<BarricadeTransformData> AllBarricadeTransforms;
        [ReadOnly]
        public NativeMultiHashMap<int, int> BarricadesMatrix;

        /// <summary>
        /// Snapshot of BattleController's flag taken when the job is scheduled.
        /// </summary>
        [ReadOnly]
        public bool FightStarted;
        public NativeQueue<bool>.ParallelWriter FightNotifications;

        public void Execute(Entity entity, int index, [ReadOnly] ref UnitTransformData unitTransformData, [ReadOnly] ref UnitCaracData unitCaracData,
            ref TargetData targetData, [ReadOnly] ref HealthData healthData, [ReadOnly] ref HumanData humanData)
        {
            // Dead humans keep whatever TargetData they already had.
            if (healthData.HealthValue <= 0)
            {
                return;
            }
            //Check if existing target in sight
            if (targetData.TargetEntityIndex > -1)
            {
                // An existing target is only rechecked, never compared against closer ones; if it
                // is lost, the index is cleared and the search waits for the next frame.
                if (!IsTargetValid(targetData.TargetEntityIndex, unitTransformData, unitCaracData))
                {
                    //Find a new target
                    targetData.TargetEntityIndex = -1;
                    return;
                }
                else
                {
                    // Refreshed every frame so that readers of TargetData aim at the zombie's
                    // current position.
                    targetData.TargetPosition = AllAgentTransforms[targetData.TargetEntityIndex].Position;
                    return;
                }
            }
            //Look for a new target
            //We know there is a maximum of 266256 cells in our world
            int worldCellsTotal = WorldXCellsNb * WorldZCellsNb;

            //Try a straight line of sight
            targetData.TargetEntityIndex = FindTargetStraight(entity, unitTransformData.Position, unitTransformData.Forward, unitCaracData.AttackRange,
                unitCaracData.CollisionRadius, unitCaracData, worldCellsTotal);

            //If not possible, try complete spherical angle of sight
            if (targetData.TargetEntityIndex == -1)
            {
                // The straight probe favours zombies directly ahead; the wider square scan runs
                // only when the probe finds nothing.
                targetData.TargetEntityIndex = FindTargetComplete(entity, unitTransformData.Position, unitCaracData.AttackRange, unitCaracData.CollisionRadius,
                unitCaracData, worldCellsTotal);
            }

            if (targetData.TargetEntityIndex > -1)
            {
                targetData.TargetPosition = AllAgentTransforms[targetData.TargetEntityIndex].Position;

                //If fight not started yet, start it
                if (!FightStarted)
                {
                    // Every human that finds a target this frame enqueues one, but
                    // ManageFightMusic only needs one.
                    FightNotifications.Enqueue(true);
                }
            }
        }

        /// <summary>
        /// Steps one unit at a time along forward, from 0 up to AttackRange inclusive (a range of 5
        /// samples six points, at 0 to 5), and returns the first zombie met that is in range and
        /// visible, or -1. Sample points off the grid are skipped.
        /// </summary>
        private int FindTargetStraight(Entity attackerEntity, float3 attackerPosition, float3 attackerForward, float attackRange,
            float attackerCollisionRadius, UnitCaracData attackerCaracData, int nbCellsWorldTotal)
        {
            int targetEntityIndex = -1;

            float distanceSearched = 0;
            float3 currentLocation = attackerPosition;

            int cellID = -1;
            while (targetEntityIndex == -1 && distanceSearched <= attackerCaracData.AttackRange)
            {
                currentLocation = attackerPosition + attackerForward * distanceSearched;
                cellID = GetWorldCellIDFromWorldPosition(currentLocation);
                if (cellID > -1 && cellID < nbCellsWorldTotal)
                {
                    int multiHashMapCollisionKey;
                    NativeMultiHashMapIterator<int> multiHashMapCollisionIterator;
                    bool gotCollisionReading = CollisionMatrix.TryGetFirstValue(cellID, out multiHashMapCollisionKey, out multiHashMapCollisionIterator);

                    while (gotCollisionReading)
                    {
                        Entity potentialTargetEntity = AllAgentEntities[multiHashMapCollisionKey];

                        // The attacker occupies cells too, so it is excluded from its own search.
                        if (!potentialTargetEntity.Equals(attackerEntity))
                        {
                            //Check if current cell has collisions, it has, now verify if it is a zombie
                            UnitTransformData potentialTargetTransform = AllAgentTransforms[multiHashMapCollisionKey];
                            UnitCaracData potentialTargetCarac = AllAgentCaracData[multiHashMapCollisionKey];

                            if (potentialTargetCarac.IsZombie)
                            {
                                //Our new target is the current cell colliding entity
                                float distanceToTarget = GetAttackDistance(potentialTargetTransform.Position, potentialTargetCarac.CollisionRadius,
                                    attackerPosition, attackerCollisionRadius);
                                // The first valid hit is taken, not the closest; the probe order
                                // already visits nearer points on the line first.
                                if (distanceToTarget < attackRange && CheckLineOfSight(attackerPosition, potentialTargetTransform.Position))
                                {
                                    targetEntityIndex = multiHashMapCollisionKey;
                                    // Leaves the cell iteration; the outer loop then stops because
                                    // an index is set.
                                    break;
                                }
                            }
                        }

                        gotCollisionReading = CollisionMatrix.TryGetNextValue(out multiHashMapCollisionKey, ref multiHashMapCollisionIterator);
                    }
                }

                distanceSearched += 1f; //Check progress of 1f each time
            }

            return targetEntityIndex;
        }

        /// <summary>
        /// Scans a square of cells around the attacker and keeps the visible zombie with the
        /// smallest attack distance. With AttackRange 10 and radius 0.5, cellRadius is 11 and
        /// cellCount is 23, so x and y run from the centre cell minus 11 to the centre cell plus
        /// 12.
        /// </summary>
        private int FindTargetComplete(Entity attackerEntity, float3 attackerPosition, float attackRange,
            float attackerCollisionRadius, UnitCaracData attackerCaracData, int nbCellsWorldTotal)
        {
            //If straight line of sight doesnt work, then try the full angle
            int targetEntityIndex = -1;
            float closestTargetDistance = float.MaxValue;
            //First, get cell radius
            int cellRadius = (int)math.ceil(attackRange + attackerCollisionRadius);
            int cellCount = cellRadius * 2 + 1;
            int2 upLeftCellIndex = GetWorldCellIndexFromWorldPosition(attackerPosition) - new int2(cellRadius, cellRadius);

            for (int x = upLeftCellIndex.x; x <= upLeftCellIndex.x + cellCount; ++x)
            {
                for (int y = upLeftCellIndex.y; y <= upLeftCellIndex.y + cellCount; ++y)
                {
                    int cellID = GetWorldCellIDFromCellIndex(x, y);
                    // Cells off the grid come back as -1 and are skipped.
                    if (cellID > -1 && cellID < nbCellsWorldTotal)
                    {
                        int multiHashMapCollisionKey;
                        NativeMultiHashMapIterator<int> multiHashMapCollisionIterator;
                        bool gotCollisionReading = CollisionMatrix.TryGetFirstValue(cellID, out multiHashMapCollisionKey, out multiHashMapCollisionIterator);

                        while (gotCollisionReading)
                        {
                            Entity potentialTargetEntity = AllAgentEntities[multiHashMapCollisionKey];
                            if (!potentialTargetEntity.Equals(attackerEntity))
                            {
                                //Check if current cell has collisions, it has, now verify if it is a zombie
                                UnitTransformData potentialTargetTransform = AllAgentTransforms[multiHashMapCollisionKey];
                                UnitCaracData potentialTargetCarac = AllAgentCaracData[multiHashMapCollisionKey];

                                if (potentialTargetCarac.IsZombie)
                                {
                                    float distanceToTarget = GetAttackDistance(potentialTargetTransform.Position, potentialTargetCarac.CollisionRadius,
                                        attackerPosition, attackerCollisionRadius);
                                    if (distanceToTarget < attackRange
                                        && CheckLineOfSight(attackerPosition, potentialTargetTransform.Position) && distanceToTarget < closestTargetDistance)
                                    {
                                        // The comparison is strict, so on a tie the first
                                        // candidate found keeps the target.
                                        closestTargetDistance = distanceToTarget;
                                        targetEntityIndex = multiHashMapCollisionKey;
                                    }
                                }
                            }

                            gotCollisionReading = CollisionMatrix.TryGetNextValue(out multiHashMapCollisionKey, ref multiHashMapCollisionIterator);
                        }
                    }
                }
            }

            return targetEntityIndex;
        }

        /// <summary>
        /// A kept target must be alive, within attack range by surface distance, and still visible.
        /// </summary>
        private bool IsTargetValid(int targetEntityIndex, UnitTransformData attackerTransform, UnitCaracData attackerCarac)
        {
            HealthData targetHealth = AllAgentHealthData[targetEntityIndex];

            if (targetHealth.HealthValue <= 0)
            {
                return false;
            }

            float3 targetPosition = AllAgentTransforms[targetEntityIndex].Position;
            float targetRadius = AllAgentCaracData[targetEntityIndex].CollisionRadius;

            return GetAttackDistance(targetPosition, targetRadius, attackerTransform.Position, attackerCarac.CollisionRadius) < attackerCarac.AttackRange
                && CheckLineOfSight(attackerTransform.Position, targetPosition);
        }

        /// <summary>
        /// Walks from attacker to target in 0.1-unit steps, target point included, and fails on the
        /// first sampled cell with cost 255 or with a barricade that cannot be shot over. A
        /// distance of 3 gives about 31 samples.
        /// </summary>
        private bool CheckLineOfSight(float3 attackerPosition, float3 targetPosition)
        {
            //Raycast to be sure the player is in the line of sight

            float3 directionToTarget = targetPosition - attackerPosition;
            float distanceToTarget = math.length(directionToTarget);
            directionToTarget = math.normalizesafe(directionToTarget);

            int testCellId = GetWorldCellIDFromWorldPosition(attackerPosition);

            for (float distanceSearched = 0; distanceSearched <= distanceToTarget; distanceSearched += 0.1f)
            {
                float3 currentLocation = attackerPosition + directionToTarget * distanceSearched;

                testCellId = GetWorldCellIDFromWorldPosition(currentLocation);

                //Check if obstacle
                if (CostField[testCellId] == 255)
                {
                    return false;
                }

                //Check barricades
                int multiHashMapBarricadeKey;
                NativeMultiHashMapIterator<int> multiHashMapBarricadeIterator;
                bool gotBarricade = BarricadesMatrix.TryGetFirstValue(testCellId, out multiHashMapBarricadeKey, out multiHashMapBarricadeIterator);

                // Any one barricade in the cell without CanShootAbove blocks the shot; barricades
                // that can be shot over are passed.
                while (gotBarricade)
                {
                    BarricadeTransformData barricadeTransform = AllBarricadeTransforms[multiHashMapBarricadeKey];
                    //Check if shoot above
                    if (!barricadeTransform.CanShootAbove)
                    {
                        return false;
                    }

                    gotBarricade = BarricadesMatrix.TryGetNextValue(out multiHashMapBarricadeKey, ref multiHashMapBarricadeIterator);
                }
            }

            return true;
        }

        /// <summary>
        /// Distance between surfaces: centres 6 apart with radii 0.5 and 0.5 give 5. Overlapping
        /// units give a negative value.
        /// </summary>
        private float GetAttackDistance(float3 targetPosition, float targetCollisionRadius, float3 attackerPosition, float attackerCollisionRadius)
        {
            return math.distance(targetPosition, attackerPosition) - targetCollisionRadius - attackerCollisionRadius;
        }

        private int GetWorldCellIDFromWorldPosition(float3 worldPosition)
        {
            int2 index = GetWorldCellIndexFromWorldPosition(worldPosition);
            return GetWorldCellIDFromCellIndex(index.x, index.y);
        }

        /// <summary>
        /// The int cast truncates toward zero, so (10.7, y, 3.2) becomes index (10, 3); y is
        /// ignored, and x or z between -1 and 0 also land on index 0.
        /// </summary>
        private int2 GetWorldCellIndexFromWorldPosition(float3 worldPosition)
        {
            int x = (int)(worldPosition.x / CellSize);
            int z = (int)(worldPosition.z / CellSize);
            return new int2(x, z);
        }

        /// <summary>
        /// Row-major ID z * 516 + x, so index (10, 3) becomes 1558; indices off the grid return -1.
        /// </summary>
        private int GetWorldCellIDFromCellIndex(int cellIndexX, int cellIndexZ)
        {
            if (cellIndexX < 0 || cellIndexX > WorldXCellsNb - 1 || cellIndexZ < 0 || cellIndexZ > WorldZCellsNb - 1)
            {
                return -1;
            }
            return cellIndexZ * WorldXCellsNb + cellIndexX;
        }

        /// <summary>
        /// Reverses the ID mapping and returns the cell centre: ID 1558 gives index (10, 3) and
        /// position (10.5, 0, 3.5).
        /// </summary>
        private float3 GetWorldPositionFromWorldCellID(int cellID)
        {
            int2 index = GetWorldIndexFromWorldCellID(cellID);
            return GetWorldPositionFromWorldCellIndex(index.x, index.y);
        }

        private int2 GetWorldIndexFromWorldCellID(int cellID)
        {
            return new int2()
            {
                x = cellID % WorldXCellsNb,
                y = cellID / WorldXCellsNb
            };
        }

        private float3 GetWorldPositionFromWorldCellIndex(int xIndex, int zIndex)
        {
            float3 result = new float3();

            result.x = xIndex * CellSize + 0.5f * CellSize;
            result.z = zIndex * CellSize + 0.5f * CellSize;

            return result;
        }
    }
}
