/*
 * Builds, each battle frame, two grid lookups that bucket living units and living barricades by
 * the world cell their position falls in. OnUpdate disposes the previous frame's maps and
 * allocates fresh ones sized from the battle controller's spawn and death counters. It hands the
 * same handles to the pathfinding manager and schedules one fill job per map. Both jobs depend
 * only on the incoming handle, so they run side by side. Their combined handle becomes the fence
 * that OnStopRunning waits on before releasing the maps.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

[UpdateInGroup(typeof(SimulationSystemGroup))]
[UpdateBefore(typeof(ZombieNavigationSystem))]
public class CollisionDataSystem : JobComponentSystem
{
    /// <summary>
    /// Keys are grid cell IDs and values are the job's iteration index, not an Entity; one cell can
    /// hold several entries.
    /// </summary>
    private NativeMultiHashMap<int, int> _collisionMatrix;
    private NativeMultiHashMap<int, int> _barricadesMatrix;
    public JobHandle _previousFrameFence;
    private bool _refInit = false;
    
    protected override void OnStopRunning()
    {
        base.OnStopRunning();
        // The fill jobs may still be writing into the maps, and a native container cannot be
        // disposed while a job uses it.
        _previousFrameFence.Complete();
        if(_collisionMatrix.IsCreated)
        {
            _collisionMatrix.Dispose();
        }
        if (_barricadesMatrix.IsCreated)
        {
            _barricadesMatrix.Dispose();
        }

        _refInit = false;
    }

    protected override JobHandle OnUpdate(JobHandle inputDeps)
    {
        if (BattleController.Instance == null || BattleController.Instance.GameState != GameState.Battle)
        {
            // Out of battle, release the last battle frame's matrices: they are allocated for one frame's jobs
            OnStopRunning();
            return inputDeps;
        }

        // Blocks until earlier dependencies finish, so no job still touches last frame's maps when
        // they are disposed and replaced below.
        inputDeps.Complete();
        if (_collisionMatrix.IsCreated)
        {
            _collisionMatrix.Dispose();
        }
        
        if (_barricadesMatrix.IsCreated)
        {
            _barricadesMatrix.Dispose();
        }

        // The initial capacity is the number of living humans plus living zombies: 50 humans
        // spawned with 10 dead and 40 zombies spawned with 5 dead gives 75.
        int totalCountGrid = BattleController.Instance.NbHumansSpawned - BattleController.Instance.NbHumansDead +
                             BattleController.Instance.NbZombiesSpawned - BattleController.Instance.NbZombiesDead;
        
        // The +1 keeps the capacity nonzero when no barricade is alive; 3 spawned and 3 dead still
        // gives 1.
        int totalCountGridBarricades = BattleController.Instance.NbBarricadesSpawned - BattleController.Instance.NbBarricadesDead + 1;

        // TempJob allocations are short-lived, so the maps are rebuilt and released on every
        // battle frame instead of being kept.
        _collisionMatrix = new NativeMultiHashMap<int, int>(totalCountGrid, Allocator.TempJob);
        _barricadesMatrix = new NativeMultiHashMap<int, int>(totalCountGridBarricades, Allocator.TempJob);

        // The manager receives the same native handles, so it sees this frame's maps; those
        // handles stop being valid once the next update disposes them.
        PathfindingManager.Instance.CollisionMatrix = _collisionMatrix;
        PathfindingManager.Instance.BarricadesMatrix = _barricadesMatrix;

        JobHandle fillCollisionMatrixJob = new FillCollisionMatrixJob
        {
            CollisionMatrix = _collisionMatrix.AsParallelWriter()
        }.Schedule(this, inputDeps);
        
        JobHandle fillBarricadesMatrixJob = new FillBarricadesMatrixJob
        {
            BarricadesMatrix = _barricadesMatrix.AsParallelWriter()
        }.Schedule(this, inputDeps);

        // Kept so OnStopRunning can wait on both fill jobs, and returned so later systems are
        // scheduled after the maps are filled.
        _previousFrameFence = JobHandle.CombineDependencies(fillCollisionMatrixJob, fillBarricadesMatrixJob);

        return _previousFrameFence;
    }

    [BurstCompile]
    public struct FillCollisionMatrixJob : IJobForEachWithEntity<CharacterData, UnitTransformData, HealthData>
    {
        [WriteOnly] public NativeMultiHashMap<int, int>.ParallelWriter CollisionMatrix;

        public void Execute(Entity entity, int index, [ReadOnly] ref CharacterData characterData,
            ref UnitTransformData unitTransformData, [ReadOnly] ref HealthData healthData)
        {
            // Dead units are left out, so they never occupy a cell.
            if (healthData.HealthValue <= 0)
            {
                return;
            }

            int worldCellIDFromWorldPosition = GetWorldCellIDFromWorldPosition(unitTransformData.Position);

            // Only IDs in the range 0 to NBTOTALCELLSWORLD minus one are stored; a position
            // outside the grid yields -1 and is skipped.
            if (worldCellIDFromWorldPosition >= 0 && worldCellIDFromWorldPosition < Consts.NBTOTALCELLSWORLD)
                CollisionMatrix.Add(worldCellIDFromWorldPosition, index);
        }

        private int GetWorldCellIDFromWorldPosition(float3 worldPosition)
        {
            int2 cellIndex = GetWorldCellIndexFromWorldPosition(worldPosition);
            return GetWorldCellIDFromCellIndex(cellIndex.x, cellIndex.y);
        }

        private int2 GetWorldCellIndexFromWorldPosition(float3 worldPosition)
        {
            // The int cast truncates toward zero. With CellSize 2, an x of 5.9 gives column 2, and
            // an x of -1.5 gives column 0 rather than -1.
            int cellIndexX = (int)(worldPosition.x / CellHelpers.CellSize);
            int cellIndexZ = (int)(worldPosition.z / CellHelpers.CellSize);
            return new int2(cellIndexX, cellIndexZ);
        }

        private int GetWorldCellIDFromCellIndex(int cellIndexX, int cellIndexZ)
        {
            if (cellIndexX < 0 || cellIndexX > CellHelpers.WorldCellAmountX - 1 || cellIndexZ < 0 || cellIndexZ > CellHelpers.WorldCellAmountZ - 1)
            {
                return -1;
            }

            // Row-major ID: with WorldCellAmountX 100, column 3 in row 2 gives 2*100+3 = 203.
            return cellIndexZ * CellHelpers.WorldCellAmountX + cellIndexX;
        }
    }

    [BurstCompile]
    public struct FillBarricadesMatrixJob : IJobForEachWithEntity<BarricadeTransformData, HealthData>
    {
        [WriteOnly] public NativeMultiHashMap<int, int>.ParallelWriter BarricadesMatrix;

        public void Execute(Entity entity, int index, [ReadOnly] ref BarricadeTransformData barricadeTransformData,
            [ReadOnly] ref HealthData healthData)
        {
            // Destroyed barricades are absent from the map from the next rebuild on.
            if (healthData.HealthValue <= 0)
            {
                return;
            }

            int worldCellIDFromWorldPosition = GetWorldCellIDFromWorldPosition(barricadeTransformData.CenterPosition);
            
            BarricadesMatrix.Add(worldCellIDFromWorldPosition, index);
        }

        private int GetWorldCellIDFromWorldPosition(float3 worldPosition)
        {
            int2 cellIndex = GetWorldCellIndexFromWorldPosition(worldPosition);
            return GetWorldCellIDFromCellIndex(cellIndex.x, cellIndex.y);
        }

        private int2 GetWorldCellIndexFromWorldPosition(float3 worldPosition)
        {
            // This is the same grid mapping as the unit job, applied to the barricade's center
            // position.
            int cellIndexX = (int)(worldPosition.x / CellHelpers.CellSize);
            int cellIndexZ = (int)(worldPosition.z / CellHelpers.CellSize);
            return new int2(cellIndexX, cellIndexZ);
        }

        private int GetWorldCellIDFromCellIndex(int cellIndexX, int cellIndexZ)
        {
            if (cellIndexX < 0 || cellIndexX > CellHelpers.WorldCellAmountX - 1 || cellIndexZ < 0 || cellIndexZ > CellHelpers.WorldCellAmountZ - 1)
            {
                return -1;
            }

            return cellIndexZ * CellHelpers.WorldCellAmountX + cellIndexX;
        }
    }
}
