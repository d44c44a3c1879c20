/*
 * Moves every awake bullet entity each frame and resolves what it hits along the stretch it
 * covered since the previous frame. OnUpdate waits for last frame's job and turns the particle and
 * sound requests it queued into ParticleManager effects and FMODManager sounds. It then snapshots
 * agent and barricade data into temporary arrays for a new BulletMoveJob. The job samples each
 * bullet's flattened path in 0.1-unit steps against the world cell grid. A bullet stops on leaving
 * the grid, on a cell with maximum cost, on a barricade that cannot be shot over, or once its
 * remaining damage is spent on zombies. Bullets with a zone radius explode where they hit a wall,
 * barricade or zombie, damaging zombies in the surrounding cells.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine;
using Unity.Collections.LowLevel.Unsafe;

[UpdateInGroup(typeof(SimulationSystemGroup))]
[UpdateAfter(typeof(HumanRangedFireSystem))]
public class BulletMoveSystem : JobComponentSystem
{
        /// <summary>
        /// Handle of the last BulletMoveJob. It is completed in OnUpdate before the queues are
        /// drained, and in OnStopRunning before they are disposed.
        /// </summary>
        private JobHandle _previousFrameFence;
        private NativeArray<int> _costField;

        /// <summary>
        /// Filled by the job through parallel writers and drained on the main thread at the start
        /// of the next update; created by InitReferences with persistent allocation.
        /// </summary>
        private NativeQueue<ParticleSpawnData> _bulletHitsToSpawn;
        private NativeQueue<Sound3D> _soundsToPlay;
        
        /// <summary>
        /// False until the queues exist. It is set back to false on stop so the next update
        /// reallocates them.
        /// </summary>
        private bool _refInit;


        protected override void OnStopRunning()
        {
                base.OnStopRunning();
                // Completes the job first, since it may still be enqueueing into these queues.
                _previousFrameFence.Complete();

                if (_bulletHitsToSpawn.IsCreated)
                        _bulletHitsToSpawn.Dispose();
                
                if (_soundsToPlay.IsCreated)
                        _soundsToPlay.Dispose();
                _refInit = false;
        }


        protected override JobHandle  OnUpdate(JobHandle inputDeps)
        {
                // The queues are created on the first update, even before a battle has started.
                if (!_refInit)
                {
                        InitReferences();
                }

                // Bullets only move during a started battle once the pathfinding grids and the
                // ParticleManager exist; otherwise no job is scheduled and inputDeps passes
                // through.
                if (BattleController.Instance == null || !BattleController.Instance.BattleStarted)
                        return inputDeps;
                
                if (PathfindingManager.Instance == null
                    || !PathfindingManager.Instance.CostField.IsCreated
                    || !PathfindingManager.Instance.CollisionMatrix.IsCreated
                    || ParticleManager.Instance == null 
                    || !PathfindingManager.Instance.BarricadesMatrix.IsCreated)
                {
                        return inputDeps;
                }

                // Finishing last frame's job frees its temporary arrays and lets its queued hits
                // and sounds be consumed. Effects therefore appear one frame after the hit was
                // computed.
                _previousFrameFence.Complete();
                SpawnParticles();
                PlaySounds();
                
                
                // Agents must carry all four components. Their transform, carac and entity arrays
                // come from the same query, so index k refers to the same agent in each.
                // CollisionMatrix values are used directly as these indices, so the matrix must
                // have been built against this same ordering.
                EntityQuery allAgentsQuery = GetEntityQuery(ComponentType.ReadOnly<CharacterData>(),
                                                                ComponentType.ReadOnly<UnitTransformData>(),
                                                                ComponentType.ReadOnly<UnitCaracData>(),
                                                                ComponentType.ReadOnly<RigidbodyData>());

                NativeArray<UnitTransformData> agentTransformData =  allAgentsQuery.ToComponentDataArray<UnitTransformData>(Allocator.TempJob);
                NativeArray<UnitCaracData> agentCaracData =  allAgentsQuery.ToComponentDataArray<UnitCaracData>(Allocator.TempJob);
                NativeArray<Entity> agentEntities =  allAgentsQuery.ToEntityArray(Allocator.TempJob);

                // BarricadesMatrix values index this array directly, with the same ordering
                // requirement.
                EntityQuery barricadesQuery = GetEntityQuery(ComponentType.ReadOnly<BarricadeTransformData>(),
                                                             ComponentType.ReadOnly<HealthData>());
                
                NativeArray<BarricadeTransformData> barricadeTransformData =  barricadesQuery.ToComponentDataArray<BarricadeTransformData>(Allocator.TempJob);
                
                // ScheduleSingle runs Execute on one thread, so health writes through
                // ComponentDataFromEntity and pass-through damage never race between bullets.
                JobHandle job = new BulletMoveJob
                                {
                                        Time              = Time.time,
                                        DeltaTime         = Time.deltaTime,
                                        CostField         = PathfindingManager.Instance.CostField,
                                        CollisionMatrix   = PathfindingManager.Instance.CollisionMatrix,
                                        AllAgentTransforms             = agentTransformData,
                                        AllAgentCaracData = agentCaracData,
                                        AllAgentHealthData = GetComponentDataFromEntity<HealthData>(),
                                        AllAgentEntities = agentEntities,
                                        ParticlesToSpawn = _bulletHitsToSpawn.AsParallelWriter(),
                                        CameraForward = Camera.main.transform.forward,
                                        CameraPosition = Camera.main.transform.position,
                                        BarricadesMatrix = PathfindingManager.Instance.BarricadesMatrix,
                                        AllBarricadeTransforms          = barricadeTransformData,
                                        SoundsToPlay = _soundsToPlay.AsParallelWriter(),
                                }.ScheduleSingle(this, inputDeps);
                
                
                _previousFrameFence = job;
                return _previousFrameFence;
        }

        /// <summary>
        /// Each dequeued request becomes an effect with the queued type, position and facing; the
        /// last argument is always 0.
        /// </summary>
        void SpawnParticles()
        {
                while (_bulletHitsToSpawn.Count > 0)
                {
                        ParticleSpawnData data = _bulletHitsToSpawn.Dequeue();

                        ParticleManager.Instance.InstantiateParticleFX((ParticleFXType) data.ParticleType,
                                                                       data.Position,
                                                                       data.Forward,
                                                                       0.0f);
                }
        }

        /// <summary>
        /// Moves the queued Sound3D entries into FMODManager's SoundsToPlay list; nothing is played
        /// here.
        /// </summary>
        void PlaySounds()
        {
                while (_soundsToPlay.Count > 0)
                {
                        FMODManager.Instance.SoundsToPlay.Add(_soundsToPlay.Dequeue());
                }
        }

        void InitReferences()
        {
                _bulletHitsToSpawn = new NativeQueue<ParticleSpawnData>(Allocator.Persistent);
                _soundsToPlay = new NativeQueue<Sound3D>(Allocator.Persistent);
                
                _refInit = true;
        }
        
        /// <summary>
        /// Burst-compiled per-bullet step. Health is read and written live through
        /// ComponentDataFromEntity, while the agent arrays are a snapshot. Damage dealt by one
        /// bullet is therefore visible to later bullets in the same run through health, but
        /// positions are not refreshed.
        /// </summary>
        [BurstCompile]
        public struct BulletMoveJob : IJobForEach<BulletTransformData>
        {
                [ReadOnly]
                public float Time;
                
                [ReadOnly]
                public float DeltaTime;
                
                /// <summary>
                /// The agent arrays and the barricade array below are freed when the job completes.
                /// </summary>
                [ReadOnly, DeallocateOnJobCompletion]
                public NativeArray<UnitTransformData> AllAgentTransforms;

                [ReadOnly, DeallocateOnJobCompletion]
                public NativeArray<UnitCaracData> AllAgentCaracData;

                /// <summary>
                /// Indexed by world cell ID; a cell whose cost equals byte.MaxValue (255) stops
                /// bullets.
                /// </summary>
                [ReadOnly, NativeFixedLength(CellHelpers.WorldCellAmountX * CellHelpers.WorldCellAmountZ)] 
                public NativeArray<int> CostField;
                
                /// <summary>
                /// Maps a world cell ID to indices into the agent arrays, with one value per agent
                /// registered in that cell.
                /// </summary>
                [ReadOnly]
                public NativeMultiHashMap<int , int> CollisionMatrix;

                [ReadOnly, DeallocateOnJobCompletion]
                public NativeArray<Entity> AllAgentEntities;
                
                /// <summary>
                /// Written on each hit; the single-threaded schedule keeps these writes serial.
                /// </summary>
                [NativeDisableParallelForRestriction]
                public ComponentDataFromEntity<HealthData> AllAgentHealthData;
               

                [ReadOnly, DeallocateOnJobCompletion]
                public NativeArray<BarricadeTransformData> AllBarricadeTransforms;

                [ReadOnly]
                public NativeMultiHashMap<int, int> BarricadesMatrix;
                
                public NativeQueue<ParticleSpawnData>.ParallelWriter ParticlesToSpawn;
                
                [ReadOnly]
                public float3 CameraPosition;
                [ReadOnly]
                public float3 CameraForward;

                public NativeQueue<Sound3D>.ParallelWriter SoundsToPlay;
                
                public void Execute(ref BulletTransformData bulletTransformData)
                {
                        // Sleeping bullets do nothing. An awake bullet also stays unmoved until
                        // FireDelay seconds have passed since TimeFired.
                        if(bulletTransformData.IsSleeping || Time - bulletTransformData.TimeFired < bulletTransformData.FireDelay)
                                return;

                        // From its first active frame onward the bullet is drawn.
                        bulletTransformData.PreventDrawing = false;
                        
                        // The detection segment runs from where last frame's detection ended to a
                        // point DetectionZOffset ahead of the current position along Forward. Both
                        // ends are flattened to y = 0 because cell lookups use only x and z.
                        float3 nextFrameEndPoint = bulletTransformData.Position + bulletTransformData.Forward * bulletTransformData.DetectionZOffset;
                        nextFrameEndPoint.y = 0;
                        
                        float3 lastFrameEndPoint = bulletTransformData.LastFrameDetectionEndPoint;
                        lastFrameEndPoint.y = 0;

                        
                        // Raycast to detect cells we've entered : 
                        float steps = 0;
                        // Example: a segment 0.35 long is sampled at 0, 0.1, 0.2 and 0.3, subject
                        // to float accumulation. The walk starts at last frame's end point and
                        // follows Forward, not the vector towards the new end point.
                        float raycastStep = 0.1f;
                        
                        float3 currentPositionToTest = lastFrameEndPoint;
                        int currentCellIDToTest;
                        
                        float raycastDistance = math.distance(lastFrameEndPoint, nextFrameEndPoint);
                        int maxCellID = CellHelpers.WorldCellAmountX * CellHelpers.WorldCellAmountZ;
                        bool shouldStopBullet = false;
                        
                        
                        
                        while (steps <= raycastDistance)
                        {
                                currentPositionToTest = lastFrameEndPoint + bulletTransformData.Forward * steps;
                                currentCellIDToTest = GetWorldCellIDFromWorldPosition(currentPositionToTest);

                                // Leaving the grid stops the bullet without an explosion; the cell
                                // lookup returns -1 for indices outside the bounds.
                                shouldStopBullet = currentCellIDToTest < 0 || currentCellIDToTest >= maxCellID;

                                if (!shouldStopBullet)
                                {
                                        // A blocked cell stops the bullet, and a zone bullet
                                        // explodes at the sample point.
                                        shouldStopBullet = CostField[currentCellIDToTest] == byte.MaxValue;
                                        if (shouldStopBullet && bulletTransformData.BulletZoneEffectRadius > 0)
                                        {
                                                EffectZoneExplode(currentPositionToTest , bulletTransformData.BulletZoneEffectRadius
                                                , bulletTransformData.BaseDamage, bulletTransformData.HitParticleType, bulletTransformData.Forward);
                                        }
                                }

                                if (!shouldStopBullet)
                                {
                                        // Any barricade in the cell that cannot be shot over stops
                                        // the bullet; barricades with CanShootAbove let it pass.
                                        bool hasBarricade = BarricadesMatrix.TryGetFirstValue(currentCellIDToTest, out int currentValueFromMatrix,
                                                                                              out NativeMultiHashMapIterator<int> it);
                                        while (hasBarricade)
                                        {
                                                BarricadeTransformData barricade =
                                                        AllBarricadeTransforms[currentValueFromMatrix];
                                                
                                                if(!barricade.CanShootAbove)
                                                {
                                                        shouldStopBullet = true;
                                                        if (bulletTransformData.BulletZoneEffectRadius > 0)
                                                        {
                                                                EffectZoneExplode(currentPositionToTest , bulletTransformData.BulletZoneEffectRadius
                                                                , bulletTransformData.BaseDamage, bulletTransformData.HitParticleType, bulletTransformData.Forward);
                                                        }
                                                        break;
                                                }

                                                hasBarricade = BarricadesMatrix.TryGetNextValue(out currentValueFromMatrix, ref it);
                                        }
                                }
                                
                                if (!shouldStopBullet)
                                {

                                        // If not stopped because of a wall/Environment, do stuff with units

                                        bool hasAgent = CollisionMatrix.TryGetFirstValue(currentCellIDToTest, out int currentValueFromMatrix,
                                                                                         out NativeMultiHashMapIterator<int> it);
                                        // Only zombies with health above zero, within
                                        // DetectionRadius plus their CollisionRadius of the sample
                                        // point, count as hits. The loop ends as soon as the
                                        // bullet is stopped.
                                        while (!shouldStopBullet && hasAgent)
                                        {
                                                UnitCaracData otherAgentCaracData = AllAgentCaracData[currentValueFromMatrix];
                                                
                                                if(otherAgentCaracData.IsZombie)
                                                {
                                                        UnitTransformData otherAgentTransformData = AllAgentTransforms[currentValueFromMatrix];

                                                        if (math.distance(currentPositionToTest, otherAgentTransformData.Position)
                                                            < bulletTransformData.DetectionRadius + otherAgentCaracData.CollisionRadius
                                                            && AllAgentHealthData[AllAgentEntities[currentValueFromMatrix]].HealthValue > 0)
                                                        {

                                                                // A zone bullet deals no direct damage to the zombie
                                                                // it touches: it explodes at the sample point and
                                                                // stops.
                                                                if (bulletTransformData.BulletZoneEffectRadius > 0)
                                                                {
                                                                        shouldStopBullet = true;
                                                                        EffectZoneExplode(currentPositionToTest , bulletTransformData.BulletZoneEffectRadius
                                                                        , bulletTransformData.BaseDamage, bulletTransformData.HitParticleType, bulletTransformData.Forward);

                                                                        break;
                                                                }
                                                                Entity localEntity = AllAgentEntities[currentValueFromMatrix];
                                                                
                                                                HealthData agentHealth = AllAgentHealthData[localEntity];

                                                                int oldHealthValue = agentHealth.HealthValue;

                                                                // Pass-through damage: DamageLeft loses the target's
                                                                // old health and then regains any health the target
                                                                // still has, leaving max(DamageLeft − oldHealth, 0).
                                                                // For example, 50 into 30 health kills the target
                                                                // and leaves 20 to carry on. 50 into 80 leaves the
                                                                // target at 30 and DamageLeft at 0, which stops the
                                                                // bullet.
                                                                agentHealth.HealthValue -= bulletTransformData.DamageLeft;

                                                                if (agentHealth.HealthValue <= 0)
                                                                {
                                                                        // The death direction points back along the bullet's
                                                                        // travel.
                                                                        agentHealth.DeathDirection = -bulletTransformData.Forward;
                                                                        agentHealth.TimeOfDeath = Time;
                                                                }

                                                                AllAgentHealthData[localEntity] = agentHealth;

                                                                if (oldHealthValue > 0)
                                                                {
                                                                        bulletTransformData.DamageLeft -= oldHealthValue;
                                                                }

                                                                if (agentHealth.HealthValue > 0)
                                                                {
                                                                        bulletTransformData.DamageLeft += agentHealth.HealthValue;
                                                                }

                                                                shouldStopBullet = bulletTransformData.DamageLeft <= 0;



                                                                // Check for Particle Zone + Culling
                                                                float3 dirToHit = math.normalizesafe(nextFrameEndPoint - CameraPosition);
                                                                // Hit effects are queued only inside the camera's
                                                                // view cone (cosine 0.45) and within 30 units of the
                                                                // segment's end point. The effect itself sits at the
                                                                // sample point, raised to the bullet's height and
                                                                // facing opposite to Forward.
                                                                if (math.dot(CameraForward, dirToHit) > 0.45f &&
                                                                    math.distance(CameraPosition, nextFrameEndPoint)
                                                                    < 30f)
                                                                {
                                                                        ParticleSpawnData dataToDraw = new ParticleSpawnData();
                                                                        dataToDraw.ParticleType = bulletTransformData.HitParticleType;
                                                                        dataToDraw.Position = currentPositionToTest;
                                                                        dataToDraw.Position.y = bulletTransformData.Position.y;
                                                                        dataToDraw.Forward = -bulletTransformData.Forward;
                                                                        ParticlesToSpawn.Enqueue(dataToDraw);
                                                                }
                                                        }
                                                }

                                                hasAgent = CollisionMatrix.TryGetNextValue(out currentValueFromMatrix, ref it);
                                        }
                                }


                                // A stopped bullet goes to sleep and is hidden, with velocity,
                                // delay and fire time zeroed and DamageLeft restored to
                                // BaseDamage. Position and LastFrameDetectionEndPoint keep their
                                // values.
                                if (shouldStopBullet)
                                {
                                        bulletTransformData.IsSleeping = true;
                                        bulletTransformData.PreventDrawing = true;
                                        bulletTransformData.Velocity = float3.zero;
                                        bulletTransformData.FireDelay = 0f;
                                        bulletTransformData.TimeFired = 0f;
                                        bulletTransformData.DamageLeft = bulletTransformData.BaseDamage;
                                        return;
                                }
                                
                                
                                steps += raycastStep;
                        }

                        // Only a bullet that crossed its whole segment advances: the next sweep
                        // starts from this end point, and the position moves by Velocity times
                        // DeltaTime.
                        bulletTransformData.LastFrameDetectionEndPoint = nextFrameEndPoint;
                        
                        bulletTransformData.Position += bulletTransformData.Velocity * DeltaTime;
                        
                }

                /// <summary>
                /// Damages every zombie in a square of cells around the centre that lies within
                /// explosionRadius plus its CollisionRadius, regardless of its current health or of
                /// the bullet's DamageLeft. It then queues a particle and an explosion sound.
                /// </summary>
                void EffectZoneExplode(float3 explosionCenter, float explosionRadius, int explosionDamage, int particleType, float3 bulletForward)
                {
                        int maxCellID = CellHelpers.WorldCellAmountX * CellHelpers.WorldCellAmountZ;

                        // Example: a radius of 2.3 gives a range of 3 and a squareLength of 7. The
                        // inclusive loops run from bottomLeft to bottomLeft + 7, covering 8 by 8
                        // cells, and cells off the grid are skipped.
                        int zoneCellRange = (int)math.ceil(explosionRadius);
                        int squareLength = zoneCellRange * 2 + 1;

                        int2 bottomLeft = GetWorldCellIndexFromWorldPosition(explosionCenter) - new int2(zoneCellRange, zoneCellRange);
                        
                        for (int i = bottomLeft.x; i <= bottomLeft.x + squareLength; i++)
                        {
                                for (int j = bottomLeft.y; j <= bottomLeft.y + squareLength; j++)
                                {

                                        // Get ID
                                        int currentCellIDToTest = GetWorldCellIDFromCellIndex(i, j);

                                        if (currentCellIDToTest <= -1 || currentCellIDToTest >= maxCellID)
                                                continue;
                                        
                                        bool hasAgent = CollisionMatrix.TryGetFirstValue(currentCellIDToTest, out int currentValueFromMatrix,
                                                                                         out NativeMultiHashMapIterator<int> it);
                                        while (hasAgent)
                                        {
                                                
                                                Entity localEntity = AllAgentEntities[currentValueFromMatrix];
                                                UnitTransformData transformData = AllAgentTransforms[currentValueFromMatrix];
                                                UnitCaracData caracData = AllAgentCaracData[currentValueFromMatrix];
                                                
                                                if (caracData.IsZombie && math.distance(explosionCenter, transformData.Position)
                                                    < explosionRadius + caracData.CollisionRadius)
                                                {
                                                        HealthData agentHealth = AllAgentHealthData[localEntity];
                                                        // The full explosionDamage is subtracted. Whenever
                                                        // the result is at or below zero, DeathDirection is
                                                        // set to point from the zombie towards the centre.
                                                        agentHealth.HealthValue -= explosionDamage;

                                                        if (agentHealth.HealthValue <= 0)
                                                        {
                                                                agentHealth.DeathDirection = math.normalizesafe(explosionCenter - transformData.Position);
                                                                agentHealth.TimeOfDeath = Time;
                                                        }
                                                        
                                                        AllAgentHealthData[localEntity] = agentHealth;

                                                }

                                                hasAgent = CollisionMatrix.TryGetNextValue(out currentValueFromMatrix, ref it);
                                        }
                                        
                                }
                        }
                        
                        

                        
                        // Check for Particle Zone + Culling
                        float3 dirToHit = math.normalizesafe(explosionCenter - CameraPosition);
                        // The particle needs both the view cone and a distance under 150; the
                        // sound needs only the distance.
                        if (math.dot(CameraForward, dirToHit) > 0.45f &&
                            math.distance(CameraPosition, explosionCenter) < 150)
                        {
                                ParticleSpawnData dataToDraw = new ParticleSpawnData();
                                dataToDraw.ParticleType = particleType;
                                dataToDraw.Position = explosionCenter;
                                dataToDraw.Position.y = 0;
                                dataToDraw.Forward = bulletForward;
                                ParticlesToSpawn.Enqueue(dataToDraw);
                        }
                        
                        if (math.distance(explosionCenter , CameraPosition) < 150)
                        {
                                Sound3D soundData = new Sound3D();
                                soundData.SoundType = (int) E_SoundType.ExplosionNoise;
                                soundData.WorldPosition = explosionCenter;
                                soundData.UnitType = (int)UnitType.Invalid;
                                SoundsToPlay.Enqueue(soundData);
                        }
                }

                /// <summary>
                /// Builds the rectangle's corners from its centre, half-extents and axis
                /// directions. The point counts as inside when it lies strictly ahead of each
                /// corner along the edge leaving that corner. Opposite edges bound both axes, so
                /// points on an edge count as outside.
                /// </summary>
                bool RectContainsPoint(float3 point, float3 rectCenter, float rectXRadius, float rectZRadius,
                                       float3 ZDir, float3 XDir)
                {
                        float3 bottomLeft = rectCenter - XDir * rectXRadius - ZDir * rectZRadius;
                        float3 topLeft = bottomLeft + ZDir * rectZRadius * 2;
                        float3 topRight = topLeft + XDir * rectXRadius * 2;
                        float3 bottomRight = topRight - ZDir * rectZRadius * 2;


                        return math.dot(point - bottomLeft, topLeft - bottomLeft) > 0
                               && math.dot(point - topLeft, topRight - topLeft) > 0
                               && math.dot(point - topRight, bottomRight - topRight) > 0
                               && math.dot(point - bottomRight, bottomLeft - bottomRight) > 0;
                }

                /// <summary>
                /// Returns -1 when either index falls outside the bounds checked below.
                /// </summary>
                int GetWorldCellIDFromWorldPosition(float3 worldPosition)
                {
                        int2 worldCellIndexes = GetWorldCellIndexFromWorldPosition(worldPosition);

                        return GetWorldCellIDFromCellIndex(worldCellIndexes.x, worldCellIndexes.y);
                }

                /// <summary>
                /// Floors, so negative coordinates give negative indices: with a CellSize of 2, x =
                /// -0.5 gives -1 and x = 3.9 gives 1.
                /// </summary>
                int2 GetWorldCellIndexFromWorldPosition(float3 worldPosition)
                {
                        int cellIndexX = (int) math.floor(worldPosition.x / CellHelpers.CellSize);
                        int cellIndexZ = (int) math.floor(worldPosition.z / CellHelpers.CellSize);

                        return new int2(cellIndexX, cellIndexZ);
                }

                /// <summary>
                /// Row-major: the ID is z times WorldCellAmountX plus x, so in a grid 100 wide,
                /// cell (3, 2) is 203. Both indices are bounded by WorldCellAmountX - 1.
                /// </summary>
                int GetWorldCellIDFromCellIndex(int cellIndexX, int cellIndexZ)
                {
                        if (cellIndexX < 0 || cellIndexX > CellHelpers.WorldCellAmountX - 1
                                           || cellIndexZ < 0 || cellIndexZ > CellHelpers.WorldCellAmountX - 1)
                        {
                                return -1;
                        }

                        return cellIndexZ * CellHelpers.WorldCellAmountX + cellIndexX;
                }

                /// <summary>
                /// Inverse of the ID mapping; returns the centre of the cell with y = 0.
                /// </summary>
                float3 GetWorldPositionFromWorldCellID(int cellID)
                {
                        int2 worldIndexes = GetWorldIndexFromWorldCellID(cellID);
                        return GetWorldPositionFromWorldCellIndex(worldIndexes.x , worldIndexes.y);

                }

                /// <summary>
                /// With a width of 100, ID 203 gives x = 3 and z = 2.
                /// </summary>
                int2 GetWorldIndexFromWorldCellID(int cellID)
                {
                        int2 v = new int2();
                        v.x = cellID % CellHelpers.WorldCellAmountX;
                        v.y = cellID / CellHelpers.WorldCellAmountX;

                        return v;
                }
                
                /// <summary>
                /// Cell centre is the index times CellSize plus half a cell, so index 3 with a
                /// CellSize of 2 gives 7.
                /// </summary>
                float3 GetWorldPositionFromWorldCellIndex(int xIndex, int zIndex)
                {
                        float3 v = new float3();
                        v.x = xIndex * CellHelpers.CellSize + CellHelpers.CellSize * 0.5f;
                        v.z = zIndex * CellHelpers.CellSize + CellHelpers.CellSize * 0.5f;
                        return v;
                }
        }
        
       
}
