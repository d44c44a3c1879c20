/// <summary>
/// The sound types of Sound3D.SoundType, each played by the FMODManager as an event.
/// </summary>
public enum E_SoundType
{
    BarricadeDestroyed = 0,
    HumanFire = 1,
    MeleeHit = 2,
    ExplosionNoise = 3
}
