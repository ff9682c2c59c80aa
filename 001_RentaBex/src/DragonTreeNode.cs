/// <summary>
/// Merges all of the board's dragon paths into a prefix tree rooted at the dragon's tile, linked by
/// first-child and next-sibling pointers, so paths with the same opening steps share nodes. The
/// node at the last step of each path keeps that path in bestPath. Nodes come from FastPoolUtil.
/// SoftResetDragonTree clears the scores across the tree but keeps its shape, while
/// PutDragonTreeToPool returns every node to the pool.
/// </summary>
public class DragonTreeNode
{
    public DragonTreeNode parent;
    public DragonTreeNode firstChild;
    public DragonTreeNode nextSibling;
    public BoardPosition position;
    public DragonPath bestPath;
    public int depth;
    /// <summary>
    /// Both scores start at float.MinValue, so any real score beats the unset value; Reset restores
    /// it.
    /// </summary>
    public float bestChildScore = float.MinValue;
    public float selfScore = float.MinValue;

    public DragonTreeNode() { }

    public DragonTreeNode( BoardPosition position)
    {
        this.position = position;
    }

    /// <summary>
    /// Appends at the end of the sibling chain, walking all existing children, so children keep
    /// path insertion order. The child's depth is set one below this node.
    /// </summary>
    public void AddChild(DragonTreeNode child)
    {
        if( firstChild == null)
        {
            firstChild = child;
        }
        else
        {
            var sibling = firstChild;
            while(sibling.nextSibling != null)
            {
                sibling = sibling.nextSibling;
            }
            sibling.nextSibling = child;
        }
        child.parent = this;
        child.depth = depth + 1;
    }

    /// <summary>
    /// Matches children by x and y coordinates rather than by reference. Returns null when no child
    /// matches.
    /// </summary>
    public DragonTreeNode GetChild( BoardPosition position)
    {
        var child = firstChild;
        while (child != null && ( child.position.x != position.x || child.position.y != position.y ))
        {
            child = child.nextSibling;
        }
        return child;
    }


    /// <summary>
    /// A hard reset clears links, position and depth as well. A soft reset keeps the shape and
    /// clears bestPath only on nodes that have children, so leaf nodes keep the path that ends
    /// there.
    /// </summary>
    public void Reset( bool isHardReset = true )
    {
        if( isHardReset )
        {
            parent = null;
            firstChild = null;
            nextSibling = null;
            position = null;
            depth = 0;
        }

        if ( isHardReset || firstChild != null)
        {            
            bestPath = null;
        }
        bestChildScore = float.MinValue;
        selfScore = float.MinValue;
    }

    

    public static DragonTreeNode BuildDragonTree( Board aBoard )
    {
        DragonTreeNode root = FastPoolUtil.GetDragonTreeNode( aBoard.m_Dragon.MeepleSlot.TileDataRef.Position, true );

        foreach (var dragonPath in aBoard.m_AllDragonPaths)
        {
            DragonTreeNode lastPositionNode = null;

            int pathSize = dragonPath.m_CalculatedPath.Count;
            foreach ( var pathPosition in dragonPath.m_CalculatedPath )
            {
                // The first position of each path is mapped onto the root, so the path must start
                // at the dragon's tile.
                if( lastPositionNode == null )
                {
                    lastPositionNode = root;
                }
                else
                {
                    DragonTreeNode test = lastPositionNode.GetChild(pathPosition);
                    if (test == null)
                    {
                        test = FastPoolUtil.GetDragonTreeNode(pathPosition, true);
                        lastPositionNode.AddChild(test);
                    }
                    lastPositionNode = test;

                    // With the root at depth 0, the last position of an n-step path sits at depth
                    // n-1. Example: 4 positions give the root plus nodes at depths 1 to 3, and
                    // bestPath is set on the depth-3 node.
                    if (lastPositionNode.depth == pathSize - 1 )
                    {
                        lastPositionNode.bestPath = dragonPath;
                    }
                }


                
            }

            
        }

        return root;
    }

    /// <summary>
    /// Frees the tree without recursion: it descends through first children and pools a node only
    /// once that node has no children left. After pooling the last sibling, it clears the parent's
    /// firstChild, so the parent is pooled on the next visit. Pass the root, since a start node
    /// with siblings or a parent continues into them.
    /// </summary>
    public static void PutDragonTreeToPool( DragonTreeNode tree )
    {
        DragonTreeNode subtree = tree;
        while (subtree != null)
        {
            DragonTreeNode nextPosition = null;
                       
            // destroy prioritarly one depth positon ( last positon ), then up to one depth ( second last position )... idem for siblings 
            if (subtree.firstChild != null)
            {
                nextPosition = subtree.firstChild;
            }
            else
            {
                if (subtree.nextSibling != null)
                {
                    nextPosition = subtree.nextSibling;
                }
                else
                {
                    nextPosition = subtree.parent;
                    if (subtree.parent != null)
                    {
                        subtree.parent.firstChild = null;
                    }
                }

                
                // The next node is read before this call, in case the pool resets the node's
                // links.
                FastPoolUtil.Put(subtree , true);
            }

            subtree = nextPosition;
        }
    }


    /// <summary>
    /// Visits every node depth-first without recursion and applies a soft reset to each. From a
    /// leaf with no sibling, it climbs to the nearest ancestor that has a sibling. The walk ends
    /// when no such ancestor exists.
    /// </summary>
    public static void SoftResetDragonTree( DragonTreeNode tree )
    {
        DragonTreeNode subtree = tree;        
        while (subtree != null)
        {
            subtree.Reset( false );

            DragonTreeNode nextPosition = null;
            // have a child process him 
            if (subtree.firstChild != null)
            {
                nextPosition = subtree.firstChild;
            }
            // don't have child process sibling            
            else if (subtree.nextSibling != null)
            {
                nextPosition = subtree.nextSibling;
            }
            // no child , no sibling , find parent 
            // could be null 
            // if parent not null , ( parent no sibling ) go up in hierarchy to find parent with sibling 
            else
            {
                nextPosition = subtree.parent;
                while ( nextPosition != null && nextPosition.nextSibling == null )
                {
                    nextPosition = nextPosition.parent;  
                }
                if( nextPosition != null )
                {
                    nextPosition = nextPosition.nextSibling;
                }
            }       

            subtree = nextPosition;
        }
    }
}
