/*
 * ECS component with a unit's current and spawn position and facing; the constructor sets both
 * pairs from the same arguments and, through this(), zeroes every other field.
 */
using Unity.Entities;
using Unity.Mathematics;

public struct UnitTransformData : IComponentData
{
    public float3 Position;
    public float3 Forward;
    public float3 SpawnedPosition;
    public float3 SpawnedForward;
    public int UnitType;
    public float Scale;
    public bool CurrentAnimIsLoopOrAnimEnded;

    public UnitTransformData(float3 position, float3 forward) : this()
    {
        Position = position;
        Forward = forward;
        SpawnedPosition = position;
        SpawnedForward = forward;
    }
}
