/*
 * Each OnUpdate does nothing until both the BattleController and BakedAnimationsManager singletons
 * exist. It then builds one InstancedMeshDrawer per UnitType on first use and draws on the main
 * thread. Only afterwards does it schedule the job that advances the clocks, so drawing uses the
 * unit data from before this update's job. The clip table is flattened into TempJob arrays on
 * every update, and the job frees them. The drawers are disposed when the system stops running or
 * is destroyed, and the null dictionary then makes the next update rebuild them.
 */
using System.Collections.Generic;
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
/// It then hands each unit type's units in front of the camera to its drawer, with the mesh and material of the type's
/// character prefab, until their bodies are hidden.
/// </summary>
[UpdateInGroup(typeof(PresentationSystemGroup))]
public class TextureAnimatorSystem : JobComponentSystem
{
    /// <summary>
    /// These ids are offsets inside a unit type's block of lengths and match the order of
    /// BakedAnimationsAsset.AnimationLengths.
    /// </summary>
    public const int IdleAnimationId = 0;
    public const int MoveAnimationId = 1;
    public const int AttackAnimationId = 2;
    public const int DeathAnimationId = 3;
    /// <summary>
    /// This is the stride of the flattened lengths array. For example, type 2's death clip sits at
    /// 2*4+3 = 11.
    /// </summary>
    public const int AnimationsPerUnitType = 4;

    /// <summary>
    /// Null until the first update that passes the singleton check, and null again after
    /// DisposeDrawers.
    /// </summary>
    private Dictionary<UnitType, InstancedMeshDrawer> _drawersPerUnitType;

    protected override void OnStopRunning()
    {
        base.OnStopRunning();
        DisposeDrawers();
    }

    protected override void OnDestroy()
    {
        DisposeDrawers();
    }

    protected override JobHandle OnUpdate(JobHandle inputDeps)
    {
        if (BattleController.Instance == null || BakedAnimationsManager.Instance == null)
        {
            return inputDeps;
        }

        if (_drawersPerUnitType == null)
        {
            InitializeDrawers();
        }
        DrawUnits();

        // The position of an asset in this array is the unit type that
        // TextureAnimatorData.UnitType indexes by. Each asset needs at least four lengths.
        BakedAnimationsAsset[] bakedAnimationsAssets = BakedAnimationsManager.Instance.BakedAnimationsAssets;
        // Both arrays are freed by the job's DeallocateOnJobCompletion fields, not here.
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

    private void InitializeDrawers()
    {
        _drawersPerUnitType = new Dictionary<UnitType, InstancedMeshDrawer>();
        // UnitType.Invalid is the only value skipped. Each prefab is instantiated just long enough
        // to read the shared mesh and material of its first MeshRenderer and MeshFilter. The
        // shared assets outlive the destroyed copy.
        foreach (UnitType type in System.Enum.GetValues(typeof(UnitType)))
        {
            if (type == UnitType.Invalid)
            {
                continue;
            }

            var character = GameObject.Instantiate(CharacterPrefabManager.Instance.GetCharacterPrefab(type));
            Material material = character.GetComponentInChildren<MeshRenderer>().sharedMaterial;
            Mesh mesh = character.GetComponentInChildren<MeshFilter>().sharedMesh;
            _drawersPerUnitType.Add(type, new InstancedMeshDrawer(mesh, material));
            GameObject.Destroy(character);
        }
    }

    private void DisposeDrawers()
    {
        if (_drawersPerUnitType != null)
        {
            foreach (InstancedMeshDrawer drawer in _drawersPerUnitType.Values)
            {
                drawer.Dispose();
            }
            _drawersPerUnitType = null;
        }
    }

    private void DrawUnits()
    {
        // Requires a camera tagged MainCamera. Its position and forward are taken once for all
        // types.
        float3 cameraPosition = Camera.main.transform.position;
        float3 cameraForward = Camera.main.transform.forward;
        EntityQuery query = GetEntityQuery(ComponentType.ReadOnly<UnitTypeFilterData>(), ComponentType.ReadOnly<UnitTransformData>(),
                                           ComponentType.ReadOnly<TextureAnimatorData>());

        foreach (KeyValuePair<UnitType, InstancedMeshDrawer> pair in _drawersPerUnitType)
        {
            // The shared-component filter limits both arrays to one type, and they come from the
            // same filtered query, so index i refers to the same unit in each.
            query.SetFilter(new UnitTypeFilterData { UnitType = (int)pair.Key });
            NativeArray<UnitTransformData> unitTransforms = query.ToComponentDataArray<UnitTransformData>(Allocator.TempJob);
            NativeArray<TextureAnimatorData> textureAnimators = query.ToComponentDataArray<TextureAnimatorData>(Allocator.TempJob);

            // The lists are refilled every frame, so units that leave view or are hidden drop out
            // at once.
            pair.Value.ObjectPositions.Clear();
            pair.Value.ObjectRotations.Clear();
            for (int i = 0; i < unitTransforms.Length; i++)
            {
                UnitTransformData unit = unitTransforms[i];
                // A unit is drawn only when the direction to it is within about 63 degrees of the
                // camera's forward, since the cosine is 0.45. A unit exactly at the camera gives a
                // zero direction, a dot of 0, and is skipped.
                if (textureAnimators[i].PreventDrawing || math.dot(cameraForward, math.normalizesafe(unit.Position - cameraPosition)) <= 0.45f)
                {
                    continue;
                }
                // The w component carries the unit's scale.
                pair.Value.ObjectPositions.Add(new float4(unit.Position, unit.Scale));
                pair.Value.ObjectRotations.Add(quaternion.LookRotation(unit.Forward, new float3(0, 1, 0)));
            }
            pair.Value.Draw();

            unitTransforms.Dispose();
            textureAnimators.Dispose();
        }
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

        /// <summary>
        /// The branches are checked in priority order: death, then a new attack trigger, then a
        /// running attack, then the idle or move loop.
        /// </summary>
        public void Execute(ref TextureAnimatorData textureAnimatorData, ref UnitTransformData unitTransformData, [ReadOnly] ref RigidbodyData rigidbodyData,
            [ReadOnly] ref HealthData healthData, ref AnimTriggerData animTriggerData, ref AnimEventTriggerData animEventTriggerData)
        {
            if (healthData.HealthValue <= 0)
            {
                //The death clip plays once
                if (textureAnimatorData.CurrentAnimationId != DeathAnimationId)
                {
                    // The id check starts the death clip only once. After that its time stays
                    // clamped at 1 and AnimEnded stays true.
                    StartClip(ref textureAnimatorData, DeathAnimationId);
                }
                PlayClipOnce(ref textureAnimatorData);
            }
            else if (animTriggerData.TriggerAttack)
            {
                //The trigger starts the attack clip and is consumed
                animTriggerData.TriggerAttack = false;
                // On the trigger frame the time is only reset, not advanced. A trigger during an
                // attack restarts the clip from 0.
                StartClip(ref textureAnimatorData, AttackAnimationId);
            }
            else if (textureAnimatorData.CurrentAnimationId == AttackAnimationId && !textureAnimatorData.AnimEnded)
            {
                float previousTime = textureAnimatorData.AnimationNormalizedTime;
                PlayClipOnce(ref textureAnimatorData);

                float hitTime = AttackHitTimes[textureAnimatorData.UnitType];
                // The hit event fires only on the frame that crosses the hit time. For example,
                // with a hit time of 0.5, a 1 s clip and a step of 0.0167, going from 0.49 to
                // 0.5067 fires it once.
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
                // An attack that has ended falls through to here with a time of 1. Adding the step
                // and keeping the fraction continues the loop from just past 0.
                float loopTime = textureAnimatorData.AnimationNormalizedTime + DeltaTime / GetClipLength(textureAnimatorData);
                // Keeps only the fraction, even for a large step. For example, 0.98 + 0.05 = 1.03
                // gives 0.03, and 2.5 gives 0.5.
                textureAnimatorData.AnimationNormalizedTime = loopTime - (int)loopTime;
            }

            // True for a looping clip or a one-shot clip that has reached its end.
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
            // Clamped at 1. For example, a 1.5 s clip at a step of 0.5 s goes 0.333, 0.667, then
            // 1.0, where it ends.
            textureAnimatorData.AnimationNormalizedTime = math.min(1f, textureAnimatorData.AnimationNormalizedTime + DeltaTime / GetClipLength(textureAnimatorData));
            textureAnimatorData.AnimEnded = textureAnimatorData.AnimationNormalizedTime >= 1f;
        }

        private float GetClipLength(TextureAnimatorData textureAnimatorData)
        {
            return AnimationLengths[textureAnimatorData.UnitType * AnimationsPerUnitType + textureAnimatorData.CurrentAnimationId];
        }
    }
}
