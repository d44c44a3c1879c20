/// <summary>
/// Bullet kinds: 0 for 9mm bullets, 1 for rockets.
/// </summary>
public enum BulletType
{
    Bullet_9mm,
    Rocket
}
