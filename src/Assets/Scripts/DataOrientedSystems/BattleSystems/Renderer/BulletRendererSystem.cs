/*
 * Draws bullets with instanced rendering, using one drawer per bullet type. On the first update it
 * instantiates each type's prefab once to take its mesh and shared material, then destroys the
 * copy. Each update completes last frame's culling jobs and lets every drawer draw. It then, for
 * each type, copies the matching bullets' transforms and schedules a single-threaded job that
 * keeps bullets roughly in front of the camera. That job writes their position, scale and rotation
 * into the drawer's lists. The combined handle of these jobs is returned and completed at the
 * start of the next update, before the drawers and their lists are used again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataOrientedDataHolder;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Rendering;
using UnityEngine;
using Random = Unity.Mathematics.Random;

[UpdateInGroup(typeof(PresentationSystemGroup))]
[UpdateAfter(typeof(BarricadeRendererSystem))]
public class BulletRendererSystem : JobComponentSystem
{
    private JobHandle _previousFrameFence;
    /// <summary>
    /// Keyed by bullet type and rebuilt by Initialize after each start. Its entries own native data
    /// that OnStopRunning and OnDestroy release.
    /// </summary>
    public Dictionary<BulletType, DataPerBulletType> PerBulletTypeDataHolder;
    
    public bool Initialized;
    /// <summary>
    /// Sum of UnitToDrawCount over all drawers for the current update.
    /// </summary>
    public int Lod0Count = 0;
    

    protected override void OnStartRunning()
    {
        base.OnStartRunning();
        // Forces the next update to rebuild the per-type data.
        Initialized = false;
    }

    protected override void OnStopRunning()
    {
        base.OnStopRunning();
        _previousFrameFence.Complete();
        if (PerBulletTypeDataHolder != null)
        {
            foreach (KeyValuePair<BulletType, DataPerBulletType> kvp in PerBulletTypeDataHolder)
            {
                kvp.Value.Dispose();
            }
        }
    }
    
    private void Initialize()
    {
        if (Initialized)
        {
            return;
        }

        PerBulletTypeDataHolder = new Dictionary<BulletType, DataPerBulletType>();
        // Creates one entry per value of BulletType.
        foreach (BulletType type in Enum.GetValues(typeof(BulletType)))
        {
            InstantiatePerBulletTypeData(type);
        }
        Initialized = true;
    }
    
    private void InstantiatePerBulletTypeData(BulletType type)
    {
        GameObject objectPrefabTemp =
            UnityEngine.Object.Instantiate(BulletManager.Instance.GetBulletPrefab(type).GetComponentInChildren<SimpleMeshRenderingDataWrapper>().Value.ObjectPrefab);
        MeshRenderer meshRenderer = objectPrefabTemp.GetComponentInChildren<MeshRenderer>();
        MeshFilter meshFilter = objectPrefabTemp.GetComponentInChildren<MeshFilter>();
        // sharedMaterial and sharedMesh refer to the assets, not per-instance copies, so they stay
        // usable after the temporary object is destroyed.
        Material material = meshRenderer.sharedMaterial;
        
        DataPerBulletType dataPerBulletType = new DataPerBulletType
        {
            BulletType = type,
            Material = material,
            Mesh = meshFilter.sharedMesh
        };
        
        dataPerBulletType.Drawer = new InstancedBulletDrawer(dataPerBulletType, dataPerBulletType.Mesh);

        PerBulletTypeDataHolder.Add(type, dataPerBulletType);
        // Destroy is deferred to the end of the frame; only the asset references are kept.
        UnityEngine.Object.Destroy(objectPrefabTemp);
    }

    protected override void OnDestroy()
    {
        _previousFrameFence.Complete();
        if (PerBulletTypeDataHolder != null)
        {
            foreach (KeyValuePair<BulletType, DataPerBulletType> kvp in PerBulletTypeDataHolder)
            {
                kvp.Value.Dispose();
            }
        }
        base.OnDestroyManager();
    }
    
    public class DataPerBulletType
    {
        public BulletType BulletType;
        public int TotalCount; //total number of bullet to drawn
        public Mesh Mesh;
        public InstancedBulletDrawer Drawer;
        public NativeArray<IntPtr> BufferPointers;
        public Material Material;
        public int Count;

        public void Dispose()
        {
            Drawer?.Dispose();
            if (BufferPointers.IsCreated)
            {
                BufferPointers.Dispose();
            }
        }
    }
    
    [BurstCompile]
    private struct CullAndComputeParametersSafe : IJob
    {
        /// <summary>
        /// Frees the TempJob array from ToComponentDataArray when the job finishes, so the caller
        /// never disposes it.
        /// </summary>
        [DeallocateOnJobCompletion] [ReadOnly]
        public NativeArray<BulletTransformData> bulletTransformData;
        [ReadOnly] public float dt;
        [ReadOnly] public float3 CameraPosition;
        [ReadOnly] public float3 CameraForward;
        /// <summary>
        /// These are the drawer's own lists: NativeList is a handle, so appends here land in the
        /// drawer's storage. A plain IJob appends serially, which NativeList.Add requires.
        /// </summary>
        public NativeList<float4> Lod0Positions;
        public NativeList<quaternion> Lod0Rotations;

        public void Execute()
        {
            for (int i = 0; i < bulletTransformData.Length; i++)
            {
                BulletTransformData dat = bulletTransformData[i];
                if (dat.PreventDrawing)
                {
                    continue;
                }
                
                float3 characterToCameraVec = math.normalizesafe(dat.Position - CameraPosition);
                float dot = math.dot(CameraForward, characterToCameraVec);

                // This is the same camera-cone test as barricade effects, a cosine above 0.45
                // (about 63 degrees off forward), but with no distance limit.
                if (dot > 0.45f)
                {
                    quaternion rotation = quaternion.LookRotation(dat.Forward, new float3(0f, 1f, 0f));
                    // Scale rides in the w component; position (1,2,3) with scale 0.5 becomes
                    // (1,2,3,0.5).
                    float4 positionWithScale = new float4(dat.Position, dat.Scale);
                    
                    Lod0Positions.Add(positionWithScale);
                    Lod0Rotations.Add(rotation);
                    continue;
                }
            }
        }
    }
    
    protected override JobHandle OnUpdate(JobHandle inputDeps)
    {
        if (BattleController.Instance == null)
        {
            return inputDeps;
        }
        
        if (!Initialized)
        {
            Initialize();
        }
        
        float dt = Time.deltaTime;
        
        if (PerBulletTypeDataHolder != null)
        {
            // Last frame's culling jobs write the drawers' lists, so they must finish before Draw
            // runs and before those lists are cleared.
            _previousFrameFence.Complete();
            // Each culling job below depends only on the incoming handle, so jobs for different
            // types do not wait for each other.
            _previousFrameFence = inputDeps;
            Lod0Count = 0;

            foreach (KeyValuePair<BulletType, DataPerBulletType> kvp in PerBulletTypeDataHolder)
            {
                kvp.Value.Drawer.Draw();
                // With two types drawing 12 and 30 bullets, Lod0Count ends at 42.
                Lod0Count += kvp.Value.Drawer.UnitToDrawCount;
                
                kvp.Value.Count = Lod0Count;
            }

            // One handle slot per bullet type; i follows the same dictionary order as the loop
            // below.
            NativeArray<JobHandle> jobHandles = new NativeArray<JobHandle>(PerBulletTypeDataHolder.Keys.Count,
                Allocator.Temp);
            
           
           
            int i = 0;
           foreach (KeyValuePair<BulletType, DataPerBulletType> kvp in PerBulletTypeDataHolder)
            {
                // The query is filtered by the BulletTypeFilterData shared value, so only bullets
                // of the current type are copied.
                var entityQuery = GetEntityQuery(ComponentType.ReadOnly<BulletTypeFilterData>(),
                    ComponentType.ReadOnly<BulletTransformData>());

                entityQuery.SetFilter(new BulletTypeFilterData()
                {
                    BulletType = (int)kvp.Value.BulletType,
                });

                var bulletTransformDataForUnitType =
                    entityQuery.ToComponentDataArray<BulletTransformData>(Allocator.TempJob);

                
                ComputeFences( dt, bulletTransformDataForUnitType, kvp,
                     _previousFrameFence, jobHandles, i, entityQuery);

                // Count becomes the number of entities matching this type's filter, including
                // those skipped as undrawn or culled.
                kvp.Value.Count = entityQuery.CalculateEntityCount();
                
                i++;
            }

            _previousFrameFence = JobHandle.CombineDependencies(jobHandles);
            jobHandles.Dispose();
            
            return _previousFrameFence;
        }
        
        return inputDeps;
    }

    

    private void ComputeFences(float dt, NativeArray<BulletTransformData> bulletTransformDataForUnitType, KeyValuePair<BulletType,DataPerBulletType> data,
         JobHandle previousFence, NativeArray<JobHandle> jobHandles, int i, EntityQuery entityQuery)
    {
        // Camera values are read on the main thread and passed to the job by value.
        Vector3 cam = Camera.main.transform.position;

        // The lists are cleared on the main thread after the fence was completed in OnUpdate, so
        // the job refills them from empty each frame.
        data.Value.Drawer.ObjectPositions.Clear();
        data.Value.Drawer.ObjectRotations.Clear();
        

        JobHandle jobHandleLoad = new CullAndComputeParametersSafe
        {
            bulletTransformData = bulletTransformDataForUnitType,
            dt = dt,
            CameraPosition = cam,
            CameraForward = Camera.main.transform.forward,

            Lod0Positions = data.Value.Drawer.ObjectPositions,
            Lod0Rotations = data.Value.Drawer.ObjectRotations,

        }.Schedule(previousFence);

        // This slot is combined with the others into the fence that OnUpdate returns.
        jobHandles[i] = jobHandleLoad;
    }
}
