/*
 * Abstract base for nodes in the AI graph. Subclasses supply GetNextNode to step through the
 * graph, may override the end and done flags, reach their canvas as AICanvas, and are identified
 * by their type name without its namespace. Two static helpers match tiles against a region's
 * meeple slot type.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NodeEditorFramework.Standard {
    #region Standard Node Type
    public abstract class AIGraphNode : Node
    {
        public string Name;

        public abstract AIGraphNode GetNextNode();

        public virtual bool IsEndNode
        {
            get { return false; }

        }

        public virtual bool IsDone
        {
            get { return true; }
        }

        protected AICanvas AICanvasProxy
        {
            get
            {
                // Null when the node sits on a canvas that isn't an AICanvas.
                return Canvas as AICanvas;
            }

        }

        public override string GetID
        {
            get
            {
                // For example NodeEditorFramework.Standard.AIStartNode gives AIStartNode.
                return GetType().ToString().Split('.').Last();
            }
        }

        public static string GetNodeID<T>()
        {
            return typeof(T).ToString().Split('.').Last();
        }

        /// <summary>
        /// Counts tiles that have at least one slot of the region's slot type; the break means a
        /// tile with two matching slots still counts once.
        /// </summary>
        public static int GetNumberOfTilesConnectableToRegion(
            Region aRegion,
            List<TileData> aRemainingTiles)
        {
            int lConnectableTile = 0;

            int lTotalRemainingTiles = aRemainingTiles.Count;
            int lTotalMeepleSlots = 0;

            List<MeepleSlot> lTilesMeepleSlot = null;
            for (int i = 0; i < lTotalRemainingTiles; i++)
            {
                lTilesMeepleSlot = aRemainingTiles[i].m_MeepleSlot;
                lTotalMeepleSlots = lTilesMeepleSlot.Count;

                for(int j = 0; j < lTotalMeepleSlots; j++)
                {
                    if(aRegion.m_RegionMeepleSlotType == lTilesMeepleSlot[j].MeepleSlotType)
                    {
                        lConnectableTile++;
                        break;
                    }
                }
            }

            return lConnectableTile;
        }

        /// <summary>
        /// Unlike the count, this appends a tile once per matching slot, so a tile can appear
        /// several times, and it adds to result without clearing it.
        /// </summary>
        private static void GetListOfConnectableTileToRegion(Region aRegion,
            List<TileData> aTileList,
            List<TileData> result)
        {
            for (int i = 0; i < aTileList.Count; i++)
            {
                for (int j = 0; j < aTileList[i].m_MeepleSlot.Count; j++)
                {
                    if (aRegion.m_RegionMeepleSlotType == aTileList[i].m_MeepleSlot[j].MeepleSlotType)
                    {
                        result.Add(aTileList[i]);
                    }
                }
            }
        }
    }

    #endregion
}
