/*
 * Plain struct describing one particle: type, position, facing and start delay.
 */
using Unity.Mathematics;

public struct ParticleSpawnData
{
    public int ParticleType;
    public float3 Position;
    public float3 Forward;
    public float ParticleStartDelay;
}
