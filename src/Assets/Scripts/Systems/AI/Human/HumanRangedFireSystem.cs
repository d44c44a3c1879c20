/*
 * Fires volleys of pooled bullets for living units that have a target roughly ahead and an expired
 * cooldown, and turns those shots into muzzle-flash and sound requests for the main thread. Each
 * frame, OnUpdate first completes the job scheduled the frame before. It then drains the two
 * persistent queues that job filled into ParticleManager and FMODManager, and schedules a new
 * HumanRangedFireJob that writes into the same queues, so effects appear one frame after the shot.
 * The system runs after HumanTargetSystem, whose TargetData the job reads. The queues are created
 * on the first update and disposed when the system stops running.
 */
using Unity.Entities;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Burst;
using UnityEngine;

[UpdateInGroup(typeof(SimulationSystemGroup))]
[UpdateAfter(typeof(HumanTargetSystem))]
public class HumanRangedFireSystem : JobComponentSystem
{
    /// <summary>
    /// False until InitReferences has created the queues; OnStopRunning sets it back so that a
    /// restart allocates fresh ones.
    /// </summary>
    private bool _refInit = false;

    /// <summary>
    /// Handle of the last scheduled job; it must be completed before the queues it writes to are
    /// read or disposed.
    /// </summary>
    private JobHandle _previousFrameFence;

    /// <summary>
    /// Filled in parallel by the job and emptied on the main thread in SpawnParticles, because
    /// particles are only instantiated there.
    /// </summary>
    private NativeQueue<ParticleSpawnData> _muzzleFlashToSpawn;
    private NativeQueue<Sound3D> _soundsToPlay;

    protected override void OnStopRunning()
    {
        base.OnStopRunning();

        // Wait for the in-flight job before disposing the queues it may still be writing to.
        _previousFrameFence.Complete();

        if (_muzzleFlashToSpawn.IsCreated)
        {
            _muzzleFlashToSpawn.Dispose();
        }
        if (_soundsToPlay.IsCreated)
        {
            _soundsToPlay.Dispose();
        }
        _refInit = false;
    }

    protected override JobHandle OnUpdate(JobHandle inputDeps)
    {
        // The queues are created before the battle check, so they exist even while the system
        // idles before the battle starts.
        if (!_refInit)
        {
            InitReferences();
        }
        if (BattleController.Instance == null || !BattleController.Instance.BattleStarted)
        {
            return inputDeps;
        }

        //Only instantiate particles from the main thread
        if (ParticleManager.Instance == null)
        {
            return inputDeps;
        }

        // Completing last frame's job is what makes dequeuing safe here, and both queues are empty
        // again before the new job starts writing.
        _previousFrameFence.Complete();
        SpawnParticles();
        PlaySounds();

        //schedule the job
        var handle = new HumanRangedFireJob()
        {
            Time = UnityEngine.Time.time,
            BulletTransformData = GetComponentDataFromEntity<BulletTransformData>(false),
            UnitBulletBuffers = GetBufferFromEntity<UnitBulletBufferElement>(false),
            ParticlesToSpawn = _muzzleFlashToSpawn.AsParallelWriter(),
            CameraForward = UnityEngine.Camera.main.transform.forward,
            CameraPosition = UnityEngine.Camera.main.transform.position,
            SoundsToPlay = _soundsToPlay.AsParallelWriter()

        }.Schedule(this, inputDeps);
        // Kept so that the next update and OnStopRunning can wait on this job.
        _previousFrameFence = handle;

        return _previousFrameFence;
    }

    private void SpawnParticles()
    {
        // Drains everything the previous job queued; the particle type travels as an int and is
        // cast back to ParticleFXType here.
        while (_muzzleFlashToSpawn.Count > 0)
        {
            ParticleSpawnData data = _muzzleFlashToSpawn.Dequeue();
            ParticleManager.Instance.InstantiateParticleFX((ParticleFXType)data.ParticleType, data.Position, data.Forward, data.ParticleStartDelay);
        }
    }

    private void PlaySounds()
    {
        while(_soundsToPlay.Count > 0)
        {
            // Sounds are only handed over to FMODManager's SoundsToPlay list here; nothing is
            // played from this system.
            FMODManager.Instance.SoundsToPlay.Add(_soundsToPlay.Dequeue());
        }
    }

    private void InitReferences()
    {
        _muzzleFlashToSpawn = new NativeQueue<ParticleSpawnData>(Allocator.Persistent);
        _soundsToPlay = new NativeQueue<Sound3D>(Allocator.Persistent);

        _refInit = true;
    }

    /// <summary>
    /// Burst-compiled per-unit job that reads the target, cooldown and spread settings and wakes
    /// sleeping bullets from the unit's own bullet buffer.
    /// </summary>
    [BurstCompile]
    public struct HumanRangedFireJob : IJobForEachWithEntity<UnitTransformData, TargetData, UnitCaracData, HumanRangedData, HealthData, AnimTriggerData>
    {
        [ReadOnly]
        public float Time;

        public NativeQueue<Sound3D>.ParallelWriter SoundsToPlay;

        /// <summary>
        /// Writing through these lookups from a parallel job needs this attribute; the job only
        /// writes to bullets it finds in the current unit's buffer.
        /// </summary>
        [NativeDisableParallelForRestriction]
        public BufferFromEntity<UnitBulletBufferElement> UnitBulletBuffers;

        [NativeDisableParallelForRestriction]
        public ComponentDataFromEntity<BulletTransformData> BulletTransformData;

        public NativeQueue<ParticleSpawnData>.ParallelWriter ParticlesToSpawn;

        [ReadOnly]
        public float3 CameraPosition;
        [ReadOnly]
        public float3 CameraForward;

        public void Execute(Entity unitEntity, int index, [ReadOnly] ref UnitTransformData unitTransformData, [ReadOnly] ref TargetData targetData,
            [ReadOnly] ref UnitCaracData unitCaracData, ref HumanRangedData humanRangedData, [ReadOnly] ref HealthData healthData,
            ref AnimTriggerData animTriggerData)
        {
            // Dead units never fire.
            if (healthData.HealthValue <= 0)
            {
                return;
            }
            // A unit fires only when it has a target and no attack trigger is pending; once a
            // bullet leaves, TriggerAttack is set and this unit is skipped until something clears
            // it.
            if (targetData.TargetEntityIndex > -1 && !animTriggerData.TriggerAttack)
            {
                //Check if entity is on sight
                float3 attackerForward = unitTransformData.Forward;
                float3 attackerToTargetDir = targetData.TargetPosition - unitTransformData.Position;

                // A dot product above 0.9 means the target lies within about 26 degrees of the
                // unit's facing; normalizesafe returns zero for a target at the unit's own
                // position, which fails the test.
                if (math.dot(attackerForward, math.normalizesafe(attackerToTargetDir)) > 0.9f)
                {
                    //Check cooldown
                    if (Time - humanRangedData.LastTimeFired > unitCaracData.AttackCooldown)
                    {
                        //Fire
                        humanRangedData.LastTimeFired = Time;

                        // LastTimeFired is updated before any bullet is found, so the cooldown
                        // restarts and the sound is queued even when no sleeping bullet is found
                        // below; the sound is only queued within 100 units of the camera.
                        if (math.distance(unitTransformData.Position, CameraPosition) < 100f)
                        {
                            Sound3D fireSound = new Sound3D();
                            fireSound.SoundType = (int)E_SoundType.HumanFire;
                            fireSound.WorldPosition = unitTransformData.Position;
                            fireSound.UnitType = unitTransformData.UnitType;
                            SoundsToPlay.Enqueue(fireSound);
                        }

                        //Determine angle between the different bullets
                        float minAngle = math.radians(-humanRangedData.FireAngle + humanRangedData.FireAngle / humanRangedData.NbBulletsToFire);
                        // Bullets spread evenly across twice FireAngle, centred on the target
                        // direction: with FireAngle 30 and 3 bullets, minAngle is -20 degrees and
                        // the step is 20 degrees, giving -20, 0 and 20 degrees.
                        float angleBetweenBullets = math.radians(humanRangedData.FireAngle * 2 / humanRangedData.NbBulletsToFire);

                        //We calculate a rotation to make the first bullet follow the next equation : current minimum angle + sum of angle increaments for each bullet that is fired before
                        //Then we rotate it again each time we are creating a new projectile
                        float3 attackerToTargetPosition = targetData.TargetPosition - unitTransformData.Position;
                        // Zero when the target stands on the unit, in which case every bullet
                        // direction and velocity is zero as well.
                        float3 attackerToTargetNormalized = math.normalizesafe(attackerToTargetPosition);

                        // Holds the most recent bullet woken; its position places the single
                        // muzzle flash when there is no per-bullet delay.
                        BulletTransformData lastBulletFired = new BulletTransformData();

                        bool fired = false;
                        // With a delay between bullets, each shot gets its own delayed flash
                        // inside the loop; without one, a single flash is spawned after the loop.
                        bool hasAnimDelay = humanRangedData.DelayBetweenBullets > 0f;
                        //Search for an available bullet
                        for (int i = 0; i < humanRangedData.NbBulletsToFire; i++)
                        {
                            Entity availableBullet = Entity.Null;
                            // The buffer is rescanned for every bullet, and the one woken in the
                            // previous iteration was already written back as awake, so each scan
                            // picks a different pooled bullet. When none is sleeping, the
                            // iteration does nothing.
                            DynamicBuffer<UnitBulletBufferElement> bulletBuffer = UnitBulletBuffers[unitEntity];
                            for (int j = 0; j < bulletBuffer.Length; j++)
                            {
                                Entity bulletEntity = bulletBuffer[j].Value;
                                if (BulletTransformData[bulletEntity].IsSleeping)
                                {
                                    availableBullet = bulletEntity;
                                    break;
                                }
                            }
                            //Enable it if any found
                            if (availableBullet != Entity.Null)
                            {
                                animTriggerData.TriggerAttack = true;

                                BulletTransformData availableBulletData = BulletTransformData[availableBullet];
                                // Spawn point is BulletSpawnOffsetY up, BulletSpawnOffsetZ along
                                // forward, and BulletSpawnOffsetX along forward turned 90 degrees
                                // about Y, which is +x when forward is +z.
                                availableBulletData.Position = unitTransformData.Position + new float3(0, 1, 0) * unitCaracData.BulletSpawnOffsetY
                                     + unitTransformData.Forward * unitCaracData.BulletSpawnOffsetZ + math.mul(quaternion.Euler(0, math.radians(90), 0), unitTransformData.Forward) * unitCaracData.BulletSpawnOffsetX;
                                // The detection start is the unit's own position, not the offset
                                // spawn point.
                                availableBulletData.LastFrameDetectionEndPoint = unitTransformData.Position;
                                // Rotates the target direction by minAngle and then by i steps, so
                                // bullet i points at minAngle + i * angleBetweenBullets about the
                                // Y axis.
                                float3 rotation = math.mul(quaternion.Euler(0, angleBetweenBullets * i, 0), math.mul(quaternion.Euler(0, minAngle, 0), attackerToTargetNormalized));
                                availableBulletData.Forward = rotation;
                                // Flattening y keeps the bullet horizontal; Forward is not
                                // renormalised afterwards, so a target above or below shortens
                                // both Forward and Velocity.
                                availableBulletData.Forward.y = 0;
                                availableBulletData.Velocity = availableBulletData.Forward * availableBulletData.Speed;
                                availableBulletData.IsSleeping = false;
                                availableBulletData.PreventDrawing = true;
                                // Staggers the volley: with DelayBetweenBullets 0.1, bullets 0, 1
                                // and 2 get delays of 0, 0.1 and 0.2.
                                availableBulletData.FireDelay = humanRangedData.DelayBetweenBullets * i;
                                availableBulletData.TimeFired = Time;

                                // Written back immediately so that the next iteration's search
                                // sees this bullet as awake.
                                BulletTransformData[availableBullet] = availableBulletData;

                                //Save last bullet position for particle spawn
                                lastBulletFired = availableBulletData;

                                fired = true;

                                //If anim trigger delay, spawn particle here
                                if (hasAnimDelay)
                                {
                                    float3 bulletPos = lastBulletFired.Position;
                                    float3 bulletToCameraDir = bulletPos - CameraPosition;

                                    // A flash is only requested when the bullet lies within about
                                    // 63 degrees of the camera's view direction (dot above 0.45)
                                    // and closer than 100 units.
                                    if (math.dot(CameraForward, math.normalizesafe(bulletToCameraDir)) > 0.45f
                                        && math.distance(CameraPosition, bulletPos) < 100f)
                                    {
                                        ParticleSpawnData spawnData = new ParticleSpawnData();
                                        spawnData.ParticleType = unitCaracData.ShootParticleType;
                                        spawnData.Position = bulletPos;
                                        spawnData.Forward = unitTransformData.Forward;
                                        // Matches the bullet's FireDelay so that the flash appears
                                        // together with its shot.
                                        spawnData.ParticleStartDelay = humanRangedData.DelayBetweenBullets * i;
                                        ParticlesToSpawn.Enqueue(spawnData);
                                    }
                                }
                            }
                        }
                        //If no animation trigger delay, spawn only one particle
                        if (!hasAnimDelay && fired)
                        {

                            // Uses the last woken bullet's position; fired guarantees that it was
                            // actually set.
                            float3 bulletPos = lastBulletFired.Position;
                            float3 bulletToCameraDir = bulletPos - CameraPosition;

                            if (math.dot(CameraForward, math.normalizesafe(bulletToCameraDir)) > 0.45f
                                && math.distance(CameraPosition, bulletPos) < 100f)
                            {
                                ParticleSpawnData spawnData = new ParticleSpawnData();
                                spawnData.ParticleType = unitCaracData.ShootParticleType;
                                spawnData.Position = bulletPos;
                                spawnData.Forward = unitTransformData.Forward;
                                ParticlesToSpawn.Enqueue(spawnData);
                            }
                        }
                    }
                }
            }
        }
    }
}
