/*
 * Renders each BarricadeType through InstancedBarricadeDrawer objects at three levels of detail,
 * running in the presentation group after TextureAnimatorSystem. On the first update that finds a
 * BattleController, one data holder per BarricadeType enum value is built from that type's prefab.
 * Each update first draws the position and rotation lists that the previous frame's jobs filled.
 * It then schedules one Burst job per type, which drops barricades outside a view cone around the
 * camera and sorts the rest into LOD lists by distance. The combined job handle is kept as a fence
 * that is completed before those lists are drawn, cleared or disposed.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Jobs.LowLevel.Unsafe;
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine;

[UpdateInGroup(typeof(PresentationSystemGroup))]
[UpdateAfter(typeof(TextureAnimatorSystem))]
public class BarricadeRendererSystem : JobComponentSystem
{
        /// <summary>
        /// Per-type render state: meshes for three LODs, the shared material, one drawer per LOD
        /// whose ObjectPositions and ObjectRotations lists are refilled by the culling job, and a
        /// counter.
        /// </summary>
        public class DataPerBarricadeType
        {
                public BarricadeType          BarricadeType;
                public int                    TotalCount;
                public Mesh                   Mesh;
                public Mesh                   MeshLOD1;
                public Mesh                   MeshLOD2;
                public InstancedBarricadeDrawer Drawer;
                public InstancedBarricadeDrawer Lod1Drawer;
                public InstancedBarricadeDrawer Lod2Drawer;
                public NativeArray<System.IntPtr> BufferPointers;
                public Material               Material;

                /// <summary>
                /// Ends each update as the number of entities of this type matched by the filtered
                /// query, including those hidden by PreventDrawing or culled.
                /// </summary>
                public int Count;
                
                /// <summary>
                /// Null-conditional calls let a partly built holder be disposed; BufferPointers is
                /// released only when it was allocated.
                /// </summary>
                public void Dispose()
                {
                        Drawer?.Dispose();
                        Lod1Drawer?.Dispose();
                        Lod2Drawer?.Dispose();
                        if (BufferPointers.IsCreated)
                                BufferPointers.Dispose();
                }
        }

        /// <summary>
        /// Handle of the last scheduled culling jobs. It must be completed before the drawers'
        /// lists are read, cleared or disposed, because those jobs write into them.
        /// </summary>
        private JobHandle _previousFrameFence;

        /// <summary>
        /// Built by Initialize with one entry per BarricadeType value; null until the first
        /// initialized update.
        /// </summary>
        public Dictionary<BarricadeType,DataPerBarricadeType> PerBarricadeTypeDataHolder;
        public bool Initialized = false;
        
        /// <summary>
        /// Totals, across all types, of the instances each LOD drawer reported in the latest
        /// update; reset to zero every update.
        /// </summary>
        public int Lod0Count;
        public int Lod1Count;
        public int Lod2Count;
        protected override void OnStartRunning()
        {
                base.OnStartRunning();
                // Makes the next update rebuild the holder after a restart, since OnStopRunning
                // disposes the previous drawers.
                Initialized = false;
        }

        protected override void OnStopRunning()
        {
                base.OnStopRunning();
                // Waits for in-flight culling jobs before the drawers they write into are
                // disposed.
                _previousFrameFence.Complete();
                
                if (PerBarricadeTypeDataHolder != null)
                {
                        foreach (KeyValuePair<BarricadeType,DataPerBarricadeType> pair in PerBarricadeTypeDataHolder)
                        {
                                pair.Value.Dispose();
                        }
                }
                
                
        }

        void Initialize()
        {
                if(Initialized)
                        return;
                
                PerBarricadeTypeDataHolder = new Dictionary<BarricadeType, DataPerBarricadeType>();
                // If a type's prefab has no BarricadeRenderingDataWrapper in its children, the
                // lookup below throws, Initialized stays false and the next update starts over
                // with a new dictionary.
                foreach (BarricadeType type in System.Enum.GetValues(typeof(BarricadeType)))
                {
                        InstantiatePerBarricadeTypeData(type);
                }
                
                Initialized = true;
        }

        /// <summary>
        /// Takes the base mesh and material from a temporary instance of the type's ObjectPrefab
        /// and the LOD1 and LOD2 meshes straight from the rendering data. It then creates the three
        /// drawers and registers the holder.
        /// </summary>
        void InstantiatePerBarricadeTypeData(BarricadeType type)
        {
                
                BarricadeRenderingData renderData = BarricadePrefabManager.Instance
                                                                          .GetBarricadePrefab(type)
                                                                          .GetComponentInChildren<BarricadeRenderingDataWrapper>().Value;

                // The instance only serves to reach its renderer and filter; sharedMaterial and
                // sharedMesh refer to assets, so they remain usable after the instance is
                // destroyed.
                var barricade = GameObject.Instantiate(renderData.ObjectPrefab);
                MeshRenderer rend = barricade.GetComponentInChildren<MeshRenderer>();
                MeshFilter meshFilter = barricade.GetComponentInChildren<MeshFilter>();
                var mat = rend.sharedMaterial;


                DataPerBarricadeType dataPer =  new DataPerBarricadeType()
                                                {
                                                        BarricadeType            = type,
                                                        Material                 = mat,
                                                        Mesh                     = meshFilter.sharedMesh,
                                                        MeshLOD1                 = renderData.LOD1,
                                                        MeshLOD2                 = renderData.LOD2,
                                                };
                
                // The third argument is derived from the type value: for type 2 the drawers get 2,
                // 401 and 402.
                dataPer.Drawer         = new InstancedBarricadeDrawer(dataPer, dataPer.Mesh     , (int)type);
                dataPer.Lod1Drawer     = new InstancedBarricadeDrawer(dataPer, dataPer.MeshLOD1 , (int)type * 200  + 1);
                dataPer.Lod2Drawer     = new InstancedBarricadeDrawer(dataPer, dataPer.MeshLOD2 , (int)type * 200  + 2);
                
                PerBarricadeTypeDataHolder.Add(type , dataPer);
                
                // Unity defers Destroy to the end of the frame; only the shared assets read above
                // are kept.
                GameObject.Destroy(barricade);
                        
                
        }

        /// <summary>
        /// Same teardown as OnStopRunning: the fence is completed first so no job is still writing
        /// into a list that is being disposed.
        /// </summary>
        protected override void OnDestroy()
        {
                
                _previousFrameFence.Complete();
                if (PerBarricadeTypeDataHolder != null)
                {
                        foreach (KeyValuePair<BarricadeType, DataPerBarricadeType> pair in PerBarricadeTypeDataHolder)
                        {
                                pair.Value.Dispose();
                        }
                }
                base.OnDestroyManager();
        }


        protected override JobHandle OnUpdate(JobHandle inputDeps)
        {
                // Nothing is built or drawn until a BattleController exists; the input
                // dependencies pass through unchanged.
                if (BattleController.Instance == null)
                {
                        return inputDeps;
                }

                if (!Initialized)
                {
                        Initialize();
                }

                float dt = Time.deltaTime;

                if (PerBarricadeTypeDataHolder != null)
                {
                        // If the code has made it here: it's safe to try and clean things up from last frame
                        _previousFrameFence.Complete();
                        // Every culling job scheduled below depends on this frame's input handle.
                        _previousFrameFence = inputDeps;

                        Lod0Count = 0;
                        Lod1Count = 0;
                        Lod2Count = 0;
                        foreach (KeyValuePair<BarricadeType,DataPerBarricadeType> pair in PerBarricadeTypeDataHolder)
                        {
                                // Drawing happens before this frame's jobs are scheduled, so it
                                // uses the lists from last frame's jobs, which the Complete above
                                // has just finished. What is shown therefore lags the camera by
                                // one frame.
                                pair.Value.Drawer.Draw();
                                pair.Value.Lod1Drawer.Draw();
                                pair.Value.Lod2Drawer.Draw();
                                Lod0Count += pair.Value.Drawer.UnitToDrawCount;
                                Lod1Count += pair.Value.Lod1Drawer.UnitToDrawCount;
                                Lod2Count += pair.Value.Lod2Drawer.UnitToDrawCount;
                                pair.Value.Count = Lod0Count + Lod1Count + Lod2Count;
                        }

                        // One slot per type. The counter below fills it in the same dictionary
                        // order, and the array is freed right after the handles are combined.
                        NativeArray<JobHandle> jobHandles = new NativeArray<JobHandle>(PerBarricadeTypeDataHolder.Keys.Count, Allocator.TempJob);

                        int counter = 0;
                        foreach (KeyValuePair<BarricadeType, DataPerBarricadeType> pair in PerBarricadeTypeDataHolder)
                        {
                                // The shared-component filter narrows the query to entities whose
                                // BarricadeTypeFilterData holds this type's integer value.
                                EntityQuery query = GetEntityQuery(ComponentType.ReadOnly<BarricadeTypeFilterData>(),
                                                                   ComponentType.ReadOnly<BarricadeTransformData>());
                                query.SetFilter(new BarricadeTypeFilterData() {BarricadeType = (int)pair.Value.BarricadeType});
                                // Allocated as TempJob and freed by the job's
                                // DeallocateOnJobCompletion attribute, so it is not disposed here.
                                NativeArray<BarricadeTransformData> barricadeTransformDataForUnitType = query.ToComponentDataArray<BarricadeTransformData>(Allocator.TempJob);

                                ComputeFences(dt, barricadeTransformDataForUnitType, pair, _previousFrameFence, jobHandles, counter,
                                              query);
                                pair.Value.Count = query.CalculateEntityCount();
                                counter++;
                        }

                        // Stored so that the next update, OnStopRunning or OnDestroy completes
                        // every per-type job before touching its lists.
                        _previousFrameFence = JobHandle.CombineDependencies(jobHandles);
                        jobHandles.Dispose();
                        return _previousFrameFence;
                }

                return inputDeps;


        }

        /// <summary>
        /// Clears the three drawers' lists and schedules the job that refills them, storing its
        /// handle in jobHandles at index i. Clearing here is only allowed because OnUpdate has
        /// already completed the previous fence.
        /// </summary>
        void ComputeFences(float dt, NativeArray<BarricadeTransformData> barricadeTransformDataForUnitType,
                           KeyValuePair<BarricadeType, DataPerBarricadeType> data, JobHandle previousFence,
                           NativeArray<JobHandle> jobHandles, int i, EntityQuery entityQuery)
        {
                
                
                // Needs a camera tagged MainCamera; its position and forward are captured now and
                // stay fixed for the whole job.
                float3 cameraPos = Camera.main.transform.position;

                data.Value.Drawer.ObjectPositions.Clear();
                data.Value.Drawer.ObjectRotations.Clear();
                data.Value.Lod1Drawer.ObjectPositions.Clear();
                data.Value.Lod1Drawer.ObjectRotations.Clear();
                data.Value.Lod2Drawer.ObjectPositions.Clear();
                data.Value.Lod2Drawer.ObjectRotations.Clear();

                // LOD thresholds: under 15 units goes to LOD0, under 30 to LOD1, anything farther
                // to LOD2.
                JobHandle job = new CullAndComputeParametersSafe
                                {
                                        barricadeTransformData = barricadeTransformDataForUnitType,
                                        dt                       = dt,
                                        CameraPosition           = cameraPos,
                                        CameraForward            = Camera.main.transform.forward,
                                        Lod0Positions            = data.Value.Drawer.ObjectPositions,
                                        Lod0Rotations            = data.Value.Drawer.ObjectRotations,
                                        Lod1Positions            = data.Value.Lod1Drawer.ObjectPositions,
                                        Lod1Rotations            = data.Value.Lod1Drawer.ObjectRotations,
                                        Lod2Positions            = data.Value.Lod2Drawer.ObjectPositions,
                                        Lod2Rotations            = data.Value.Lod2Drawer.ObjectRotations,
                                        DistanceMaxLod0         = 15f,
                                        DistanceMaxLod1 = 30f,
                                }.Schedule(previousFence);


                jobHandles[i] = job;
        }

        /// <summary>
        /// Runs as one single-threaded job per type and appends to the six lists in input order;
        /// the drawers read those lists on the next update.
        /// </summary>
        [BurstCompile]
        struct CullAndComputeParametersSafe : IJob
        {
                [ReadOnly, DeallocateOnJobCompletion]
                public NativeArray<BarricadeTransformData>   barricadeTransformData;
                [ReadOnly]
                public float dt;
                [ReadOnly]
                public float3 CameraPosition;
                [ReadOnly]
                public float3 CameraForward;
                [ReadOnly]
                public float DistanceMaxLod0;
                [ReadOnly]
                public float DistanceMaxLod1;
                
                /// <summary>
                /// Each entry packs DrawPosition in xyz and Scale in w.
                /// </summary>
                public NativeList<float4>    Lod0Positions;
                public NativeList<quaternion>    Lod0Rotations;

                public NativeList<float4> Lod1Positions;
                public NativeList<quaternion> Lod1Rotations;

                public NativeList<float4> Lod2Positions;
                public NativeList<quaternion> Lod2Rotations;

                public void Execute()
                {
                        for (int i = 0; i < barricadeTransformData.Length; i++)
                        {
                                var barricade = barricadeTransformData[i];
                                
                                // Entities flagged PreventDrawing are skipped before any distance
                                // work.
                                if(barricade.PreventDrawing)
                                        continue;
                                
                                // Check for Culling and LOD stuff
                                float dist = math.length(CameraPosition - barricade.CenterPosition);
                                        // A barricade is kept only when the angle between the
                                        // camera's forward and the direction to it is under about
                                        // 63 degrees (cosine 0.45). There is no far cutoff, so
                                        // everything inside that cone lands in some LOD list. With
                                        // the camera exactly on the centre, normalizesafe yields
                                        // zero and the barricade is dropped.
                                        float3 dirToBarricade =  math.normalizesafe(barricade.CenterPosition - CameraPosition);
                                        if(math.dot(CameraForward , dirToBarricade) > 0.45f)
                                        {
                                                // The instance faces barricade.Forward with world
                                                // up. Culling and distance use CenterPosition, while
                                                // the instance is placed at DrawPosition.
                                                quaternion rot = quaternion.LookRotation(barricade.Forward, new float3(0, 1, 0));
                                                var pos = new float4(barricade.DrawPosition, barricade.Scale);

                                                // Example: a barricade 20 units away fails this test
                                                // and passes the next one, so it goes to LOD1; one
                                                // 40 units away falls through to LOD2.
                                                if (dist < DistanceMaxLod0)
                                                {
                                                        Lod0Positions.Add(pos);
                                                        Lod0Rotations.Add(rot);
                                                        continue;
                                                }

                                                if (dist < DistanceMaxLod1)
                                                {
                                                        Lod1Positions.Add(pos);
                                                        Lod1Rotations.Add(rot);
                                                        continue;
                                                }

                                                Lod2Positions.Add(pos);
                                                Lod2Rotations.Add(rot);
                                        }
                        }
                }
        }

}
