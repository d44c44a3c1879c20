/*
 * ECS component carrying a unit's stats under the same names as UnitCaracRawData fields filled by
 * UnitCaracManager: speed, radii, attack, bullet and particle types, cost; health and bullet
 * flight settings are not included.
 */
using Unity.Entities;

public struct UnitCaracData : IComponentData
{
    public bool IsZombie;
    public bool IsMelee;
    public int UnitType;
    public float NavMaxSpeed;
    public float NavNeighbourRadius;
    public float CollisionRadius;
    public float AttackRange;
    public int AttackDamage;
    public int BulletType;
    public float AttackCooldown;
    public float BulletSpawnOffsetX;
    public float BulletSpawnOffsetY;
    public float BulletSpawnOffsetZ;
    public int HitParticleType;
    public int ShootParticleType;
    public float MeleeHitYOffset;
    public int HitWallParticleType;
    public int UnitCost;
}
