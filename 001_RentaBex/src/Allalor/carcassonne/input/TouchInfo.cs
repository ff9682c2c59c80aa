/*
 * Holds the per-touch state shared between input code and ClickDetector listeners: screen
 * positions, raycast results, GUI overlap, and tap, hold and double-tap flags. One instance is
 * built per touch ID, and its hit array is allocated once at construction with room for
 * MAX_HIT_COUNT results.
 */
using System.Collections.Generic;
using UnityEngine;

namespace allalor.carcassonne.input
{
    public class TouchInfo
    {
        #region Variables

        /// <summary>
        /// Fixed capacity of the m_ObjectsHit array created in the constructor.
        /// </summary>
        public const int            MAX_HIT_COUNT = 32;

        public int                  m_TouchID;
        public float                m_ScreenDistanceTraveled;

        public bool                 m_Released;

        public RaycastHit           m_ObjectHit;
        public RaycastHit[]         m_ObjectsHit;
        public int                  m_ObjectsHitCount;

        public EInputSelectionOrder HighestSelectionOrder;
        /// <summary>
        /// Not initialized here; it must be assigned before IsHighestOrderObject is called, because
        /// that method calls Contains on it.
        /// </summary>
        public List<GameObject>     HighestSelectionOrderObjects;

        public bool                 m_TouchingInteractiveObject;
        public bool                 m_HasStartedOverGUI;
        public bool                 m_IsOverGUI;
        public GameObject           m_UIHit;
        public GameObject			m_NGUIUnderInput;

        public Vector3              m_ScreenPosStart;
        public Vector3              m_ScreenPosCur;
        public Vector3              m_ScreenPosDelta;
        public Vector3              m_ScreenPosLast;

        public GameObject           m_StartedOn;
        public GameObject			m_LastObjectHit;

        public bool                 m_DoubleTap;
        public float                m_LastTapDownRecorded;
        public float                m_TimeTouch;

        public bool                 m_WasHeldDown = false;
        public bool                 m_IsClick;
        public bool                 m_IsDown;
        public bool                 m_IsUp;
        public bool                 m_IsMove;
        public bool                 m_IsHeldDown;

        public List<ClickDetector>  ClickDetectorObjects = new List<ClickDetector>();

        #endregion




        #region Pulic Methods

        public TouchInfo(int aTouchId)
        {
            m_TouchID = aTouchId;
            m_ObjectsHit = new RaycastHit[MAX_HIT_COUNT];
        }

        /// <summary>
        /// Straight-line distance between the start and current screen positions; for example,
        /// start (0,0,0) and current (3,4,0) give 5. It is computed on each read and is separate
        /// from the stored m_ScreenDistanceTraveled field.
        /// </summary>
        public float DistanceFromStartPos
        {
            get { return Vector3.Distance(m_ScreenPosStart, m_ScreenPosCur); }
        }

        public bool IsHighestOrderObject(GameObject targetObj)
        {
            return HighestSelectionOrderObjects.Contains(targetObj);
        }
        #endregion
    }
}
