/*
 * Processes unit and barricade deaths each battle frame with three jobs scheduled on the same
 * input handle. The first records each newly dead unit once in the human or zombie death queue.
 * The second stops drawing bodies that have been dead for more than ten seconds. The third retires
 * dead barricades and queues a visual effect and a sound when the camera is near. The death queues
 * are created here with persistent allocation and stored on the battle controller, while the
 * system keeps copies of the same handles. Effects and sounds are queued by the jobs and drained
 * on the main thread by the next update, after it completes the previous fence.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

[UpdateInGroup(typeof(SimulationSystemGroup))]
[UpdateAfter(typeof(BulletMoveSystem))]
public class DeathSystem : JobComponentSystem
{
    /// <summary>
    /// Tells OnUpdate whether the queues below exist; OnStopRunning clears it so the next update
    /// recreates them.
    /// </summary>
    private bool _refInit;

    private NativeQueue<int> _humanDeathQueue;
    private NativeQueue<int> _zombieDeathQueue;
    private NativeQueue<int> _barricadeDeathQueue;
    private NativeQueue<Sound3D> _soundsToPlay;
    private NativeQueue<ParticleSpawnData> _barricadeDeathToSpawn;
    private JobHandle _previousFrameFence;
    
    protected override void OnStopRunning()
    {
        base.OnStopRunning();
        // Jobs from the last update may still be writing into these queues, so they must finish
        // before disposal.
        _previousFrameFence.Complete();
        if (_humanDeathQueue.IsCreated)
        {
            _humanDeathQueue.Dispose();
        }
        if (_zombieDeathQueue.IsCreated)
        {
            _zombieDeathQueue.Dispose();
        }
        if (_barricadeDeathQueue.IsCreated)
        {
            _barricadeDeathQueue.Dispose();
        }
        if (_barricadeDeathToSpawn.IsCreated)
        {
            _barricadeDeathToSpawn.Dispose();
        }
        if (_soundsToPlay.IsCreated)
        {
            _soundsToPlay.Dispose();
        }
        _refInit = false;
    }

    protected override JobHandle OnUpdate(JobHandle inputDeps)
    {
        if (BattleController.Instance == null)
        {
            return inputDeps;
        }
        
        // Runs on the first update, and again whenever the controller holds no created human death
        // queue.
        if (!_refInit || !BattleController.Instance.HumanDeathQueue.IsCreated)
        {
            // Release the queues of a previous BattleController before new ones replace them
            OnStopRunning();
            InitReferences();
        }
        if (BattleController.Instance == null || BattleController.Instance.GameState != GameState.Battle)
        {
            return inputDeps;
        }

        if (ParticleManager.Instance == null || BattleController.Instance == null ||
            !BattleController.Instance.HumanDeathQueue.IsCreated ||
            !BattleController.Instance.ZombieDeathQueue.IsCreated)
        {
            return inputDeps;
        }
        
        // The particle and sound queues were filled by last frame's jobs; completing the fence
        // first means no job writes to them while the main thread drains them.
        _previousFrameFence.Complete();
        SpawnParticles();
        PlaySounds();
        
        // Time.time is a main-thread API, so it is read here and copied into the job.
        var timeCache = Time.time;
 
        JobHandle markHumanForDeathJobHandle = new MarkHumanForDeathJob
        {
            Time = timeCache
        }.Schedule(this, inputDeps);
        
        JobHandle markBarricadeForDeathJobHandle = new MarkBarricadeForDeathJob
        {
            ParticlesToSpawn = _barricadeDeathToSpawn.AsParallelWriter(),
            CameraForward = Camera.main.transform.forward,
            CameraPosition = Camera.main.transform.position,
            BarricadeDeathQueue = _barricadeDeathQueue.AsParallelWriter(),
            SoundsToPlay = _soundsToPlay.AsParallelWriter()
        }.Schedule(this, inputDeps);
        

        JobHandle countDeathJob = new CountDeathJob
        {
            HumanDeathQueue = _humanDeathQueue.AsParallelWriter(),
            ZombieDeathQueue = _zombieDeathQueue.AsParallelWriter()
        }.Schedule(this, inputDeps);

        NativeArray<JobHandle> jobHandles = new NativeArray<JobHandle>(4, Allocator.Temp);

        jobHandles[0] = markHumanForDeathJobHandle;
        jobHandles[1] = markBarricadeForDeathJobHandle;
        jobHandles[2] = countDeathJob;

        // One handle covers all three jobs; the next update completes it before draining the
        // queues.
        _previousFrameFence = JobHandle.CombineDependencies(jobHandles);

        jobHandles.Dispose();

        return _previousFrameFence;
    }
    
    

    

    private void SpawnParticles()
    {
        while (_barricadeDeathToSpawn.Count > 0)
        {
            ParticleSpawnData particleSpawnData = _barricadeDeathToSpawn.Dequeue();
            
            // A particle type of -1 or below means no effect is spawned for that barricade.
            if (particleSpawnData.ParticleType > -1)
            {
                ParticleManager.Instance.InstantiateParticleFX(
                    (ParticleFXType)particleSpawnData.ParticleType,
                    particleSpawnData.Position, particleSpawnData.Forward, 0);
            }
        }
    }

    private void PlaySounds()
    {
        while (_soundsToPlay.Count > 0)
        {
            // Moves each queued sound into the FMOD manager's list, leaving the queue empty.
            FMODManager.Instance.SoundsToPlay.Add(_soundsToPlay.Dequeue());
        }
    }

    private void InitReferences()
    {
        // These persistent queues last across frames until OnStopRunning disposes them through the
        // copies held below.
        BattleController.Instance.HumanDeathQueue = new NativeQueue<int>(Allocator.Persistent);
        BattleController.Instance.ZombieDeathQueue = new NativeQueue<int>(Allocator.Persistent);
        BattleController.Instance.BarricadesDeathQueue = new NativeQueue<int>(Allocator.Persistent);
        
        _humanDeathQueue = BattleController.Instance.HumanDeathQueue;
        _zombieDeathQueue = BattleController.Instance.ZombieDeathQueue;
        _barricadeDeathQueue = BattleController.Instance.BarricadesDeathQueue;
        _barricadeDeathToSpawn = new NativeQueue<ParticleSpawnData>(Allocator.Persistent);
        _soundsToPlay = new NativeQueue<Sound3D>(Allocator.Persistent);
        
        _refInit = true;
    }

    [BurstCompile]
    public struct CountDeathJob : IJobForEach<HealthData, DeathCountData, UnitCaracData, UnitTransformData>
    {
        public NativeQueue<int>.ParallelWriter HumanDeathQueue;
        public NativeQueue<int>.ParallelWriter ZombieDeathQueue;

        public void Execute([ReadOnly] ref HealthData healthData, ref DeathCountData deathCountData,
            [ReadOnly] ref UnitCaracData unitCaracData, ref UnitTransformData unitTransformData)
        {
            // Only dead units are counted, and the DeathCounted flag keeps a unit from being
            // enqueued again on later frames.
            if (healthData.HealthValue > 0)
            {
                return;
            }

            if (deathCountData.DeathCounted)
            {
                return;
            }

            if (unitCaracData.IsZombie)
            {
                // Adds one entry per newly dead unit; the stored value is always 1.
                ZombieDeathQueue.Enqueue(1);
                // A dead zombie is turned to face the direction stored at its death.
                unitTransformData.Forward = healthData.DeathDirection;
            }
            else
            {
                HumanDeathQueue.Enqueue(1);
            }

            deathCountData.DeathCounted = true;
        }
    }

    [BurstCompile]
    public struct MarkHumanForDeathJob : IJobForEach<HealthData, TextureAnimatorData>
    {
        [ReadOnly] public float Time;

        public void Execute([ReadOnly] ref HealthData healthData, ref TextureAnimatorData textureAnimatorData)
        {
            if (healthData.HealthValue > 0)
            {
                return;
            }

            if (textureAnimatorData.PreventDrawing)
            {
                return;
            }

            // Hides the body once more than 10 seconds have passed since death. With TimeOfDeath
            // 5, a Time of 15.5 gives 10.5 and hides it, while a Time of 15 gives exactly 10 and
            // waits.
            if (!(Time - healthData.TimeOfDeath > 10))
            {
                return;
            }

            // Once this is set, the early return above skips the entity on later frames.
            textureAnimatorData.PreventDrawing = true;
        }
    }

    [BurstCompile]
    public struct MarkBarricadeForDeathJob : IJobForEach<HealthData, BarricadeTransformData>
    {
        public NativeQueue<int>.ParallelWriter BarricadeDeathQueue;
        public NativeQueue<ParticleSpawnData>.ParallelWriter ParticlesToSpawn;
        public NativeQueue<Sound3D>.ParallelWriter SoundsToPlay;
        [ReadOnly] public float3 CameraPosition;
        [ReadOnly] public float3 CameraForward;

        public void Execute([ReadOnly] ref HealthData healthData, ref BarricadeTransformData barricadeTransformData)
        {
            if (healthData.HealthValue > 0)
            {
                return;
            }

            if (barricadeTransformData.PreventDrawing)
            {
                return;
            }

            // Unit vector from the camera to the barricade center. normalizesafe returns zero when
            // the camera sits on the center, which makes dot 0, so no effect is queued.
            float3 characterToCameraVec = math.normalizesafe(barricadeTransformData.CenterPosition - CameraPosition);
            float dot = math.dot(CameraForward, characterToCameraVec);
                    
            // dot is the cosine of the angle off the camera's forward, so 0.45 keeps barricades
            // within about 63 degrees of the view direction, and only within 100 units.
            if (dot > 0.45f && math.distance(CameraPosition, barricadeTransformData.CenterPosition) < 100f)
            {
                ParticleSpawnData particleSpawnData = new ParticleSpawnData();
                particleSpawnData.ParticleType = barricadeTransformData.DeathParticleType;
                particleSpawnData.Position = barricadeTransformData.CenterPosition;
                particleSpawnData.Forward = new float3(0, 1, 0);
                ParticlesToSpawn.Enqueue(particleSpawnData);
            }
            
            // The sound uses a tighter 30-unit radius and ignores which way the camera faces.
            if (math.distance(barricadeTransformData.CenterPosition, CameraPosition) < 30f)
            {
                Sound3D sound3D = default;
                sound3D.SoundType = (int)E_SoundType.BarricadeDestroyed;
                sound3D.WorldPosition = barricadeTransformData.CenterPosition;
                sound3D.UnitType = (int)UnitType.Invalid;
                SoundsToPlay.Enqueue(sound3D);
            }
            // With PreventDrawing set, the check above skips this barricade from now on, so its
            // effect, sound and death entry are produced once.
            barricadeTransformData.PreventDrawing = true;
            BarricadeDeathQueue.Enqueue(1);
        }
    }
}
