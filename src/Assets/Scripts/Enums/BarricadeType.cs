/// <summary>
/// Barricade kinds, three low then three high, numbered 0 to 5.
/// </summary>
public enum BarricadeType
{
    Low_Pallet,
    Low_Crate,
    Low_Hesco,
    High_Pallet,
    High_Crate,
    High_Hesco
}
