/*
 * ECS component with one bullet's position, direction, velocity, detection sphere, scale, damage
 * amounts, fire timing and particle types; BaseDamage and DamageLeft are stored as separate
 * integers.
 */
using Unity.Entities;
using Unity.Mathematics;

public struct BulletTransformData : IComponentData
{
    public int BulletType;
    public float3 Position;
    public float3 Forward;
    public float3 Velocity;
    public float3 LastFrameDetectionEndPoint;
    public float Speed;
    public float Scale;
    public float DetectionZOffset;
    public float DetectionRadius;
    public float BulletZoneEffectRadius;
    public int BaseDamage;
    public int DamageLeft;
    public float FireDelay;
    public float TimeFired;
    public bool IsSleeping;
    public bool PreventDrawing;
    public int HitParticleType;
    public int HitWallParticleType;
}
