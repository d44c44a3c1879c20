using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// The units' animation clock. Each unit loops its idle or move clip, plays its attack clip when triggered (raising the
/// attack hit event when the clip reaches its hit time) and plays its death clip once when dead.
/// Clip lengths and hit times come from the baked animations of each unit type.
/// </summary>
[UpdateInGroup(typeof(PresentationSystemGroup))]
public class TextureAnimatorSystem : JobComponentSystem
{
    public const int IdleAnimationId = 0;
    public const int MoveAnimationId = 1;
    public const int AttackAnimationId = 2;
    public const int DeathAnimationId = 3;
    public const int AnimationsPerUnitType = 4;

    protected override JobHandle OnUpdate(JobHandle inputDeps)
    {
        if (BattleController.Instance == null || BakedAnimationsManager.Instance == null)
        {
            return inputDeps;
        }

        BakedAnimationsAsset[] bakedAnimationsAssets = BakedAnimationsManager.Instance.BakedAnimationsAssets;
        NativeArray<float> animationLengths = new NativeArray<float>(bakedAnimationsAssets.Length * AnimationsPerUnitType, Allocator.TempJob);
        NativeArray<float> attackHitTimes = new NativeArray<float>(bakedAnimationsAssets.Length, Allocator.TempJob);
        for (int unitType = 0; unitType < bakedAnimationsAssets.Length; unitType++)
        {
            for (int animationId = 0; animationId < AnimationsPerUnitType; animationId++)
            {
                animationLengths[unitType * AnimationsPerUnitType + animationId] = bakedAnimationsAssets[unitType].AnimationLengths[animationId];
            }
            attackHitTimes[unitType] = bakedAnimationsAssets[unitType].AttackHitNormalizedTime;
        }

        return new TextureAnimatorJob
        {
            DeltaTime = Time.deltaTime,
            AnimationLengths = animationLengths,
            AttackHitTimes = attackHitTimes
        }.Schedule(this, inputDeps);
    }

    [BurstCompile]
    public struct TextureAnimatorJob : IJobForEach<TextureAnimatorData, UnitTransformData, RigidbodyData, HealthData, AnimTriggerData, AnimEventTriggerData>
    {
        [ReadOnly]
        public float DeltaTime;

        [ReadOnly, DeallocateOnJobCompletion]
        public NativeArray<float> AnimationLengths;

        [ReadOnly, DeallocateOnJobCompletion]
        public NativeArray<float> AttackHitTimes;

        public void Execute(ref TextureAnimatorData textureAnimatorData, ref UnitTransformData unitTransformData, [ReadOnly] ref RigidbodyData rigidbodyData,
            [ReadOnly] ref HealthData healthData, ref AnimTriggerData animTriggerData, ref AnimEventTriggerData animEventTriggerData)
        {
            if (healthData.HealthValue <= 0)
            {
                //The death clip plays once
                if (textureAnimatorData.CurrentAnimationId != DeathAnimationId)
                {
                    StartClip(ref textureAnimatorData, DeathAnimationId);
                }
                PlayClipOnce(ref textureAnimatorData);
            }
            else if (animTriggerData.TriggerAttack)
            {
                //The trigger starts the attack clip and is consumed
                animTriggerData.TriggerAttack = false;
                StartClip(ref textureAnimatorData, AttackAnimationId);
            }
            else if (textureAnimatorData.CurrentAnimationId == AttackAnimationId && !textureAnimatorData.AnimEnded)
            {
                float previousTime = textureAnimatorData.AnimationNormalizedTime;
                PlayClipOnce(ref textureAnimatorData);

                float hitTime = AttackHitTimes[textureAnimatorData.UnitType];
                if (previousTime < hitTime && textureAnimatorData.AnimationNormalizedTime >= hitTime)
                {
                    animEventTriggerData.AttackHitTriggered = true;
                }
            }
            else
            {
                //Idle or move loop
                textureAnimatorData.CurrentAnimationId = math.length(rigidbodyData.Velocity) > 0f ? MoveAnimationId : IdleAnimationId;
                textureAnimatorData.AnimEnded = false;
                float loopTime = textureAnimatorData.AnimationNormalizedTime + DeltaTime / GetClipLength(textureAnimatorData);
                textureAnimatorData.AnimationNormalizedTime = loopTime - (int)loopTime;
            }

            unitTransformData.CurrentAnimIsLoopOrAnimEnded = textureAnimatorData.CurrentAnimationId == IdleAnimationId
                || textureAnimatorData.CurrentAnimationId == MoveAnimationId
                || textureAnimatorData.AnimEnded;
        }

        private void StartClip(ref TextureAnimatorData textureAnimatorData, int animationId)
        {
            textureAnimatorData.CurrentAnimationId = animationId;
            textureAnimatorData.AnimationNormalizedTime = 0f;
            textureAnimatorData.AnimEnded = false;
        }

        private void PlayClipOnce(ref TextureAnimatorData textureAnimatorData)
        {
            textureAnimatorData.AnimationNormalizedTime = math.min(1f, textureAnimatorData.AnimationNormalizedTime + DeltaTime / GetClipLength(textureAnimatorData));
            textureAnimatorData.AnimEnded = textureAnimatorData.AnimationNormalizedTime >= 1f;
        }

        private float GetClipLength(TextureAnimatorData textureAnimatorData)
        {
            return AnimationLengths[textureAnimatorData.UnitType * AnimationsPerUnitType + textureAnimatorData.CurrentAnimationId];
        }
    }
}
