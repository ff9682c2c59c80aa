using System;
using System.Collections.Generic;
using UnityEngine;

namespace LorvaTor.TutorialModule
{
    /// <summary>
    /// One step of an expansion tutorial: the text shown, what the player is led to do (tile spot
    /// and rotation, meeple slot, dragon square), what the game holds back meanwhile (scoring,
    /// dragon phase, end of turn), and the dependencies that must be satisfied to move on.
    /// A TileRotation of -1 leaves the rotation free. Dependency names a TutorialDependency class
    /// that Begin adds to Dependencies.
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

        public string Dependency;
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
            if (Dependencies.Count == 0 && !string.IsNullOrEmpty(Dependency))
            {
                Dependencies.Add((TutorialDependency)ScriptableObject.CreateInstance(Dependency));
            }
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
        /// Highlights the meeple slots the step lets the player use, while the player places one.
        /// </summary>
        public void ShowPossibleMeepleSlots()
        {
            GameInstance lGame = MonoSingleton<GameManager>.Instance.Game;
            if (ForceMeeplePlacement && lGame.GameFlow.GetGameState() == GAMEFLOW_STATE.PLACEMEEPLE)
            {
                lGame.Board.SetActiveMeepleSlotObj(true, (CarcPlayer)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer);
            }
        }

        /// <summary>
        /// Hides the tile spots offered on the board, so only the step's spot remains (none when the
        /// step places no tile, all in free play).
        /// </summary>
        public void HideAllAvailableTileConnection()
        {
            Board lBoard = MonoSingleton<GameManager>.Instance.Game.Board;
            List<TileConnection> lConnections = lBoard.GetNextTileAvailableConnections();
            for (int i = 0; lConnections != null && i < lConnections.Count; i++)
            {
                BoardPosition lPos = lConnections[i].m_Pos;
                GameObject lSpot = lBoard.GetSelectionObj(lPos);
                if (lSpot != null)
                {
                    lSpot.SetActive(IsFreePlay || (PlaceATile && lPos.x == TilePosition.x && lPos.y == TilePosition.y));
                }
            }
        }
    }
}
