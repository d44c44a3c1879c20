using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;

/// <summary>
/// This system will reset the game's all entities to their default values
/// </summary>
[UpdateInGroup(typeof(SimulationSystemGroup))]
[UpdateBefore(typeof(CollisionDataSystem))]
public class ResetSystem : JobComponentSystem
{
    /// <summary>
    /// Completed on stop so the reset jobs never outlive the system.
    /// </summary>
    private JobHandle _previousFrameFence;

    protected override void OnStopRunning()
    {
        base.OnStopRunning();
        _previousFrameFence.Complete();
    }

    protected override JobHandle OnUpdate(JobHandle inputDeps)
    {
        //Do not run if entities do not need to be reset
        if (BattleController.Instance == null || !BattleController.Instance.ShouldResetEntities)
        { return inputDeps; }

        //Update flag
        BattleController.Instance.ShouldResetEntities = false;

        // The flag is cleared on the main thread before scheduling, so one request produces
        // exactly one reset pass.
        var job = new ResetAllCharactersJob()
        {
            DeathCountData = GetComponentDataFromEntity<DeathCountData>()
        };
        var resetAllCharactersJobHandle = job.Schedule(this, inputDeps);
        //No need to place a sync point, systems will follow this one thanks to the UpdateInGroup system attribute

        var job2 = new ResetHealthJob();
        // The four jobs write different component types. Each depends only on inputDeps and they
        // can run side by side.
        var resetHealthJobHandle = job2.Schedule(this, inputDeps);

        var job3 = new ResetBarricadesJob();
        var resetBarricadesJobHandle = job3.Schedule(this, inputDeps);

        var job4 = new ResetBulletsJob();
        var resetBulletsJobHandle = job4.Schedule(this, inputDeps);

        // A Temp allocation is enough, because CombineDependencies reads the array immediately and
        // it is disposed right after.
        NativeArray<JobHandle> jobHandlesArray = new NativeArray<JobHandle>(4, Allocator.Temp);
        jobHandlesArray[0] = resetAllCharactersJobHandle;
        jobHandlesArray[1] = resetHealthJobHandle;
        jobHandlesArray[2] = resetBarricadesJobHandle;
        jobHandlesArray[3] = resetBulletsJobHandle;
        // Returning the combined handle makes later systems wait for all four resets.
        _previousFrameFence = JobHandle.CombineDependencies(jobHandlesArray);
        jobHandlesArray.Dispose();

        return _previousFrameFence;
    }

    /// <summary>
    /// Will reset a character in regard to its spawn position transform. Also sets it as being not dead and clears the target data. Also tells the DeathSystem that a death should be counted for that entity.
    /// </summary>
    [BurstCompile]
    public struct ResetAllCharactersJob : IJobForEachWithEntity<UnitTransformData, RigidbodyData, TargetData, AnimEventTriggerData, AnimTriggerData, TextureAnimatorData>
    {
        /// <summary>
        /// Written through a lookup, so every entity this job matches must also carry
        /// DeathCountData.
        /// </summary>
        [NativeDisableParallelForRestriction]
        public ComponentDataFromEntity<DeathCountData> DeathCountData;

        public void Execute(Entity entity, int index, ref UnitTransformData unitTransformData, ref RigidbodyData rigidbodyData, ref TargetData targetData, ref AnimEventTriggerData animEventTriggerData, ref AnimTriggerData animTriggerData, ref TextureAnimatorData textureAnimatorData)
        {
            //Clear all values
            unitTransformData.Position = unitTransformData.SpawnedPosition;
            // Position and facing return to the spawn values, and velocity is zeroed so
            // PhysicsSystem does not move the unit on the next frame.
            unitTransformData.Forward = unitTransformData.SpawnedForward;
            rigidbodyData.Velocity = float3.zero;
            // -1 is the "no target" value that MeleeCombatSystem checks before attacking.
            targetData.TargetEntityIndex = -1;
            animEventTriggerData.AttackHitTriggered = false;
            animTriggerData.TriggerAttack = false;
            textureAnimatorData.PreventDrawing = false;
            var deathCount = DeathCountData[entity];
            // Lets the same entity be counted again when it dies in the next battle.
            deathCount.DeathCounted = false;
            DeathCountData[entity] = deathCount;
        }
    }

    /// <summary>
    /// Will reset any entity containing a HealthData to its spawn health.
    /// </summary>
    [BurstCompile]
    public struct ResetHealthJob : IJobForEach<HealthData>
    {
        public void Execute(ref HealthData healthData)
        {
            // Applies to every HealthData holder, barricades included.
            healthData.HealthValue = healthData.StartHealth;
        }
    }

    /// <summary>
    /// Will reset any entity that is a barricade
    /// </summary>
    [BurstCompile]
    public struct ResetBarricadesJob : IJobForEach<BarricadeTransformData>
    {
        public void Execute(ref BarricadeTransformData barricadeTransformData)
        {         
            barricadeTransformData.PreventDrawing = false;
        }
    }

    /// <summary>
    /// Will reset any entity that is a bullet
    /// </summary>
    [BurstCompile]
    public struct ResetBulletsJob : IJobForEach<BulletTransformData>
    {
        public void Execute(ref BulletTransformData bulletTransform)
        {
            // Bullets return to a sleeping, hidden state with no motion or timing, and their
            // damage pool refilled to BaseDamage.
            bulletTransform.IsSleeping = true;
            bulletTransform.PreventDrawing = true;
            bulletTransform.Velocity = 0f;
            bulletTransform.FireDelay = 0f;
            bulletTransform.TimeFired = 0f;
            bulletTransform.DamageLeft = bulletTransform.BaseDamage;
        }
    }
}
