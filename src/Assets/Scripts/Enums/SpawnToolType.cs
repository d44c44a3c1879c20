/// <summary>
/// Spawn tool kinds: characters, barricades, or the baby, numbered 0 to 2.
/// </summary>
public enum SpawnToolType
{
    Character,
    Barricade,
    Baby
}
