using System;
using System.Collections.Generic;
using UnityEngine;

namespace LorvaTor.TutorialModule
{
    /// <summary>
    /// One step of an expansion tutorial: the text shown, what the player is led to do (tile spot
    /// and rotation, meeple slot, dragon square), what the game holds back meanwhile (scoring,
    /// dragon phase, end of turn), and the dependencies that must be satisfied to move on.
    /// A TileRotation of -1 leaves the rotation free.
    /// </summary>
    [Serializable]
    public class LHTutorialStep
    {
        public string TextKey;
        public bool ShowButton;
        public bool IsFreePlay;

        public bool PlaceATile;
        public Vector2Int TilePosition;
        public int TileRotation = -1;

        public bool SkipMeeplePlacement;
        public bool ForceMeeplePlacement;
        public string MeepleSlotTileName;
        public int MeeplePositionIndex;

        public bool ForceDragonMovement;
        public Vector2Int DragonPosition;

        public bool BlockScoring;
        public bool BlockStartDragonPhase;
        public bool BlockEndOfTurn;

        public List<TutorialDependency> Dependencies = new List<TutorialDependency>();

        /// <summary>
        /// True when every dependency of the step is satisfied.
        /// </summary>
        public bool IsSatisfied()
        {
            for (int i = 0; i < Dependencies.Count; i++)
            {
                if (Dependencies[i] != null && !Dependencies[i].Verify())
                {
                    return false;
                }
            }
            return true;
        }

        public void Begin()
        {
            for (int i = 0; i < Dependencies.Count; i++)
            {
                if (Dependencies[i] != null)
                {
                    Dependencies[i].Init();
                }
            }
        }

        public void End()
        {
            for (int i = 0; i < Dependencies.Count; i++)
            {
                if (Dependencies[i] != null)
                {
                    Dependencies[i].Cease();
                }
            }
        }

        /// <summary>
        /// Highlights the meeple slots the step lets the player use.
        /// </summary>
        public void ShowPossibleMeepleSlots()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Hides the tile spots offered on the board, so only the step's spot remains.
        /// </summary>
        public void HideAllAvailableTileConnection()
        {
            throw new NotImplementedException();
        }
    }
}
