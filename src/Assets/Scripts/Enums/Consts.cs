/// <summary>
/// Cell total 516 × 516 = 266,256 and side; must match CellHelpers.
/// </summary>
public static class Consts
{
    public const int NBTOTALCELLSWORLD = 516 * 516;
    public const float CELL_SIDE_SIZE = 1f;
}
