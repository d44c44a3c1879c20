/*
 * Converts between world positions, 2D cell indices and flat cell ids.
 */
using Unity.Mathematics;

/// <summary>
/// The world grid: 516x516 cells of one metre, cell id = z * 516 + x, -1 off the grid.
/// </summary>
public static class PathfindingHelper
{
    public static int GetWorldCellIDFromWorldPosition(float3 worldPosition)
    {
        int2 cellIndex = GetWorldCellIndexFromWorldPosition(worldPosition);
        return GetWorldCellIDFromCellIndex(cellIndex.x, cellIndex.y);
    }

    public static int2 GetWorldCellIndexFromWorldPosition(float3 worldPosition)
    {
        // Flooring, not truncating, keeps negatives off the grid: x = 3.7, z = 12.2 gives (3, 12),
        // while x = -0.5 gives -1 rather than 0.
        return new int2((int)math.floor(worldPosition.x / CellHelpers.CellSize), (int)math.floor(worldPosition.z / CellHelpers.CellSize));
    }

    public static int GetWorldCellIDFromCellIndex(int cellIndexX, int cellIndexZ)
    {
        if (cellIndexX < 0 || cellIndexX > CellHelpers.WorldCellAmountX - 1 || cellIndexZ < 0 || cellIndexZ > CellHelpers.WorldCellAmountZ - 1)
        {
            return -1;
        }

        // For (3, 12) this is 12 * 516 + 3 = 6195.
        return cellIndexZ * CellHelpers.WorldCellAmountX + cellIndexX;
    }

    /// <summary>
    /// Returns the cell's centre at y = 0: id 6195 gives (3.5, 0, 12.5). The id itself is not
    /// range-checked.
    /// </summary>
    public static float3 GetWorldPositionFromWorldCellID(int cellID)
    {
        int x = cellID % CellHelpers.WorldCellAmountX;
        int z = cellID / CellHelpers.WorldCellAmountX;
        return new float3(x * CellHelpers.CellSize + CellHelpers.CellSize * 0.5f, 0f, z * CellHelpers.CellSize + CellHelpers.CellSize * 0.5f);
    }
}
