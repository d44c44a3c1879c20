/*
 * Moves living zombie agents each simulation frame during a battle. It schedules a Burst job that
 * turns a precomputed flow field into a desired velocity, steers it around nearby zombies and
 * obstacles, and picks human or barricade targets in attack range. OnUpdate copies all agents and
 * barricades into temporary arrays that the job frees when it finishes, and passes the grids and
 * lookup maps owned by the pathfinding manager. NavAgentData carries each agent's blocking and
 * timing state across frames, and TargetData records the chosen target. A persistent debug queue
 * is created on the first battle update and disposed only after the last scheduled job completes.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

[UpdateInGroup(typeof(SimulationSystemGroup))]
[UpdateBefore(typeof(PhysicsSystem))]
public class ZombieNavigationSystem : JobComponentSystem
{
    /// <summary>
    /// Set once the persistent debug queue exists, and cleared on stop so the next run creates it
    /// again.
    /// </summary>
    private bool _refInit = false;
    /// <summary>
    /// Handle of the last scheduled job, kept so OnStopRunning can wait for it before disposing the
    /// queue the job holds a writer for.
    /// </summary>
    private JobHandle _previousFrameFence;
    /// <summary>
    /// Owned by this system; the job receives only a parallel writer to it.
    /// </summary>
    private NativeQueue<NavAgentDebugContainer> _navAgentDebugContainers;

    protected override void OnStopRunning()
    {
        base.OnStopRunning();

        // Completing first means no running job still references the queue when it is disposed.
        _previousFrameFence.Complete();
        if (_navAgentDebugContainers.IsCreated)
        {
            _navAgentDebugContainers.Dispose();
        }

        _refInit = false;
    }

    protected override JobHandle OnUpdate(JobHandle inputDeps)
    {
        // Outside the Battle state nothing is scheduled and the incoming dependency passes through
        // unchanged.
        if (BattleController.Instance == null || BattleController.Instance.GameState != GameState.Battle)
        {
            return inputDeps;
        }

        // Creates the queue on the first battle frame, and again on the first battle frame after
        // each stop.
        if (!_refInit)
        {
            InitReferences();
        }

        // All four arrays below come from this one query, so index i in each refers to the same
        // agent. The job treats indices from CollisionMatrix and stored in TargetData as positions
        // in these arrays.
        EntityQuery agentQuery = GetEntityQuery(ComponentType.ReadOnly<CharacterData>(),
                                                       ComponentType.ReadOnly<UnitTransformData>(),
                                                       ComponentType.ReadOnly<UnitCaracData>(),
                                                       ComponentType.ReadOnly<RigidbodyData>(),
                                                       ComponentType.ReadOnly<HealthData>());
        // These TempJob arrays are released by the job's DeallocateOnJobCompletion fields, not in
        // this method.
        NativeArray<Entity> allAgentEntities = agentQuery.ToEntityArray(Allocator.TempJob);
        NativeArray<UnitTransformData> allAgentTransforms = agentQuery.ToComponentDataArray<UnitTransformData>(Allocator.TempJob);
        NativeArray<UnitCaracData> allAgentCaracData = agentQuery.ToComponentDataArray<UnitCaracData>(Allocator.TempJob);
        NativeArray<HealthData> allAgentHealthData = agentQuery.ToComponentDataArray<HealthData>(Allocator.TempJob);

        //Barricade transforms
        EntityQuery barricadeQuery = GetEntityQuery(ComponentType.ReadOnly<BarricadeTransformData>(),
                                                       ComponentType.ReadOnly<HealthData>());
        // Both arrays share query order, and BarricadesMatrix values are read as indices into
        // them.
        NativeArray<BarricadeTransformData> allBarricadeTransforms = barricadeQuery.ToComponentDataArray<BarricadeTransformData>(Allocator.TempJob);
        NativeArray<HealthData> allBarricadesHealthData = barricadeQuery.ToComponentDataArray<HealthData>(Allocator.TempJob);

        var job = new ZombieNavigationJob
        {
            FlowField = PathfindingManager.Instance.FlowField,
            CostField = PathfindingManager.Instance.CostField,
            DeltaTime = Time.deltaTime,
            CollisionMatrix = PathfindingManager.Instance.CollisionMatrix,
            AllAgentEntities = allAgentEntities,
            AllAgentTransforms = allAgentTransforms,
            AllAgentCaracData = allAgentCaracData,
            AllAgentHealthData = allAgentHealthData,
            AllAgentTargetData = GetComponentDataFromEntity<TargetData>(false),
            Time = Time.time,
            GoalPosition = PathfindingManager.Instance.PathfindingGoalPosition,
            BarricadesMatrix = PathfindingManager.Instance.BarricadesMatrix,
            AllBarricadeTransforms = allBarricadeTransforms,
            AllBarricadesHealthData = allBarricadesHealthData,
            NearObstacleField = PathfindingManager.Instance.NearObstacleField,
            NavigationDebugSelectedUnitIndexes = PathfindingManager.Instance.NavigationDebugSelectedUnitIndexes,
            NavAgentDebugContainers = _navAgentDebugContainers.AsParallelWriter(),
            BattleStarted = BattleController.Instance.BattleStarted
        };
        // Runs Execute once per entity that has all six component types in the job signature,
        // after inputDeps completes.
        JobHandle jobHandle = job.Schedule(this, inputDeps);

        _previousFrameFence = jobHandle;

        return _previousFrameFence;
    }

    private void ShowNavDebugGizmos()
    {
        // Drains the queue, drawing lines from one unit above each agent: green for the initial
        // direction, white for the corrected one, and blue for separation and red for collision,
        // the last two only when nonzero.
        while (_navAgentDebugContainers.Count > 0)
        {
            var navAgentDebugContainer = _navAgentDebugContainers.Dequeue();
            float3 agentPos = navAgentDebugContainer.AgentPosition + new float3(0, 1f, 0f) * 1f;
            Debug.DrawLine(agentPos, agentPos + navAgentDebugContainer.InitialDirection * 1f, Color.green);

            Debug.DrawLine(agentPos, agentPos + navAgentDebugContainer.CorrectedDirection * 1f, Color.white);

            if (!navAgentDebugContainer.SeparationDirection.Equals(float3.zero))
                Debug.DrawLine(agentPos, agentPos + navAgentDebugContainer.SeparationDirection * 1f, Color.blue);

            if (!navAgentDebugContainer.CollisionDirection.Equals(float3.zero))
                Debug.DrawLine(agentPos, agentPos + navAgentDebugContainer.CollisionDirection * 1f, Color.red);

        }
    }

    private void InitReferences()
    {
        // Persistent because it lives across frames; OnStopRunning disposes it.
        _navAgentDebugContainers = new NativeQueue<NavAgentDebugContainer>(Allocator.Persistent);
        _refInit = true;
    }
    /// <summary>
    /// Per-agent navigation job. ReadOnly fields are shared by all parallel Execute calls, and each
    /// call writes its own entity's rigidbody, nav and target data.
    /// </summary>
    [BurstCompile]
    public struct ZombieNavigationJob : IJobForEachWithEntity<UnitTransformData, RigidbodyData, UnitCaracData, ZombieData, NavAgentData, HealthData>
    {
        [ReadOnly]
        public float DeltaTime;
        /// <summary>
        /// The flow, cost and near-obstacle grids are indexed by the row-major cell ID from
        /// GetWorldCellIDFromCellIndex; a cost of 255 counts as impassable.
        /// </summary>
        [NativeFixedLength(Consts.NBTOTALCELLSWORLD), ReadOnly]
        public NativeArray<float3> FlowField;
        [NativeFixedLength(Consts.NBTOTALCELLSWORLD), ReadOnly]
        public NativeArray<int> CostField;
        [NativeFixedLength(Consts.NBTOTALCELLSWORLD), ReadOnly]
        public NativeArray<bool> NearObstacleField;
        /// <summary>
        /// Maps a cell ID to the agents in that cell, as positions in the AllAgent arrays.
        /// </summary>
        [ReadOnly]
        public NativeMultiHashMap<int, int> CollisionMatrix;
        /// <summary>
        /// Maps a cell ID to indices into the two barricade arrays.
        /// </summary>
        [ReadOnly]
        public NativeMultiHashMap<int, int> BarricadesMatrix;
        [DeallocateOnJobCompletion, ReadOnly]
        public NativeArray<BarricadeTransformData> AllBarricadeTransforms;
        [DeallocateOnJobCompletion, ReadOnly]
        public NativeArray<HealthData> AllBarricadesHealthData;
        [DeallocateOnJobCompletion, ReadOnly]
        public NativeArray<UnitTransformData> AllAgentTransforms;
        [DeallocateOnJobCompletion, ReadOnly]
        public NativeArray<UnitCaracData> AllAgentCaracData;
        /// <summary>
        /// Parallel random access is allowed because each Execute writes only the entry for its own
        /// entity.
        /// </summary>
        [NativeDisableParallelForRestriction]
        public ComponentDataFromEntity<TargetData> AllAgentTargetData;
        [DeallocateOnJobCompletion, ReadOnly]
        public NativeArray<HealthData> AllAgentHealthData;
        [DeallocateOnJobCompletion, ReadOnly]
        public NativeArray<Entity> AllAgentEntities;
        /// <summary>
        /// Game time in seconds, used for blocking timeouts; DeltaTime drives the one-step
        /// prediction and the velocity smoothing.
        /// </summary>
        [ReadOnly]
        public float Time;
        [ReadOnly]
        public float3 GoalPosition;
        /// <summary>
        /// Passed through for debugging, together with the parallel queue writer below.
        /// </summary>
        [ReadOnly]
        public NativeList<int> NavigationDebugSelectedUnitIndexes;
        [NativeDisableParallelForRestriction]
        public NativeQueue<NavAgentDebugContainer>.ParallelWriter NavAgentDebugContainers;
        [ReadOnly]
        public bool BattleStarted;

        /// <summary>
        /// Builds a desired velocity for one agent from the flow field, lets SteerAgent adjust it
        /// and pick targets, then eases the rigidbody velocity toward it. Dead agents, and every
        /// agent before the battle starts, leave all components untouched.
        /// </summary>
        public void Execute(Entity entity, int index, [ReadOnly] ref UnitTransformData unitTransformData, ref RigidbodyData rigidbodyData, [ReadOnly] ref UnitCaracData unitCaracData, [ReadOnly] ref ZombieData zombieData, ref NavAgentData navAgentData, [ReadOnly] ref HealthData healthData)
        {
            //Death
            if (!BattleStarted || healthData.HealthValue <= 0)
            {
                return;
            }

            bool forceStop = false;
            TargetData targetData = AllAgentTargetData[entity];
            // Filled through SteerAgent's forceStop parameter when a target is in range; it makes
            // the velocity drop to zero at once instead of easing.
            bool attacking = false;

            //Check if can move
            if (!unitTransformData.CurrentAnimIsLoopOrAnimEnded)
            {
                navAgentData.NavBlocked = true;
            }
            else
            {
                if (navAgentData.NavBlocked)
                {
                    // Unblocks 1 second after the last block, or 2 seconds after it when that
                    // block had more than 5 predicted collisions. For example, an agent blocked at
                    // 10.0 with 6 collisions stays blocked until Time passes 12.0.
                    if (Time - navAgentData.LastTimeBlocked > (navAgentData.NbCollisionsLastBlock > 5 ? 2f : 1f))
                    {
                        navAgentData.NavBlocked = false;
                    }
                }

                //Check if the unit should attack
                int targetIndex = targetData.TargetEntityIndex;
                // An index of -1 means no target. Validity checks health only, not distance. A
                // living target keeps the agent halted; a dead one is cleared and written back so
                // a later SteerAgent call can choose another.
                if (targetIndex > -1)
                {
                    if (IsTargetValid(targetIndex, unitTransformData, unitCaracData, targetData.IsBarricade))
                    {
                        //Stop moving
                        navAgentData.NavBlocked = true;
                    }
                    else
                    {
                        //Reset target
                        targetData.TargetEntityIndex = -1;
                        AllAgentTargetData[entity] = targetData;
                    }
                }
            }

            // -1 means the position is off the grid; such agents, and blocked agents, get a zero
            // desired velocity.
            int baseCellID = GetWorldCellIDFromWorldPosition(unitTransformData.Position);
            float3 correctedVelocity = rigidbodyData.Velocity;
            if (!navAgentData.NavBlocked && baseCellID > -1 && baseCellID < Consts.NBTOTALCELLSWORLD)
            {
                // Next to obstacles the agent follows the cell's flow vector alone. In open cells
                // it blends the unit direction to the goal with the flow: for example, (1,0,0)
                // plus (0,0,1) gives (0.707,0,0.707) times NavMaxSpeed.
                bool nearObstacle = NearObstacleField[baseCellID];
                if (nearObstacle)
                {
                    float3 cellFlow = FlowField[baseCellID];
                    correctedVelocity = cellFlow * unitCaracData.NavMaxSpeed;
                }
                else
                {
                    correctedVelocity = math.normalizesafe(math.normalizesafe(GoalPosition - unitTransformData.Position) + FlowField[baseCellID]) * unitCaracData.NavMaxSpeed;
                }

                if (!forceStop)
                {
                    //Use correctedVelocity in input to steer agent
                    correctedVelocity = SteerAgent(
                        unitTransformData.Position,
                        correctedVelocity,
                        DeltaTime,
                        unitCaracData,
                        entity,
                        ref navAgentData,
                        out int foundTargetIndex,
                        out bool foundTargetIsBarricade,
                        nearObstacle,
                        index,
                        baseCellID,
                        ref attacking);

                    //Unit has found a target to hit
                    if (foundTargetIndex > -1)
                    {
                        // Caches the target's position as found this frame, read from the array
                        // that the index points into.
                        targetData.TargetEntityIndex = foundTargetIndex;
                        targetData.IsBarricade = foundTargetIsBarricade;
                        if (foundTargetIsBarricade)
                        {
                            targetData.TargetPosition = AllBarricadeTransforms[foundTargetIndex].CenterPosition;
                        }
                        else
                        {
                            targetData.TargetPosition = AllAgentTransforms[foundTargetIndex].Position;
                        }
                        AllAgentTargetData[entity] = targetData;
                    }
                }
            }
            else
            {
                correctedVelocity = float3.zero;
            }

            // Saved after all changes this frame, so next frame's SteerAgent knows whether this
            // frame ended blocked; that decides whether blocked time keeps accumulating.
            navAgentData.NavBlockedLastFrame = navAgentData.NavBlocked;
            if (!navAgentData.NavBlocked)
            {
                navAgentData.TimeBlockedContinous = 0;
            }

            // With DeltaTime 0.02 the lerp factor is 0.04, so each frame closes 4% of the gap to
            // the desired velocity; an attacking agent stops at once.
            if (!attacking)
            {
                rigidbodyData.Velocity = math.lerp(rigidbodyData.Velocity, correctedVelocity, 2f * DeltaTime);
            }
            else
            {
                rigidbodyData.Velocity = float3.zero;
            }
        }

        /// <summary>
        /// A target stays valid while its HealthValue is above zero, wherever it is.
        /// </summary>
        private bool IsTargetValid(int targetEntityIndex, UnitTransformData attackerTransform, UnitCaracData attackerCarac, bool isBarricade)
        {
            if (isBarricade)
            {
                return IsBarricadeTargetValid(targetEntityIndex, attackerTransform, attackerCarac);
            }
            else
            {
                return IsHumanTargetValid(targetEntityIndex, attackerTransform, attackerCarac);
            }
        }

        private bool IsHumanTargetValid(int targetEntityIndex, UnitTransformData attackerTransform, UnitCaracData attackerCarac)
        {
            if (AllAgentHealthData[targetEntityIndex].HealthValue <= 0)
            {
                return false;
            }

            return true;
        }

        private bool IsBarricadeTargetValid(int targetEntityIndex, UnitTransformData attackerTransform, UnitCaracData attackerCarac)
        {
            if (AllBarricadesHealthData[targetEntityIndex].HealthValue <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gap between the two collision circles, negative when they overlap. For example, centers
        /// 3 apart with radii 0.5 and 1 give 1.5.
        /// </summary>
        private float GetHumanAttackDistance(float3 targetPosition, float targetCollisionRadius, float3 attackerPosition, float attackerCollisionRadius)
        {
            return math.distance(targetPosition, attackerPosition) - targetCollisionRadius - attackerCollisionRadius;
        }

        /// <summary>
        /// Marches from the attacker's edge toward the barricade center in 0.1 steps, up to
        /// attackerRange, until a sample falls inside the barricade rectangle. The returned step
        /// has already advanced once past that sample, so a hit on the first sample returns 0.1. No
        /// hit within range returns float.MaxValue, which the caller's range check rejects.
        /// </summary>
        private float GetBarricadeAttackDistance(BarricadeTransformData barricadeTransformData, float3 attackerPosition, float attackerCollisionRadius, float attackerRange)
        {
            float3 barricadeToAttacker = math.normalizesafe(barricadeTransformData.CenterPosition - attackerPosition);
            float3 startPos = attackerPosition + barricadeToAttacker * attackerCollisionRadius;

            float stepSize = 0.1f;
            float currentStep = 0;

            bool rectFound = false;
            float3 currentPoint = startPos;
            while (!rectFound && currentStep <= attackerRange)
            {
                currentPoint = startPos + barricadeToAttacker * currentStep;
                rectFound = RectContainsPoint(
                    currentPoint,
                    barricadeTransformData.CenterPosition,
                    barricadeTransformData.CollisionRadiusX,
                    barricadeTransformData.CollisionRadiusZ,
                    barricadeTransformData.Forward,
                    barricadeTransformData.Right
                    );
                currentStep += stepSize;
            }

            if (!rectFound)
            {
                return float.MaxValue;
            }

            return currentStep;
        }

        /// <summary>
        /// Corners are built from the center and the half extents along XDir and ZDir. The point
        /// counts as inside when it lies on the inner side of all four edges. The comparisons are
        /// strict, so a point exactly on an edge counts as outside.
        /// </summary>
        bool RectContainsPoint(float3 point, float3 rectCenter, float rectXRadius, float rectZRadius, float3 ZDir, float3 XDir)
        {
            //  A --- B
            //  |     |
            //  D --- C
            float3 A = rectCenter - XDir * rectXRadius - ZDir * rectZRadius;
            float3 B = A + ZDir * rectZRadius * 2f;
            float3 C = B + XDir * rectXRadius * 2f;
            float3 D = C - ZDir * rectZRadius * 2f;
            //  Check to find if the p falls between the AP-AD, then AP-AB
            return math.dot(point - A, B - A) > 0f && math.dot(point - B, C - B) > 0f &&
                math.dot(point - C, D - C) > 0f && math.dot(point - D, A - D) > 0f;
        }

        //Intelligent steering!!
        private float3 SteerAgent(
            float3 currentPosition,
            float3 baseVelocity,
            float deltaTime,
            UnitCaracData agentCarac,
            Entity agentEntity,
            ref NavAgentData navAgentData,
            out int foundTargetIndex,
            out bool foundTargetIsBarricade,
            bool isNearObstacle,
            int agentIndex,
            int baseCellID,
            ref bool forceStop
            )
        {
            // Scans cells around the agent for humans and barricades in attack range and for
            // zombie neighbours, then returns a velocity. The result is zero, with the agent
            // marked blocked, when a target is in range or when avoidance in open ground would
            // reverse it. Otherwise it is the base velocity bent away from neighbours.
            float3 baseVelocityDir = math.normalize(baseVelocity);
            int colliderInAttackRange = -1;
            float closestHumanCollisionDistance = float.MaxValue;
            int barricadeInAttackRange = -1;
            float closestBarricadeDistance = float.MaxValue;

            float3 collisionsDirection = float3.zero;
            float3 collisionsToAvoidDirection = float3.zero;
            int nbCollisions = 0;
            bool hasCollisions = false;
            bool hasCollisionsTooClose = false;

            int nbCellsWorldTotal = Consts.NBTOTALCELLSWORLD;

            //Cell range to check based on the neighbour radius
            int cellRangeCheck = (int)math.ceil(agentCarac.NavNeighbourRadius);
            int subMatrixSize = cellRangeCheck * 2 + 1;

            //Collisions and targets
            int2 startCellIndex = GetWorldCellIndexFromWorldPosition(currentPosition) - new int2(cellRangeCheck, cellRangeCheck);
            for (int x = startCellIndex.x; x <= startCellIndex.x + subMatrixSize; x++)
            {
                for (int y = startCellIndex.y; y <= startCellIndex.y + subMatrixSize; y++)
                {
                    int cellID = GetWorldCellIDFromCellIndex(x, y);
                    // Cells off the grid come back as -1 and are skipped.
                    if (cellID > -1 && cellID < nbCellsWorldTotal)
                    {
                        //Check barricades
                        if (BarricadesMatrix.TryGetFirstValue(cellID, out int barricadeNeighbourIndex,
                        out NativeMultiHashMapIterator<int> barricadeIt))
                        {
                            //Get the closest collider
                            do
                            {
                                // Keeps, among barricades closer than AttackRange, the one with
                                // the smallest marching distance. A barricade listed in several
                                // cells is measured again for each cell, but it replaces the best
                                // only with a strictly smaller distance.
                                float tmpNeighbourDistance = GetBarricadeAttackDistance(AllBarricadeTransforms[barricadeNeighbourIndex],
                                    currentPosition,
                                    agentCarac.CollisionRadius,
                                    agentCarac.AttackRange);

                                if (tmpNeighbourDistance < agentCarac.AttackRange)
                                {
                                    if (tmpNeighbourDistance < closestBarricadeDistance)
                                    {
                                        closestBarricadeDistance = tmpNeighbourDistance;
                                        barricadeInAttackRange = barricadeNeighbourIndex;
                                    }
                                }

                            }
                            while (BarricadesMatrix.TryGetNextValue(out barricadeNeighbourIndex, ref barricadeIt));

                        }

                        if (CollisionMatrix.TryGetFirstValue(cellID, out int neighbourIndex, out NativeMultiHashMapIterator<int> it))
                        {
                            do
                            {
                                // Inside a do-while, continue jumps to the TryGetNextValue
                                // condition, so skipping the agent itself still advances the
                                // iterator.
                                if (AllAgentEntities[neighbourIndex].Equals(agentEntity))
                                {
                                    continue;
                                }

                                var tmpNeighbourTransformData = AllAgentTransforms[neighbourIndex];
                                var tmpNeighbourCaracData = AllAgentCaracData[neighbourIndex];
                                // Humans count only as targets, never as something to steer
                                // around. Zombies push only when their centers lie within
                                // NavNeighbourRadius.
                                if (!tmpNeighbourCaracData.IsZombie)
                                {
                                    //HUMAN COLLISIONS

                                    float tmpNeighbourDistance = GetHumanAttackDistance(tmpNeighbourTransformData.Position, tmpNeighbourCaracData.CollisionRadius, currentPosition, agentCarac.CollisionRadius);

                                    if (tmpNeighbourDistance < agentCarac.AttackRange)
                                    {
                                        if (tmpNeighbourDistance < closestHumanCollisionDistance)
                                        {
                                            closestHumanCollisionDistance = tmpNeighbourDistance;
                                            colliderInAttackRange = neighbourIndex;
                                        }
                                    }
                                }
                                else if (math.distance(tmpNeighbourTransformData.Position, currentPosition) < agentCarac.NavNeighbourRadius)
                                {
                                    //ZOMBIE COLLISIONS

                                    float3 currentPositionToNeighbour = currentPosition - tmpNeighbourTransformData.Position;
                                    float3 currentPositionToNeighbourDir = math.normalizesafe(currentPositionToNeighbour);
                                    float currentPositionToNeighbourDistance = math.length(currentPositionToNeighbour);

                                    // The push grows as the neighbour gets closer: radius 2 at
                                    // distance 0.5 gives a multiplier of 4, and at distance 2 it
                                    // gives 1.
                                    float negativeEffectMultiplier = agentCarac.NavNeighbourRadius / currentPositionToNeighbourDistance;
                                    float3 negativeCollisionDir = currentPositionToNeighbourDir * negativeEffectMultiplier;

                                    hasCollisions = true;
                                    collisionsDirection += negativeCollisionDir;

                                    // Predicts this agent's position one step ahead from the base
                                    // velocity. If that position overlaps the neighbour's
                                    // collision circle, the push also goes into the urgent
                                    // avoidance sum and counts as a collision.
                                    float distNeighbourMin = agentCarac.CollisionRadius + tmpNeighbourCaracData.CollisionRadius;
                                    float predictedCollisionDist = math.distance(currentPosition + (baseVelocity * deltaTime), tmpNeighbourTransformData.Position);
                                    if (predictedCollisionDist <= distNeighbourMin)
                                    {
                                        hasCollisionsTooClose = true;
                                        collisionsToAvoidDirection += negativeCollisionDir;
                                        nbCollisions++;
                                    }
                                }
                            } while (CollisionMatrix.TryGetNextValue(out neighbourIndex, ref it));
                        }
                    }
                }
            }

            //Use barricades and colliders to modify correctedVelocity
            bool collisionsOrBarricade = false;
            float3 finalVelocity = baseVelocity;

            // A human in range wins over any barricade, and either one stops the agent further
            // down.
            if (colliderInAttackRange > -1)
            {
                foundTargetIndex = colliderInAttackRange;
                foundTargetIsBarricade = false;

                collisionsOrBarricade = true;
            }
            else if (barricadeInAttackRange > -1)
            {
                foundTargetIndex = barricadeInAttackRange;
                foundTargetIsBarricade = true;

                collisionsOrBarricade = true;
            }
            else 
            { 
                foundTargetIndex = -1;
                foundTargetIsBarricade = false;
                float3 collisionsToAvoidDirectionNorm = math.normalizesafe(collisionsToAvoidDirection);
                float3 collisionsDirectionNorm = math.normalizesafe(collisionsDirection);
                // If the urgent avoidance points against the desired direction (a dot product
                // below -0.25, an angle above about 104 degrees), the general push is used
                // instead. Otherwise the agent moves along the urgent avoidance at full speed.
                if (hasCollisionsTooClose)
                {
                    if (math.dot(baseVelocityDir, collisionsToAvoidDirectionNorm) < -0.25)
                    {
                        finalVelocity = collisionsDirectionNorm * agentCarac.NavMaxSpeed;
                    }
                    else
                    {
                        finalVelocity = collisionsToAvoidDirectionNorm * agentCarac.NavMaxSpeed;
                    }
                }
                else if (hasCollisions)
                {
                    // Only non-overlapping neighbours remain, so the unit push is added to the
                    // desired direction. For example, forward (1,0,0) and push (0,0,1) turn the
                    // agent 45 degrees.
                    finalVelocity = math.normalizesafe(baseVelocityDir + collisionsDirectionNorm) * agentCarac.NavMaxSpeed;
                }
            }

            if (hasCollisions || hasCollisionsTooClose)
            {
                float3 finalVelocityDir = math.normalizesafe(finalVelocity);
                bool reverseBasedOnCollisions = math.dot(baseVelocityDir, finalVelocityDir) < -0.25;

                // Near obstacles, an avoidance direction whose look-ahead reaches a blocked or
                // off-grid cell is dropped in favour of the base velocity. A reversing direction
                // is first averaged with the desired one and kept only if that blend is clear. In
                // open ground a reversal blocks the agent instead.
                if (isNearObstacle)
                {
                    //No positive avoidance if the ray hits an obstacle
                    if (IsDirectionGoingToObstacle(currentPosition, finalVelocityDir, nbCellsWorldTotal, agentCarac.CollisionRadius, finalVelocity, deltaTime))
                    {
                        finalVelocity = baseVelocity;
                    }
                    else if(reverseBasedOnCollisions)
                    {
                        //Unless the finalVelocity is toward a wall
                        //In which case finalVelocity is modified to include a positive direction
                        finalVelocityDir = math.normalizesafe(baseVelocityDir + finalVelocityDir);
                        if(IsDirectionGoingToObstacle(currentPosition, finalVelocityDir, nbCellsWorldTotal, agentCarac.CollisionRadius, finalVelocity, deltaTime))
                        {
                            finalVelocity = baseVelocity;
                        }
                        else
                        {
                            finalVelocity = finalVelocityDir * agentCarac.NavMaxSpeed;
                        }
                    }
                }
                else if(reverseBasedOnCollisions)
                {
                    collisionsOrBarricade = true;
                }
            }

            if (collisionsOrBarricade)
            {
                // Blocked time grows by the gap since the last block only if the previous frame
                // also ended blocked; for example, blocks at 5.0 and 5.1 add 0.1. The collision
                // count stored here chooses the 1 or 2 second unblock delay in Execute.
                finalVelocity = float3.zero;

                //Force stop
                if (foundTargetIndex > -1)
                {
                    forceStop = true;
                }

                if (navAgentData.NavBlockedLastFrame)
                {
                    navAgentData.TimeBlockedContinous += (Time - navAgentData.LastTimeBlocked);
                }

                navAgentData.NavBlocked = true;
                navAgentData.NbCollisionsLastBlock = nbCollisions;
                navAgentData.LastTimeBlocked = Time;
            }

            return finalVelocity;
        }

        /// <summary>
        /// Samples points along the direction every 0.1, from the agent's edge out to one unit
        /// beyond it. Leaving the grid or reaching a cell of cost 255 counts as hitting an
        /// obstacle.
        /// </summary>
        private bool IsDirectionGoingToObstacle(float3 currentPosition, float3 direction, int nbCellsWorldTotal, float agentCollisionRadius, float3 correctedVelocity, float deltaTime)
        {
            bool isNextCellInObstacle = false;
            //1 unit more to look ahead and compare with current costfield
            var raycastDistance = agentCollisionRadius + 1;
            float rayDistance = agentCollisionRadius;
            float rayCastStep = 0.1f;
            while (!isNextCellInObstacle && rayDistance <= raycastDistance)
            {
                float3 dirTest = currentPosition + (direction * rayDistance);
                int cellID = GetWorldCellIDFromWorldPosition(dirTest);

                isNextCellInObstacle = cellID < 0 || cellID >= nbCellsWorldTotal
                 || CostField[cellID] == 255;
                rayDistance += rayCastStep;
            }

            return isNextCellInObstacle;
        }

        private int GetWorldCellIDFromWorldPosition(float3 worldPosition)
        {
            int2 worldCellsPosition = GetWorldCellIndexFromWorldPosition(worldPosition);
            return GetWorldCellIDFromCellIndex(worldCellsPosition.x, worldCellsPosition.y);
        }

        private int2 GetWorldCellIndexFromWorldPosition(float3 worldPosition)
        {
            // The int cast truncates toward zero, so positions between -CELL_SIDE_SIZE and
            // CELL_SIDE_SIZE, both exclusive, all map to index 0.
            int x = (int)(worldPosition.x / Consts.CELL_SIDE_SIZE);
            int z = (int)(worldPosition.z / Consts.CELL_SIDE_SIZE);

            return new int2(x, z);
        }

        private int GetWorldCellIDFromCellIndex(int cellIndexX, int cellIndexZ)
        {
            // The ID is row-major, with -1 for indices off the grid. With WorldCellAmountX of 100,
            // cell (3, 2) becomes 203.
            if (cellIndexX < 0 || cellIndexX > CellHelpers.WorldCellAmountX - 1 || cellIndexZ < 0 || cellIndexZ > CellHelpers.WorldCellAmountZ - 1)
            {
                return -1;
            }

            return cellIndexZ * CellHelpers.WorldCellAmountX + cellIndexX;
        }

        private float3 GetWorldPositionFromWorldCellID(int cellID)
        {
            int2 worldIndex = GetWorldIndexFromWorldCellID(cellID);
            return GetWorldPositionFromWorldCellIndex(worldIndex.x, worldIndex.y);
        }

        private int2 GetWorldIndexFromWorldCellID(int cellID)
        {
            // Reverses the row-major ID: with 100 cells per row, 203 gives (3, 2).
            int x = cellID % CellHelpers.WorldCellAmountX;
            int z = cellID / CellHelpers.WorldCellAmountX;

            return new int2(x, z);
        }

        private float3 GetWorldPositionFromWorldCellIndex(int xIndex, int zIndex)
        {
            // Returns the cell's center at height 0.
            float x = xIndex * Consts.CELL_SIDE_SIZE + (Consts.CELL_SIDE_SIZE / 2);
            float z = zIndex * Consts.CELL_SIDE_SIZE + (Consts.CELL_SIDE_SIZE / 2);

            return new float3(x, 0, z);
        }
    }
}
