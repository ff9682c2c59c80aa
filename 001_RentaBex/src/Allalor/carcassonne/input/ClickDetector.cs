/*
 * Filters touch notifications for one target object and forwards them to subscribed handlers. All
 * three touch paths do nothing while the shared block flag is set or no handler is subscribed. The
 * touch-up and touch-down paths drop touches whose traveled screen distance is 2 or more, and
 * touch-down also drops touches over the GUI. BlockInputDetection and UnblockInputDetection toggle
 * the block flag.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace allalor.carcassonne.input
{
    public class ClickDetector : MonoBehaviour
    {
        #region Variables

        public GameObject TargetObject;
        public EInputSelectionOrder SelectionOrder;

        public event Action<TouchInfo> OnTouchUpDetection;
        public event Action<TouchInfo> OnTouchDownDetection;
        public event Action<TouchInfo> OnTouchMoveDetection;

        [BitMask]
        public ESelectionTriggerType SelectionTriggers;

        public bool IsInputBlocked { get; private set; }
        #endregion



        #region Pulic Methods

        public void SetTargetObject(GameObject aTargetObject)
        {
            TargetObject = aTargetObject;
        }

        /// <summary>
        /// Drops the target and every subscriber, so later touches reach nobody until handlers are
        /// added again.
        /// </summary>
        public void Clear()
        {
            TargetObject = null;
            OnTouchUpDetection = null;
            OnTouchDownDetection = null;
            OnTouchMoveDetection = null;
        }
        #endregion



        #region Private Methods

        public void OnTouchUp(TouchInfo aTouchInfo)
        {
            if (IsInputBlocked)
            {
                return;
            }

            if (OnTouchUpDetection == null)
            {
                return;
            }

            // Example: a traveled distance of 1.5 is reported as a tap; 2.0 or more counts as a
            // drag and is not reported.
            if (aTouchInfo.m_ScreenDistanceTraveled >= 2f)
            {
                return;
            }

            OnTouchUpDetection(aTouchInfo);
        }

        public void OnTouchMove(TouchInfo aTouchInfo)
        {
            if (IsInputBlocked)
            {
                return;
            }

            if (OnTouchMoveDetection == null)
            {
                return;
            }

            OnTouchMoveDetection(aTouchInfo);
        }

        public void OnTouchDown(TouchInfo aTouchInfo)
        {
            if (IsInputBlocked)
            {
                return;
            }

            if (OnTouchDownDetection == null)
            {
                return;
            }

            // Only touch-down checks the GUI flag; touch-move and touch-up are forwarded even over
            // GUI.
            if (aTouchInfo.m_IsOverGUI)
            {
                return;
            }

            if (aTouchInfo.m_ScreenDistanceTraveled >= 2f)
            {
                return;
            }

            OnTouchDownDetection(aTouchInfo);
        }

        public void BlockInputDetection()
        {
            IsInputBlocked = true;
        }

        public void UnblockInputDetection()
        {
            IsInputBlocked = false;
        }
        #endregion
    }
}
