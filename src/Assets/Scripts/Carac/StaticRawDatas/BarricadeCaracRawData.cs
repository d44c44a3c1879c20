public class BarricadeCaracRawData
{
    public string Name;                    // Optional name 
    public int Health;                     // Max health of the barricade

    public float CollisionRadiusX;
    public float CollisionRadiusZ;

    /// <summary>
    /// Defaults to false when not set.
    /// </summary>
    public bool CanShootAbove;             // Can unit shoot above this barricade ? Default 0/False

    public float TransformCenterXOffset;   // The X offset to add to put the mesh origine on the

    public int DeathParticleType;
    /// <summary>
    /// Fields left unset stay zero, false or null.
    /// </summary>
    public int BarricadeCost;              // Cost of one barricade
}
