/// <summary>
/// The particle effect kinds, set as each FXParticle's FXType.
/// </summary>
public enum ParticleFXType
{
    Blood,
    Muzzleflash_Small,
    Dust_Small,
    Barricade_Dust_2x2,
    Rocket_Explosion
}
