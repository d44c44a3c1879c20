/*
 * Callers fill ObjectPositions and ObjectRotations side by side, so the same index is the same
 * instance, and then call Draw. Draw turns each entry into a matrix in a reused buffer and sends
 * one instanced call per batch. Both lists use the Persistent allocator, so Dispose has to be
 * called to release them.
 */
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Draws one mesh for every position (xyz + scale) and rotation filled by a renderer system,
/// in batches of at most 1023 instances as Graphics.DrawMeshInstanced takes them.
/// </summary>
public class InstancedMeshDrawer
{
    private const int MaxInstancesPerBatch = 1023;

    private readonly Mesh _mesh;
    private readonly Material _material;
    /// <summary>
    /// Shared by every batch. Only the first batchCount entries are meaningful in each call.
    /// </summary>
    private readonly Matrix4x4[] _matrices = new Matrix4x4[MaxInstancesPerBatch];

    public NativeList<float4> ObjectPositions;
    public NativeList<quaternion> ObjectRotations;
    public int UnitToDrawCount;

    public InstancedMeshDrawer(Mesh mesh, Material material)
    {
        _mesh = mesh;
        _material = material;
        ObjectPositions = new NativeList<float4>(Allocator.Persistent);
        ObjectRotations = new NativeList<quaternion>(Allocator.Persistent);
    }

    public void Draw()
    {
        UnitToDrawCount = ObjectPositions.Length;

        for (int batchStart = 0; batchStart < UnitToDrawCount; batchStart += MaxInstancesPerBatch)
        {
            // For 2500 instances, batches start at 0, 1023 and 2046, with counts 1023, 1023 and
            // 454.
            int batchCount = Mathf.Clamp(UnitToDrawCount - batchStart, 0, MaxInstancesPerBatch);
            for (int i = 0; i < batchCount; i++)
            {
                float4 positionWithScale = ObjectPositions[batchStart + i];
                // The w component acts as a uniform scale. ObjectRotations must be at least as
                // long as ObjectPositions, or the index goes out of range.
                _matrices[i] = Matrix4x4.TRS(positionWithScale.xyz, ObjectRotations[batchStart + i], Vector3.one * positionWithScale.w);
            }

            Graphics.DrawMeshInstanced(_mesh, 0, _material, _matrices, batchCount);
        }
    }

    public void Dispose()
    {
        if (ObjectPositions.IsCreated)
        {
            ObjectPositions.Dispose();
        }
        if (ObjectRotations.IsCreated)
        {
            ObjectRotations.Dispose();
        }
    }
}
