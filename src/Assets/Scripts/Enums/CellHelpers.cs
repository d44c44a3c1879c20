/// <summary>
/// World grid size: 516 by 516 cells, each one unit wide.
/// </summary>
public static class CellHelpers
{
    public const int WorldCellAmountX = 516;
    public const int WorldCellAmountZ = 516;
    public const float CellSize = 1f;
}
