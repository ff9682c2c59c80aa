using System.Collections.Generic;

/// <summary>
/// Answers path requests at once. The grid is the board's placed tiles plus the positions marked
/// with UpdateGrid, which stand for tiles the AI only simulates.
/// </summary>
public class PathRequestManager
{
    private static PathRequestManager s_Instance;

    public static PathRequestManager instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = new PathRequestManager();
            }
            return s_Instance;
        }
    }

    private Board m_Board;
    private readonly HashSet<BoardPosition> m_MarkedPositions = new HashSet<BoardPosition>();

    /// <summary>
    /// Takes aBoard as the grid; aResetCache also forgets the marked positions.
    /// </summary>
    public void CreateGrid(Board aBoard, bool aResetCache)
    {
        m_Board = aBoard;
        if (aResetCache)
        {
            m_MarkedPositions.Clear();
        }
    }

    /// <summary>
    /// Marks aPosition as holding a tile, or clears the mark.
    /// </summary>
    public void UpdateGrid(BoardPosition aPosition, bool aOccupied)
    {
        if (aPosition == null)
        {
            return;
        }
        if (aOccupied)
        {
            m_MarkedPositions.Add(new BoardPosition(aPosition));
        }
        else
        {
            m_MarkedPositions.Remove(aPosition);
        }
    }

    public static void RequestPath(PathRequest aRequest)
    {
        List<BoardPosition[]> lPaths = new List<BoardPosition[]>();
        if (aRequest.requestType == PathRequest.ERequestType.DragonPath)
        {
            instance.FindDragonPaths(aRequest, lPaths);
        }
        else
        {
            instance.FindEmptyTilePath(aRequest, lPaths);
        }
        if (aRequest.callback != null)
        {
            aRequest.callback(aRequest, lPaths);
        }
    }

    private bool IsOccupied(Board aBoard, BoardPosition aPosition)
    {
        return aBoard.TileGrid.ContainsKey(aPosition) || (aBoard == m_Board && m_MarkedPositions.Contains(aPosition));
    }

    /// <summary>
    /// Every route of up to maxDistance moves that the dragon may take; a route ends early only
    /// when the dragon is stuck. Each route starts with pathStart.
    /// </summary>
    private void FindDragonPaths(PathRequest aRequest, List<BoardPosition[]> aResult)
    {
        List<BoardPosition> lPath = new List<BoardPosition>();
        lPath.Add(aRequest.pathStart);
        ExtendDragonPath(aRequest, lPath, aResult);
    }

    private void ExtendDragonPath(PathRequest aRequest, List<BoardPosition> aPath, List<BoardPosition[]> aResult)
    {
        bool lExtended = false;
        if (aPath.Count <= aRequest.maxDistance)
        {
            BoardPosition lLast = aPath[aPath.Count - 1];
            for (int i = 0; i < DirectionUtils.AdjacentAxisAlignedCount; i++)
            {
                BoardPosition lOffset = DirectionUtils.AllAdjacentTileOffsetPositions[i];
                BoardPosition lNext = new BoardPosition(lLast.x + lOffset.x, lLast.y + lOffset.y);
                if (aRequest.board.IsAValideDragonPos(lNext, aPath))
                {
                    lExtended = true;
                    aPath.Add(lNext);
                    ExtendDragonPath(aRequest, aPath, aResult);
                    aPath.RemoveAt(aPath.Count - 1);
                }
            }
        }
        if (!lExtended && aPath.Count > 1)
        {
            aResult.Add(aPath.ToArray());
        }
    }

    /// <summary>
    /// One shortest route from pathStart to pathEnd that crosses only empty positions, both ends
    /// included, when it takes at most maxDistance moves; nothing otherwise.
    /// </summary>
    private void FindEmptyTilePath(PathRequest aRequest, List<BoardPosition[]> aResult)
    {
        if (aRequest.pathStart == null || aRequest.pathEnd == null)
        {
            return;
        }
        Dictionary<BoardPosition, BoardPosition> lCameFrom = new Dictionary<BoardPosition, BoardPosition>();
        Dictionary<BoardPosition, int> lDistance = new Dictionary<BoardPosition, int>();
        Queue<BoardPosition> lOpen = new Queue<BoardPosition>();
        lDistance.Add(aRequest.pathStart, 0);
        lOpen.Enqueue(aRequest.pathStart);
        while (lOpen.Count > 0)
        {
            BoardPosition lCurrent = lOpen.Dequeue();
            if (lCurrent.Equals(aRequest.pathEnd))
            {
                List<BoardPosition> lPath = new List<BoardPosition>();
                BoardPosition lStep = lCurrent;
                lPath.Add(lStep);
                while (lCameFrom.TryGetValue(lStep, out lStep))
                {
                    lPath.Add(lStep);
                }
                lPath.Reverse();
                aResult.Add(lPath.ToArray());
                return;
            }
            int lNextDistance = lDistance[lCurrent] + 1;
            if (lNextDistance > aRequest.maxDistance)
            {
                continue;
            }
            for (int i = 0; i < DirectionUtils.AdjacentAxisAlignedCount; i++)
            {
                BoardPosition lOffset = DirectionUtils.AllAdjacentTileOffsetPositions[i];
                BoardPosition lNext = new BoardPosition(lCurrent.x + lOffset.x, lCurrent.y + lOffset.y);
                if (lDistance.ContainsKey(lNext) || IsOccupied(aRequest.board, lNext))
                {
                    continue;
                }
                lDistance.Add(lNext, lNextDistance);
                lCameFrom.Add(lNext, lCurrent);
                lOpen.Enqueue(lNext);
            }
        }
    }
}
