/// <summary>
/// Helper class to retain information about the 8 allowed directions for tile placement.
/// </summary>
public static class DirectionUtils
{
    public const int AdjacentAllDirectionCount = 8;
    public static readonly int AdjacentAxisAlignedCount = 4;

    /// <summary>
    /// Index order matches the bit order of the direction flags: bit 0 is top, through bit 7
    /// top-left. The first four are the axis-aligned ones.
    /// </summary>
    public static readonly BoardPosition[] AllAdjacentTileOffsetPositions = 
            {
                                           new BoardPosition(0, 1),  //Top          = 0x01,
                                           new BoardPosition(-1, 0), //Left         = 0x02,
                                           new BoardPosition(0, -1), //Bottom       = 0x04,
                                           new BoardPosition(1, 0),  //Right        = 0x08,
                                           new BoardPosition(1, 1),  // Top Right    = 0x10 ,
                                           new BoardPosition(1, -1), //Bottom Right = 0x20 ,
                                           new BoardPosition(-1, -1),//Bottom Left  = 0x40 ,
                                           new BoardPosition(-1, 1), // Top Left    = 0x80 ,                                                          
            };

    /// <summary> Returns the number of active directions in a directionFlag (last byte). </summary>    
    public static int CountFromFlag(this EDirectionFlag directionFlag)
    {
        int count = 0;
        for (int i = 0; i < AdjacentAllDirectionCount; i++)
        {
            if ((int)(directionFlag & (EDirectionFlag)(1 << i)) != 0)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary> Returns the direction value at that returnIndex for a given directionFlag (last byte). </summary>    
    public static EDirectionFlag GetActiveDirectionAtIndexFromFlag(EDirectionFlag directionFlag, int index)
    {
        int activeDirectionCount = 0;

        for (int directionIndex = 0; directionIndex < 8; directionIndex++)
        {
            if ((int)(directionFlag & (EDirectionFlag)(1 << directionIndex)) != 0)
            {
                if (activeDirectionCount == index)
                    return (EDirectionFlag)(1 << directionIndex);
                else
                    activeDirectionCount++;
            }
        }

        // None is returned when index is at or above the active count.
        return EDirectionFlag.None;
    }

    /// <summary> Returns the offset position at that returnIndex for a given directionFlag (last byte). </summary>    
    public static BoardPosition GetActiveDirectionOffsetAtIndexFromFlag(EDirectionFlag directionFlag, int index)
    {
        int activeDirectionCount = 0;

        for (int directionIndex = 0; directionIndex < 8; directionIndex++)
        {
            if ((int)(directionFlag & (EDirectionFlag)(1 << directionIndex)) != 0)
            {
                if (activeDirectionCount == index)
                    return AllAdjacentTileOffsetPositions[directionIndex];
                else
                    activeDirectionCount++;
            }
        }

        // Null when index is out of range.
        return null;
    }
}
