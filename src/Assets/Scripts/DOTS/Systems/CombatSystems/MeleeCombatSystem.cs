using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

/// <summary>
/// This system plays a big role in how the game works. It's main purpose is to make a player/zombie character deal Melee damage after completing the AttackHit Animation.
/// A zombie character will damage only its direct target. A player can target multiple characters because of its wider "attack range".
/// Zombies can also damage barricades.
/// This system will also play related sounds and spawn related particle fx.
/// </summary>
[UpdateInGroup(typeof(SimulationSystemGroup))]
[UpdateAfter(typeof(HumanTargetSystem))]
[UpdateBefore(typeof(DeathSystem))]
public class MeleeCombatSystem : JobComponentSystem
{
    /// <summary>
    /// The queues are created lazily on the first update and disposed in OnStopRunning. This flag
    /// is reset there so they are recreated when the system runs again.
    /// </summary>
    private bool _refInit = false;
    private JobHandle _previousFrameFence;
    private NativeQueue<ParticleSpawnData> _meleeHitsToSpawn;
    private NativeQueue<Sound3D> _soundsToPlay;

    protected override void OnStopRunning()
    {
        base.OnStopRunning();
        _previousFrameFence.Complete();

        if (_meleeHitsToSpawn.IsCreated)
        {
            _meleeHitsToSpawn.Dispose();
        }
        if (_soundsToPlay.IsCreated)
        {
            _soundsToPlay.Dispose();
        }
        _refInit = false;
    }

    protected override JobHandle OnUpdate(JobHandle inputDeps)
    {
        //Initialisation
        if (!_refInit)
        {
            // This runs before the game state check, so the queues exist on every frame the system
            // updates, even when no job is scheduled.
            InitReferences();
        }

        //Do not run if GameState is not Battle
        if (BattleController.Instance == null || BattleController.Instance.GameState != GameState.Battle)
        { return inputDeps; }

        //Do not run if no instance of ParticleManager or PathfindingManager or if the collision matrix was not initialized
        if (ParticleManager.Instance == null
            || PathfindingManager.Instance == null
            || !PathfindingManager.Instance.CollisionMatrix.IsCreated)
        { return inputDeps; }

        // The previous frame's job writes into both queues through parallel writers, so it must
        // finish before the main thread drains them. Effects therefore appear one frame after the
        // hit that queued them.
        _previousFrameFence.Complete();
        SpawnParticles();
        PlaySounds();

        //Get all entities with mesh instance renderer, character data, unit transform data and unit caracteristics data
        EntityQuery entityQuery = GetEntityQuery(ComponentType.ReadOnly<CharacterData>(), ComponentType.ReadOnly<UnitTransformData>(), ComponentType.ReadOnly<UnitCaracData>());
        // The job indexes these arrays with TargetEntityIndex and with the collision matrix
        // values. They must keep the same ordering those indices were built from.
        // DeallocateOnJobCompletion frees them.
        NativeArray<Entity> allAgentEntities = entityQuery.ToEntityArray(Allocator.TempJob);
        NativeArray<UnitTransformData> allAgentTransforms = entityQuery.ToComponentDataArray<UnitTransformData>(Allocator.TempJob);
        NativeArray<UnitCaracData> allAgentCaracData = entityQuery.ToComponentDataArray<UnitCaracData>(Allocator.TempJob);

        EntityQuery entityQuery2 = GetEntityQuery(ComponentType.ReadOnly<BarricadeTransformData>(), ComponentType.ReadOnly<HealthData>());
        // Barricade targets index this array instead of the agent arrays.
        NativeArray<Entity> allBarricadeEntities = entityQuery2.ToEntityArray(Allocator.TempJob);

        var job = new MeleeCombatJob()
        {
            Time = Time.time,
            ParticlesToSpawn = _meleeHitsToSpawn.AsParallelWriter(),
            CameraForward = Camera.main.transform.forward,
            CameraPosition = Camera.main.transform.position,
            HealthData = GetComponentDataFromEntity<HealthData>(),
            AllAgentEntities = allAgentEntities,
            AllBarricadesEntities = allBarricadeEntities,
            CollisionMatrix = PathfindingManager.Instance.CollisionMatrix,
            AllAgentTransforms = allAgentTransforms,
            AllAgentCaracData = allAgentCaracData,
            BattleStarted = BattleController.Instance.BattleStarted,
            TargetDamageBuffers = GetBufferFromEntity<TargetDamageBufferElement>(),
            SoundsToPlay = _soundsToPlay.AsParallelWriter()
        };

        // The job writes the health of arbitrary target entities, not only its own. Running it on
        // a single thread keeps those read-modify-write steps from interleaving.
        _previousFrameFence = job.ScheduleSingle(this, inputDeps);

        return _previousFrameFence;
    }

    /// <summary>
    /// Spawn particles using the native queue _meleeHitsToSpawn in the ParticleManager
    /// </summary>
    private void SpawnParticles()
    {
        // Drains every queued entry. The stored int is cast back to ParticleFXType.
        while (_meleeHitsToSpawn.Count > 0)
        {
            var particleSpawnData = _meleeHitsToSpawn.Dequeue();

            ParticleManager.Instance.InstantiateParticleFX((ParticleFXType)particleSpawnData.ParticleType, particleSpawnData.Position, particleSpawnData.Forward, 0f);
        }
    }

    /// <summary>
    /// Play a specified sound from the FMODManager using the native queue _soundsToPlay
    /// </summary>
    private void PlaySounds()
    {
        while (_soundsToPlay.Count > 0)
        {
            // Hands each queued sound to the FMODManager list, leaving the native queue empty.
            FMODManager.Instance.SoundsToPlay.Add(_soundsToPlay.Dequeue());
        }
    }

    private void InitReferences()
    {
        // Persistent allocation, because the queues live across frames until OnStopRunning.
        _meleeHitsToSpawn = new NativeQueue<ParticleSpawnData>(Allocator.Persistent);
        _soundsToPlay = new NativeQueue<Sound3D>(Allocator.Persistent);
        _refInit = true;
    }

    /// <summary>
    /// This job deals damage to the target entity during its AttackHit Animation according to its caracteristics.
    /// </summary>
    [BurstCompile]
    public struct MeleeCombatJob : IJobForEachWithEntity<UnitTransformData, TargetData, UnitCaracData, MeleeData, AnimTriggerData, AnimEventTriggerData>
    {
        [ReadOnly]
        public float Time;

        /// <summary>
        /// These are written to, so they are not marked ReadOnly.
        /// </summary>
        public NativeQueue<ParticleSpawnData>.ParallelWriter ParticlesToSpawn;
        public NativeQueue<Sound3D>.ParallelWriter SoundsToPlay;

        [ReadOnly]
        public float3 CameraPosition;

        [ReadOnly]
        public float3 CameraForward;
        
        /// <summary>
        /// Read for the entity being processed and written for its targets. The attribute allows
        /// writes to entities other than the current one.
        /// </summary>
        [NativeDisableParallelForRestriction]
        public ComponentDataFromEntity<HealthData> HealthData;

        [ReadOnly][DeallocateOnJobCompletion]
        public NativeArray<Entity> AllAgentEntities;

        [ReadOnly][DeallocateOnJobCompletion]
        public NativeArray<Entity> AllBarricadesEntities;
        
        [ReadOnly]
        public NativeMultiHashMap<int, int> CollisionMatrix;
        
        [ReadOnly][DeallocateOnJobCompletion]
        public NativeArray<UnitTransformData> AllAgentTransforms;
        
        [ReadOnly][DeallocateOnJobCompletion]
        public NativeArray<UnitCaracData> AllAgentCaracData;

        [ReadOnly]
        public bool BattleStarted;

        /// <summary>
        /// Scratch list of hit candidates, stored per attacker.
        /// </summary>
        [NativeDisableParallelForRestriction]
        public BufferFromEntity<TargetDamageBufferElement> TargetDamageBuffers;

        /// <summary>
        /// Consumes an attack-hit event to apply damage, then decides whether to start a new attack
        /// animation. Both steps require a target index above -1.
        /// </summary>
        public void Execute(Entity entity, int index, [ReadOnly] ref UnitTransformData unitTransformData, [ReadOnly] ref TargetData targetData, [ReadOnly] ref UnitCaracData unitCaracData, ref MeleeData meleeData, ref AnimTriggerData animTriggerData, ref AnimEventTriggerData animEventTriggerData)
        {
            //Do not run if battle is not started
            if (!BattleStarted)
            { return; }

            //Do not run if this entity is already dead
            if (HealthData[entity].HealthValue <= 0)
            { return; }

            //Damage is given by the animation event functions in the unit animator
            if (animEventTriggerData.AttackHitTriggered)
            {
                // The event is consumed before the target check, so a hit with no target is
                // dropped rather than kept for later.
                animEventTriggerData.AttackHitTriggered = false; //Disable raised flag

                if (targetData.TargetEntityIndex > -1)
                {
                    if (unitCaracData.IsZombie)
                    {    
                        //A zombie will give all of his attack value to his current target which can be a barricade
                        var targetEntity = targetData.IsBarricade ? AllBarricadesEntities[targetData.TargetEntityIndex] : AllAgentEntities[targetData.TargetEntityIndex];
                        // Barricades have no entry in AllAgentTransforms, so a default transform
                        // stands in. Its Forward is only read when the target is not a barricade.
                        var targetTransform = targetData.IsBarricade ? new UnitTransformData() : AllAgentTransforms[targetData.TargetEntityIndex];

                        var targetHealthData = HealthData[targetEntity];
                        // Zombies apply the full AttackDamage rather than DamageLeft, so health
                        // can go below zero. TimeOfDeath is stamped on every hit, not only the
                        // killing one.
                        targetHealthData.HealthValue -= unitCaracData.AttackDamage;
                        targetHealthData.TimeOfDeath = Time;
                        // A barricade falls away from the attacker. An agent uses its own forward
                        // direction.
                        targetHealthData.DeathDirection = targetData.IsBarricade ? -unitTransformData.Forward : targetTransform.Forward;
                        HealthData[targetEntity] = targetHealthData;

                        //Play sounds and spawn particles only if the entity was in camera range
                        var directionToHit = unitTransformData.Position + new float3(0f, 1f, 0f) * unitCaracData.MeleeHitYOffset + unitTransformData.Forward * (unitCaracData.CollisionRadius + unitCaracData.AttackRange) - CameraPosition;
                        directionToHit = math.normalizesafe(directionToHit);
                        // The hit point lies MeleeHitYOffset up and CollisionRadius + AttackRange
                        // ahead, e.g. 0.5 + 1 gives 1.5 units in front. A dot above 0.45 keeps it
                        // within about 63 degrees of the camera's view direction, and it must also
                        // be closer than 30 units.
                        if (math.dot(CameraForward, directionToHit) > 0.45f
                            && math.distance(CameraPosition, unitTransformData.Position + new float3(0f, 1f, 0f) * unitCaracData.MeleeHitYOffset + unitTransformData.Forward * (unitCaracData.CollisionRadius + unitCaracData.AttackRange)) < 30f)
                        {
                            ParticlesToSpawn.Enqueue(new ParticleSpawnData() //Add data for particle spawning (will be spawned using the managed ParticleManager)
                            { ParticleType = targetData.IsBarricade ? unitCaracData.HitWallParticleType : unitCaracData.HitParticleType, Position = unitTransformData.Position + new float3(0f, 1f, 0f) * unitCaracData.MeleeHitYOffset + unitTransformData.Forward * (unitCaracData.CollisionRadius + unitCaracData.AttackRange), Forward = -unitTransformData.Forward });
                        }

                        // The sound check ignores the view cone and uses a tighter 15-unit radius
                        // around the attacker itself.
                        if (math.distance(unitTransformData.Position, CameraPosition) < 15f)
                        {
                            SoundsToPlay.Enqueue(new Sound3D() { SoundType = (int)E_SoundType.MeleeHit, WorldPosition = unitTransformData.Position, UnitType = unitTransformData.UnitType });
                        }
                    }
                    else
                    { 
                        //A player will give damage to all targets in its "attack range". 
                        //First, we need to find all possible targets using the collision matrix. 

                        //Find world cell the agent belongs to using its world position
                        int worldCollisionCellID = GetWorldCellIDFromWorldPosition(unitTransformData.Position);

                        //Access targetsBuffer
                        DynamicBuffer<TargetDamageBufferElement> targetsBuffer = TargetDamageBuffers[entity];
                        // Leftover entries from the previous attack would otherwise be damaged
                        // again.
                        targetsBuffer.Clear(); //Clear the buffer before adding all targets

                        //Max ID possible for a world cell
                        int numberOfPossibleCellIDs = Consts.NBTOTALCELLSWORLD;

                        //We want to check only collision cell IDs within the attackers' attack radius
                        float attackCollisionRadius = unitCaracData.CollisionRadius + unitCaracData.AttackRange;
                        // The radius is rounded up and used directly as a cell offset. For
                        // example, 0.5 + 1.2 = 1.7 gives an offset of 2 and a diameter of 5. Both
                        // loop bounds are inclusive, so each axis visits diameter + 1 cells, 6 x 6
                        // in that example.
                        int roundedAttackerCaracRadius = (int)math.ceil(attackCollisionRadius);
                        int attackCollisionDiameter = roundedAttackerCaracRadius * 2 + 1;

                        //We want to start our search from bottom left
                        int2 bottomLeftCellIndex = GetWorldCellIndexFromWorldPosition(unitTransformData.Position) - new int2(roundedAttackerCaracRadius, roundedAttackerCaracRadius);
                        //Go through each index within attack collision radius and get its world cell ID
                        for (int i = bottomLeftCellIndex.x; i <= bottomLeftCellIndex.x + attackCollisionDiameter; i++)
                        {
                            for (int j = bottomLeftCellIndex.y; j <= bottomLeftCellIndex.y + attackCollisionDiameter; j++)
                            {
                                // Indices outside the grid return -1, which the range check below
                                // discards.
                                int worldCellID = GetWorldCellIDFromCellIndex(i, j);

                                //Only retain cells in range
                                if (worldCellID > -1
                                    && worldCellID < numberOfPossibleCellIDs)
                                {
                                    //Get all agents that the matrix assigns to that world cell
                                    if (CollisionMatrix.TryGetFirstValue(worldCellID, out int agentIndex, out var iterator))
                                    {
                                        // Matrix values are indices into the AllAgent arrays. The
                                        // first entry for the cell comes from TryGetFirstValue and
                                        // the rest from TryGetNextValue.
                                        var targetCaracData = AllAgentCaracData[agentIndex];

                                        //Attacker can hits zombies only
                                        if (targetCaracData.IsZombie)
                                        {
                                            var targetTransformData = AllAgentTransforms[agentIndex];
                                            // Players only hit zombies. The range includes the
                                            // target's collision radius, so touching the body's
                                            // edge counts.
                                            if (IsInSemiCircleRange(unitTransformData.Position, unitTransformData.Forward, targetTransformData.Position, unitCaracData.CollisionRadius + unitCaracData.AttackRange + targetCaracData.CollisionRadius))
                                            {
                                                targetsBuffer.Add(agentIndex);
                                            }
                                        }

                                        //We calculate ourselves distance here instead of relying on ECS ISearchAlgorithm for more efficiency
                                        while (CollisionMatrix.TryGetNextValue(out int next, ref iterator))
                                        {
                                            targetCaracData = AllAgentCaracData[next];

                                            if (targetCaracData.IsZombie)
                                            {
                                                var targetTransformData = AllAgentTransforms[next];

                                                if (IsInSemiCircleRange(unitTransformData.Position, unitTransformData.Forward, targetTransformData.Position, unitCaracData.CollisionRadius + unitCaracData.AttackRange + targetCaracData.CollisionRadius))
                                                {
                                                    targetsBuffer.Add(next);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Damage and the sound only happen when at least one zombie passed the
                        // range and facing tests.
                        if (targetsBuffer.Length > 0)
                        {
                            // Ordering is by distance to the current target, so the damage pool
                            // spreads outward from it.
                            GiveDamageByDistance(targetsBuffer, ref meleeData, unitTransformData, unitCaracData, AllAgentTransforms[targetData.TargetEntityIndex].Position);
                            
                            //Play sounds and spawn particles only if the entity was in camera range
                            if (math.distance(unitTransformData.Position, CameraPosition) < 30f)
                            {
                                SoundsToPlay.Enqueue(new Sound3D() { SoundType = (int)E_SoundType.MeleeHit, WorldPosition = unitTransformData.Position, UnitType = unitTransformData.UnitType });
                            }
                        }
                    } 
                }
            }
            //Melee attack animation trigger
            if (targetData.TargetEntityIndex > -1 && !animTriggerData.TriggerAttack)
            {
                // Attack triggering is independent of the hit above and can fire in the same
                // frame.
                var lookDirection = targetData.TargetPosition - unitTransformData.Position;
                lookDirection = math.normalizesafe(lookDirection);

                // A dot above 0.9 means the target is within about 26 degrees of forward. The
                // cooldown test is strict, so an elapsed time exactly equal to AttackCooldown
                // still waits.
                if (math.dot(unitTransformData.Forward, lookDirection) > 0.9f //Is player looking at his target instead of moving
                    && Time - meleeData.LastTimeAttacked > unitCaracData.AttackCooldown) //Attack cooldown passed
                {
                    meleeData.LastTimeAttacked = Time;
                    // DamageLeft is the pool that a player's hit spreads across targets. It is
                    // refilled only when a new attack starts.
                    meleeData.DamageLeft = unitCaracData.AttackDamage;

                    // While this flag stays set, the condition above blocks any new attack.
                    animTriggerData.TriggerAttack = true;
                }
            }
        }

        /// <summary>
        /// Repeatedly removes the buffer entry nearest to initialTargetPosition and damages it. It
        /// stops when the buffer is empty or DamageLeft drops to zero or below, so the buffer is
        /// consumed.
        /// </summary>
        private void GiveDamageByDistance(DynamicBuffer<TargetDamageBufferElement> targetsBuffer, ref MeleeData meleeData, UnitTransformData attackerTransform, UnitCaracData attackerCaracData, float3 initialTargetPosition)
        {
            int minTargetIndex = -1;
            float minDistance = float.MaxValue;
            int minDistanceBufferIndex = -1;
            float currentDistance = 0f;
            int currentTargetIndex = -1;

            while (targetsBuffer.Length > 0 //Attacker has targets left
                && meleeData.DamageLeft > 0) //Attacker has damage left to give
            {
                minTargetIndex = -1;
                minDistance = float.MaxValue;
                minDistanceBufferIndex = -1;

                //Go through all targets in the targets buffer
                for (int i = 0; i < targetsBuffer.Length; i++)
                {
                    currentTargetIndex = targetsBuffer[i];

                    //Target distance relative to the initial target position
                    currentDistance = math.distance(initialTargetPosition, AllAgentTransforms[currentTargetIndex].Position);

                    //We want to find the closest target
                    if (currentDistance < minDistance)
                    {
                        // The strict comparison keeps the earliest buffer entry on ties.
                        minTargetIndex = currentTargetIndex;
                        minDistance = currentDistance;
                        minDistanceBufferIndex = i;
                    }
                }

                //Remove the closest target from the targets buffer
                targetsBuffer.RemoveAt(minDistanceBufferIndex);

                var targetTransform = AllAgentTransforms[minTargetIndex]; //Get target transform

                var targetCaracData = AllAgentCaracData[minTargetIndex]; //Get target caracteristics

                GiveDamageToTarget(minTargetIndex, ref meleeData, attackerTransform.Position, attackerTransform.Forward, targetTransform.Position, targetTransform.Forward, targetCaracData.CollisionRadius, attackerCaracData.MeleeHitYOffset, attackerCaracData.HitParticleType); //Give damage to target
            }
        }

        /// <summary>
        /// Apply damage to target's health data relative to how much damage the attacker has left to inflict.
        /// </summary>
        private void GiveDamageToTarget(int targetIndex, ref MeleeData meleeData, float3 attackerPosition, float3 attackerForward, float3 targetPosition, float3 targetForward, float targetCollisionRadius, float attackerHitYOffset, int attackerHitParticleType)
        {
            var targetEntity = AllAgentEntities[targetIndex];  //Is needed to modify the actual target's health data
            var targetHealthData = HealthData[targetEntity];   //Get target health

            // Example: with DamageLeft 50 and health 30, health becomes -20 and DamageLeft 20.
            // With health 80, health becomes 30, then DamageLeft goes 50 - 80 + 30 = 0. A target
            // already at -5 drops to -55 and absorbs nothing, so DamageLeft stays 50.
            int currentTargetHealth = targetHealthData.HealthValue;
            //Inflict all current damage to target (can be negative)
            targetHealthData.HealthValue -= meleeData.DamageLeft;
            //Attacker will mark death information
            targetHealthData.TimeOfDeath = Time;
            // Points from the target toward the attacker. It is zero when both positions coincide.
            targetHealthData.DeathDirection = math.normalizesafe(attackerPosition - targetPosition);
            HealthData[targetEntity] = targetHealthData;

            //Set attacker current damage to how much damage is left
            if (currentTargetHealth > 0) //If target's health was positive it means that it had health left
            {
                meleeData.DamageLeft -= currentTargetHealth; //Target absorbed as much damage as its health
            }
            if (targetHealthData.HealthValue > 0) //If target's health value is positive it means that it had health left
            {
                meleeData.DamageLeft += targetHealthData.HealthValue; //Target survived, so no damage is left for the next target
            }

            //If the entity was in the camera range, the related game effect will be spawned
            var directionToHit = targetPosition + new float3(0f, 1f, 0f) * attackerHitYOffset + targetForward * targetCollisionRadius - CameraPosition;
            directionToHit = math.normalizesafe(directionToHit);

            // Same view cone and 30-unit test as the zombie hit, but the point sits on the
            // target's front surface.
            if (math.dot(CameraForward, directionToHit) > 0.45f
                && math.distance(CameraPosition, targetPosition + new float3(0f, 1f, 0f) * attackerHitYOffset + targetForward * targetCollisionRadius) < 30f)
            {
                ParticlesToSpawn.Enqueue(new ParticleSpawnData() //Add data for particle spawning (will be spawned using the managed ParticleManager)
                { ParticleType = attackerHitParticleType, Position = targetPosition + new float3(0f, 1f, 0f) * attackerHitYOffset + targetForward * targetCollisionRadius, Forward = -attackerForward });
            }
        }

        /// <summary>
        /// A player will always adjust his forward direction to his target regardless.
        /// However, because the min ID of a world cell is the actual diameter of the cell, some cells behind the player should not be included. We discard targets behind the player.
        /// </summary>
        private bool IsInSemiCircleRange(float3 attackerPosition, float3 attackerForward, float3 defenderPosition, float range)
        {
            // The distance test is inclusive and the facing test strict. A target exactly beside
            // the attacker, or at the same position, is rejected.
            bool isInRange = false;

            //Check if target is in diameter range
            if (math.distance(attackerPosition, defenderPosition) <= range)
            {
                //Now check if target is positioned in front of the attacker
                var attackerToDefenderDirection = math.normalizesafe(defenderPosition - attackerPosition);
                if (math.dot(attackerForward, attackerToDefenderDirection) > 0f)
                {
                    isInRange = true;
                }
            }

            return isInRange;
        }

        private int GetWorldCellIDFromWorldPosition(float3 worldPosition)
        {
            var cellIndex = GetWorldCellIndexFromWorldPosition(worldPosition);
            return GetWorldCellIDFromCellIndex(cellIndex.x, cellIndex.y);
        }

        private int2 GetWorldCellIndexFromWorldPosition(float3 worldPosition)
        {
            // The int cast truncates toward zero, so positions between -CellSize and 0 still map
            // to index 0.
            int cellIndexX = (int)(worldPosition.x / CellHelpers.CellSize);
            int cellIndexZ = (int)(worldPosition.z / CellHelpers.CellSize);
            return new int2(cellIndexX, cellIndexZ);
        }

        private int GetWorldCellIDFromCellIndex(int cellIndexX, int cellIndexZ)
        {
            // Any index outside the grid returns -1, and callers must skip it.
            if (cellIndexX < 0
                || cellIndexX > CellHelpers.WorldCellAmountX - 1 || cellIndexZ < 0
                || cellIndexZ > CellHelpers.WorldCellAmountZ - 1)
            { 
                return -1; 
            }
            // Row-major ID. For example, with WorldCellAmountX of 100, cell (3, 2) gives 2 * 100 +
            // 3 = 203.
            return cellIndexZ * CellHelpers.WorldCellAmountX + cellIndexX;
        }
    }
}
