using System;
using System.Collections.Generic;

/// <summary>
/// A path search on the board, answered by PathRequestManager through the callback.
/// </summary>
public class PathRequest
{
    public enum ERequestType
    {
        /// <summary>Every route of the dragon over placed tiles from pathStart.</summary>
        DragonPath,
        /// <summary>A shortest route over empty positions from pathStart to pathEnd.</summary>
        EmptyTilePath,
    }

    /// <summary>
    /// Moves the dragon makes in one dragon phase.
    /// </summary>
    public const int DRAGON_MOVE_COUNT = 6;

    public ERequestType requestType;
    public Board board;
    public BoardPosition pathStart;
    public BoardPosition pathEnd;
    public int maxDistance;
    public Action<PathRequest, List<BoardPosition[]>> callback;
    public ERegion regionType = ERegion.None;
    public int regionGUID = -1;

    public PathRequest()
    {
    }

    public PathRequest(Board aBoard, BoardPosition aStart, Action<PathRequest, List<BoardPosition[]>> aCallback)
    {
        requestType = ERequestType.DragonPath;
        board = aBoard;
        pathStart = aStart;
        maxDistance = DRAGON_MOVE_COUNT;
        callback = aCallback;
    }

    public PathRequest(ERequestType aRequestType, Board aBoard, BoardPosition aStart, BoardPosition aEnd, int aMaxDistance,
        Action<PathRequest, List<BoardPosition[]>> aCallback, ERegion aRegionType, int aRegionGUID)
    {
        requestType = aRequestType;
        board = aBoard;
        pathStart = aStart;
        pathEnd = aEnd;
        maxDistance = aMaxDistance;
        callback = aCallback;
        regionType = aRegionType;
        regionGUID = aRegionGUID;
    }
}
