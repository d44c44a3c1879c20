/*
 * Owns the native grid arrays used during battle. Awake allocates them and fills the cost field,
 * then the near-obstacle field that reads it; the flow field is filled only when
 * InitPathfindingForBattle runs, one frame after the call, after which BattleController.Instance
 * is notified. OnDestroy disposes every array this class allocates.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Holds the world grid fields the battle systems read: the cost field (255 on obstacles) cast from the map's
/// obstacle colliders at load, the flow field toward the baby built when the battle loads, the cells near obstacles,
/// and the collision matrices the CollisionDataSystem fills each frame.
/// </summary>
public class PathfindingManager : MonoBehaviour
{
    #region Singleton
    [HideInInspector]
    public static PathfindingManager Instance;

    private void Awake()
    {
        Instance = this;

        FlowField = new NativeArray<float3>(Consts.NBTOTALCELLSWORLD, Allocator.Persistent);
        NavigationDebugSelectedUnitIndexes = new NativeList<int>(Allocator.Persistent);
        // InitNearObstacleField reads CostField, so this order must hold.
        InitCostField();
        InitNearObstacleField();
    }

    private void OnDestroy()
    {
        CostField.Dispose();
        FlowField.Dispose();
        NearObstacleField.Dispose();
        NavigationDebugSelectedUnitIndexes.Dispose();
        Instance = null;
    }
    #endregion

    /// <summary>
    /// Blocked marker checked by every pass here; walkable cells cost 1.
    /// </summary>
    private const int ObstacleCost = 255;
    /// <summary>
    /// Rays start at y = 1000 and travel 2000, reaching y = -1000.
    /// </summary>
    private const float RaycastHeight = 1000f;

    public LayerMask ObstacleLayerMask;

    [HideInInspector]
    public NativeArray<int> CostField;
    [HideInInspector]
    public NativeArray<float3> FlowField;
    [HideInInspector]
    public NativeArray<bool> NearObstacleField;
    [HideInInspector]
    public float3 PathfindingGoalPosition;
    [HideInInspector]
    public NativeMultiHashMap<int, int> CollisionMatrix;
    [HideInInspector]
    public NativeMultiHashMap<int, int> BarricadesMatrix;
    [HideInInspector]
    public NativeList<int> NavigationDebugSelectedUnitIndexes;

    #region Public Methods
    public void InitPathfindingForBattle()
    {
        StartCoroutine(InitPathfindingForBattleCoroutine());
    }
    #endregion Public Methods



    #region Private Methods
    private IEnumerator InitPathfindingForBattleCoroutine()
    {
        // The one-frame wait lets the calling frame finish before this synchronous pass over
        // 266,256 cells; PathfindingGoalPosition must be set by then.
        yield return null;

        ComputeFlowField(PathfindingHelper.GetWorldCellIDFromWorldPosition(PathfindingGoalPosition));
        BattleController.Instance.NotifyBattleLoaded();
    }

    private void InitCostField()
    {
        CostField = new NativeArray<int>(Consts.NBTOTALCELLSWORLD, Allocator.Persistent);

        for (int cellID = 0; cellID < Consts.NBTOTALCELLSWORLD; cellID++)
        {
            Vector3 cellCenter = PathfindingHelper.GetWorldPositionFromWorldCellID(cellID);
            cellCenter.y = RaycastHeight;
            // A single ray through each cell centre decides the whole cell: an obstacle covering
            // the centre blocks it, one missing the centre does not.
            bool isObstacle = Physics.Raycast(cellCenter, Vector3.down, out RaycastHit hit, RaycastHeight * 2f, ObstacleLayerMask.value);
            CostField[cellID] = isObstacle ? ObstacleCost : 1;
        }
    }

    private void InitNearObstacleField()
    {
        NearObstacleField = new NativeArray<bool>(Consts.NBTOTALCELLSWORLD, Allocator.Persistent);

        // Near means any cell of the 3x3 block, itself included, is blocked or off the grid, so
        // every border cell and every blocked cell is flagged.
        for (int cellID = 0; cellID < Consts.NBTOTALCELLSWORLD; cellID++)
        {
            bool nearObstacle = false;
            for (int dx = -1; dx <= 1 && !nearObstacle; dx++)
            {
                for (int dz = -1; dz <= 1 && !nearObstacle; dz++)
                {
                    int neighbourID = GetNeighbourID(cellID, new int2(dx, dz));
                    nearObstacle = neighbourID == -1 || CostField[neighbourID] == ObstacleCost;
                }
            }
            NearObstacleField[cellID] = nearObstacle;
        }
    }

    /// <summary>
    /// Grows an integration field from the goal cell around the obstacles, then points each cell toward
    /// its neighbour closest to the goal.
    /// </summary>
    private void ComputeFlowField(int goalCellID)
    {
        float[] integrationField = new float[Consts.NBTOTALCELLSWORLD];
        for (int i = 0; i < integrationField.Length; i++)
        {
            integrationField[i] = float.MaxValue;
        }

        var openCells = new Queue<int>();
        // An off-grid goal (-1) seeds nothing, so every flow vector ends up zero.
        if (goalCellID > -1)
        {
            integrationField[goalCellID] = 0f;
            openCells.Enqueue(goalCellID);
        }

        // Cells are re-queued whenever a shorter distance reaches them, so the loop ends only once
        // nothing improves. Steps cost 1 straight and about 1.414 diagonally; blocked cells never
        // get a value, though a blocked goal keeps 0.
        while (openCells.Count > 0)
        {
            int cellID = openCells.Dequeue();
            float distance = integrationField[cellID];
            foreach (int2 offset in GetWalkableOffsets(cellID))
            {
                int neighbourID = GetNeighbourID(cellID, offset);
                float neighbourDistance = distance + math.length(new float3(offset.x, 0f, offset.y));
                if (CostField[neighbourID] != ObstacleCost && neighbourDistance < integrationField[neighbourID])
                {
                    integrationField[neighbourID] = neighbourDistance;
                    openCells.Enqueue(neighbourID);
                }
            }
        }

        // Each cell, blocked ones included, points at its lowest-valued neighbour: a cell one step
        // at +x, +z from the goal picks the goal (0) and gets (-0.707, 0, -0.707) if that diagonal
        // is open. The goal starts at best 0, so it gets zero, as does a cell with no reachable
        // neighbour; ties go to the first offset, lower dx then lower dz.
        for (int cellID = 0; cellID < Consts.NBTOTALCELLSWORLD; cellID++)
        {
            float bestDistance = cellID == goalCellID ? 0f : float.MaxValue;
            float3 bestDirection = float3.zero;
            foreach (int2 offset in GetWalkableOffsets(cellID))
            {
                int neighbourID = GetNeighbourID(cellID, offset);
                if (integrationField[neighbourID] < bestDistance)
                {
                    bestDistance = integrationField[neighbourID];
                    bestDirection = math.normalizesafe(new float3(offset.x, 0f, offset.y));
                }
            }
            FlowField[cellID] = bestDirection;
        }
    }

    /// <summary>
    /// The neighbours on the grid, diagonals only when both cells beside them are free.
    /// </summary>
    private IEnumerable<int2> GetWalkableOffsets(int cellID)
    {
        for (int dx = -1; dx <= 1; dx++)
        {
            for (int dz = -1; dz <= 1; dz++)
            {
                // An on-grid diagonal implies on-grid side cells, so the CostField lookups below
                // never see -1.
                if ((dx == 0 && dz == 0) || GetNeighbourID(cellID, new int2(dx, dz)) == -1)
                {
                    continue;
                }
                // Dropping such diagonals keeps paths from cutting an obstacle's corner.
                if (dx != 0 && dz != 0 && (CostField[GetNeighbourID(cellID, new int2(dx, 0))] == ObstacleCost || CostField[GetNeighbourID(cellID, new int2(0, dz))] == ObstacleCost))
                {
                    continue;
                }
                yield return new int2(dx, dz);
            }
        }
    }

    private int GetNeighbourID(int cellID, int2 offset)
    {
        // Bounds are re-checked on the decoded x and z, so +1 from x = 515 gives -1 rather than
        // wrapping to the next row.
        return PathfindingHelper.GetWorldCellIDFromCellIndex(cellID % CellHelpers.WorldCellAmountX + offset.x, cellID / CellHelpers.WorldCellAmountX + offset.y);
    }
    #endregion Private Methods
}
