/// <summary>
/// Stats for one unit type, copied into ECS components when a unit of that type is spawned.
/// </summary>
public class UnitCaracRawData
{
    public string DisplayName;             // Name shown on the cards and the spawn tool
    /// <summary>
    /// Decides whether a spawned unit joins the zombies or the humans; for humans, IsMelee picks
    /// melee or bullets.
    /// </summary>
    public bool IsZombie;
    public bool IsMelee;
    public int Health;
    public int UnitCost;                   // Cost of one unit

    public float NavMaxSpeed;
    public float NavNeighbourRadius;
    public float CollisionRadius;

    /// <summary>
    /// Also sizes the spawn tool's range circle, whose diameter is twice this value.
    /// </summary>
    public float AttackRange;
    public int AttackDamage;
    public float AttackCooldown;
    public float MeleeHitYOffset;

    public int BulletType;
    public int NbBulletsToFire;            // Bullets fired at each attack
    /// <summary>
    /// This many bullets are created per ranged human when it is placed.
    /// </summary>
    public int NbBulletToSpawn;            // Bullets pooled for the unit
    public float FireAngle;
    public float DelayBetweenBullets;
    public float BulletSpeed;
    public float BulletDetectionZOffset;
    public float BulletDetectionRadius;
    public float BulletScale;
    public float BulletZoneEffectRadius;   // 0 when the bullet hits one target only
    public float BulletSpawnOffsetX;
    public float BulletSpawnOffsetY;
    public float BulletSpawnOffsetZ;

    public int HitParticleType;
    public int ShootParticleType;
    public int HitWallParticleType;
}
