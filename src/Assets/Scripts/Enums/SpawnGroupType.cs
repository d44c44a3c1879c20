/// <summary>
/// Spawn group kinds: baby, two barricade heights, two human and zombie classes.
/// </summary>
public enum SpawnGroupType
{
    Baby,
    Barricade_Low,
    Barricade_High,
    Human_Melee,
    Human_Ranged,
    Zombie_Walker,
    Zombie_Runner
}
