using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Transforms;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// This system takes care of simple physics. The only physics forces made available at the moment is a character's current velocity, calculated by the ZombieNavigationSystem. 
/// No other physics is needed in the game.
/// </summary>
[UpdateInGroup(typeof(SimulationSystemGroup))]
public class PhysicsSystem : JobComponentSystem
{
    /// <summary>
    /// Handle of the last scheduled job. It is completed when the system stops so the job never
    /// outlives the system's running state.
    /// </summary>
    private JobHandle _previousFrameFence;

    protected override void OnStopRunning()
    {
        base.OnStopRunning();
        _previousFrameFence.Complete();
    }

    protected override JobHandle OnUpdate(JobHandle inputDeps)
    {
        // Outside the Battle state no job is scheduled and inputDeps passes through unchanged, so
        // positions stay frozen.
        if (BattleController.Instance == null || BattleController.Instance.GameState != GameState.Battle)
        { return inputDeps; }

        var job = new ApplyVelocityJob()
        {
            DeltaTime = Time.deltaTime,
            BattleStarted = BattleController.Instance.BattleStarted
        };

        _previousFrameFence = job.Schedule(this, inputDeps);
        return _previousFrameFence;
    }

    /// <summary>
    /// Applies velocity from the RigidbodyData to the UnitTransformData position
    /// </summary>
    [BurstCompile]
    public struct ApplyVelocityJob : IJobForEach<UnitTransformData, RigidbodyData, HealthData>
    {
        [ReadOnly]
        public float DeltaTime;

        [ReadOnly]
        public bool BattleStarted;

        /// <summary>
        /// Explicit Euler step. For example, a velocity of (2, 0, 0) with a delta time of 0.02
        /// moves the unit 0.04 units along x. Nothing moves before the battle starts or once health
        /// is zero or below.
        /// </summary>
        public void Execute(ref UnitTransformData unitTransformData, [ReadOnly] ref RigidbodyData rigidbodyData, [ReadOnly] ref HealthData healthData)
        {
            if (!BattleStarted)
            { return; }

            //Do not apply velocity if entity is dead
            if (healthData.HealthValue <= 0)
            { return; }

            unitTransformData.Position += rigidbodyData.Velocity * DeltaTime;
        }
    }
}
