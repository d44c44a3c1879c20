/*
 * Turns each living unit's facing a little every frame: toward its target when it has one and its
 * animation allows, otherwise toward its movement direction. It schedules one job per update, and
 * only while the game is in the Battle state.
 */
using Unity.Entities;
using Unity.Collections;
using Unity.Burst;
using Unity.Mathematics;
using Unity.Jobs;

[UpdateInGroup(typeof(SimulationSystemGroup))]
[UpdateBefore(typeof(PhysicsSystem))]
[UpdateAfter(typeof(ZombieNavigationSystem))]
public class LookAtSystem : JobComponentSystem
{
    private JobHandle _previousFrameFence;

    protected override void OnStopRunning()
    {
        base.OnStopRunning();

        // Waits for the last scheduled job so it is not left running after the system stops.
        _previousFrameFence.Complete();
    }

    protected override JobHandle OnUpdate(JobHandle inputDeps)
    {
        if (BattleController.Instance == null || BattleController.Instance.GameState != GameState.Battle)
        {
            return inputDeps;
        }

        var handle = new ApplyLookAtJob()
        {
            DeltaTime = UnityEngine.Time.deltaTime
        }.Schedule(this, inputDeps);
        _previousFrameFence = handle;

        return _previousFrameFence;
    }

    [BurstCompile]
    public struct ApplyLookAtJob : IJobForEach<UnitTransformData, RigidbodyData, TargetData, CharacterData, HealthData, TextureAnimatorData>
    {
        [ReadOnly]
        public float DeltaTime;

        public void Execute(ref UnitTransformData unitTransformData, [ReadOnly] ref RigidbodyData rigidbodyData, [ReadOnly] ref TargetData targetData,
            [ReadOnly] ref CharacterData characterData, [ReadOnly] ref HealthData healthData, [ReadOnly] ref TextureAnimatorData textureAnimatorData)
        {
            if (healthData.HealthValue <= 0)
            {
                return;
            }

            // Facing the target wins, but only while animation 0 or 1 plays or the current
            // animation has ended; otherwise even a unit with a target turns toward its velocity.
            // Both branches lerp by 4 * DeltaTime, about 0.064 of the remaining turn at 60 frames
            // per second, and a still unit without a target keeps its facing.
            if (targetData.TargetEntityIndex > -1 && CurrentAnimIsLoopOrAnimEnded(textureAnimatorData))
            {
                //Human looking at target
                unitTransformData.Forward = math.lerp(unitTransformData.Forward, math.normalizesafe(targetData.TargetPosition - unitTransformData.Position), 4 * DeltaTime);
            }
            else if (math.length(rigidbodyData.Velocity) > 0)
            {
                //Zombies/players looking at destination
                unitTransformData.Forward = math.lerp(unitTransformData.Forward, math.normalizesafe(rigidbodyData.Velocity), 4 * DeltaTime);
            }
        }

        /// <summary>
        /// Keeps a unit from turning toward its target partway through an animation other than 0 or
        /// 1.
        /// </summary>
        private bool CurrentAnimIsLoopOrAnimEnded(TextureAnimatorData animationData)
        {
            return animationData.CurrentAnimationId == 0 || animationData.CurrentAnimationId == 1 || animationData.AnimEnded;
        }

    }
}
