/*
 * Turns the left mouse button into one touch gesture at a time and sends each phase to three
 * audiences in a fixed order: the OnDown, OnMove or OnUp event, then the ClickDetectors found
 * under the pointer, then the listeners registered for the highest selection order hit and that
 * trigger. Update drives all of it each frame from m_Touch, which lives from press to release.
 * Each press and each release raycasts from the main camera to refresh what the touch points at.
 * The Escape key is offered to the back-button handlers, newest first, until one takes it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace allalor.carcassonne.input
{
    /// <summary>
    /// Reads the pointer, raises OnDown/OnMove/OnUp with a TouchInfo, hands clicks on
    /// ClickDetector objects to the listeners of the highest selection order hit, and sends the
    /// back key to the latest BackButtonHandler.
    /// </summary>
    public class InputManager : MonoSingleton<InputManager>
    {
        /// <summary>
        /// Id given to every TouchInfo; only mouse button 0 is read, so there is only ever one
        /// gesture in progress.
        /// </summary>
        private const int POINTER_ID = 0;

        public event Action<TouchInfo> OnDown;
        public event Action<TouchInfo> OnMove;
        public event Action<TouchInfo> OnUp;

        /// <summary>
        /// Listeners by selection order, then by trigger; the inner dictionaries and lists are
        /// created on first attach and kept until ClearAllListeners.
        /// </summary>
        private readonly Dictionary<EInputSelectionOrder, Dictionary<ESelectionTriggerType, List<Action<TouchInfo>>>> m_Listeners = new Dictionary<EInputSelectionOrder, Dictionary<ESelectionTriggerType, List<Action<TouchInfo>>>>();
        private readonly List<BackButtonHandler> m_BackButtonHandlers = new List<BackButtonHandler>();

        /// <summary>
        /// The gesture in progress: set on press, null after release. Move and release handling
        /// only run while it is set, so a release with no recorded press is ignored.
        /// </summary>
        private TouchInfo m_Touch;

        /// <summary>
        /// While true, camera moves driven by input are ignored.
        /// </summary>
        public bool InputIsLocked { get; set; }

        #region Listeners

        public void AttachListener(EInputSelectionOrder aOrder, ESelectionTriggerType aTrigger, Action<TouchInfo> aListener)
        {
            List<Action<TouchInfo>> vList = GetListeners(aOrder, aTrigger, true);
            // A delegate is added once per order and trigger pair, so attaching it again is a
            // no-op, but it may sit under several pairs.
            if (!vList.Contains(aListener))
            {
                vList.Add(aListener);
            }
        }

        public void DetachListener(EInputSelectionOrder aOrder, ESelectionTriggerType aTrigger, Action<TouchInfo> aListener)
        {
            // Passing false keeps detaching from creating empty entries; null means nothing was
            // ever attached for this pair.
            List<Action<TouchInfo>> vList = GetListeners(aOrder, aTrigger, false);
            if (vList != null)
            {
                vList.Remove(aListener);
            }
        }

        public void ClearAllListeners()
        {
            // Drops every order's dictionary, so the next attach rebuilds them; back-button
            // handlers are untouched.
            m_Listeners.Clear();
        }

        /// <summary>
        /// With aCreate false this returns null when either the order or the trigger has no entry,
        /// because the failed TryGetValue leaves vList null.
        /// </summary>
        private List<Action<TouchInfo>> GetListeners(EInputSelectionOrder aOrder, ESelectionTriggerType aTrigger, bool aCreate)
        {
            Dictionary<ESelectionTriggerType, List<Action<TouchInfo>>> vByTrigger;
            if (!m_Listeners.TryGetValue(aOrder, out vByTrigger))
            {
                if (!aCreate)
                {
                    return null;
                }
                vByTrigger = new Dictionary<ESelectionTriggerType, List<Action<TouchInfo>>>();
                m_Listeners.Add(aOrder, vByTrigger);
            }
            List<Action<TouchInfo>> vList;
            if (!vByTrigger.TryGetValue(aTrigger, out vList) && aCreate)
            {
                vList = new List<Action<TouchInfo>>();
                vByTrigger.Add(aTrigger, vList);
            }
            return vList;
        }

        public void AddBackButtonHandler(BackButtonHandler aHandler)
        {
            // Handlers stay in registration order, and OnBackButton asks the latest one first.
            if (!m_BackButtonHandlers.Contains(aHandler))
            {
                m_BackButtonHandlers.Add(aHandler);
            }
        }

        public void RemoveBackButtonHandler(BackButtonHandler aHandler)
        {
            m_BackButtonHandlers.Remove(aHandler);
        }

        public void BlockMultitouch()
        {
            Input.multiTouchEnabled = false;
        }

        public void UnblockMultitouch()
        {
            Input.multiTouchEnabled = true;
        }

        #endregion

        #region Update

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnBackButton();
            }

            if (Input.GetMouseButtonDown(0))
            {
                // A fresh TouchInfo per press, so distance and flags of the previous gesture are
                // not carried over.
                m_Touch = new TouchInfo(POINTER_ID);
                m_Touch.m_ScreenPosStart = Input.mousePosition;
                m_Touch.m_ScreenPosCur = m_Touch.m_ScreenPosStart;
                m_Touch.m_ScreenPosLast = m_Touch.m_ScreenPosStart;
                m_Touch.m_IsDown = true;
                m_Touch.m_TimeTouch = Time.time;
                Raycast(m_Touch);
                // Taken from the press raycast; if the ray missed, it keeps whatever the new
                // TouchInfo holds, since Raycast returns before setting m_LastObjectHit.
                m_Touch.m_StartedOn = m_Touch.m_LastObjectHit;
                Raise(OnDown, m_Touch);
                Dispatch(m_Touch, ESelectionTriggerType.OnDown);
                // m_IsDown is true only while the press callbacks run; later frames see it false.
                m_Touch.m_IsDown = false;
            }
            else if (m_Touch != null && Input.GetMouseButton(0))
            {
                Vector3 vPosition = Input.mousePosition;
                // Last and Cur shift by one frame, so the delta is this frame's movement only.
                m_Touch.m_ScreenPosLast = m_Touch.m_ScreenPosCur;
                m_Touch.m_ScreenPosCur = vPosition;
                m_Touch.m_ScreenPosDelta = m_Touch.m_ScreenPosCur - m_Touch.m_ScreenPosLast;
                m_Touch.m_IsHeldDown = true;
                m_Touch.m_WasHeldDown = true;
                // Frames where the pointer did not move raise no OnMove and add no distance.
                if (m_Touch.m_ScreenPosDelta != Vector3.zero)
                {
                    // Distance sums the length of each frame's step, so a drag that returns to its
                    // start still counts its full path.
                    m_Touch.m_ScreenDistanceTraveled += m_Touch.m_ScreenPosDelta.magnitude;
                    m_Touch.m_IsMove = true;
                    Raise(OnMove, m_Touch);
                    Dispatch(m_Touch, ESelectionTriggerType.OnMove);
                    m_Touch.m_IsMove = false;
                }
            }

            // A separate if rather than else-if, so a press and a release in the same frame are
            // both handled, the release right after the press.
            if (m_Touch != null && Input.GetMouseButtonUp(0))
            {
                m_Touch.m_ScreenPosLast = m_Touch.m_ScreenPosCur;
                // The release position is recorded, but this last step is not added to
                // m_ScreenDistanceTraveled.
                m_Touch.m_ScreenPosCur = Input.mousePosition;
                m_Touch.m_IsHeldDown = false;
                m_Touch.m_IsUp = true;
                m_Touch.m_Released = true;
                // Threshold in Input.mousePosition units (pixels): held-frame steps of 1 and 0.5
                // total 1.5, which is a click; steps of 1 and 1 total 2, which is not.
                m_Touch.m_IsClick = m_Touch.m_ScreenDistanceTraveled < 2f;
                // Raycast again so release handlers see what is under the pointer now, which may
                // differ from m_StartedOn.
                Raycast(m_Touch);
                Raise(OnUp, m_Touch);
                Dispatch(m_Touch, ESelectionTriggerType.OnUp);
                // The gesture ends here; until the next press, no move or release is processed.
                m_Touch = null;
            }
        }

        private void OnBackButton()
        {
            // Newest handler first. Null (destroyed) or disabled handlers are skipped, and the
            // first handler that returns true consumes the key, so older ones are not asked.
            for (int i = m_BackButtonHandlers.Count - 1; i >= 0; i--)
            {
                BackButtonHandler vHandler = m_BackButtonHandlers[i];
                if (vHandler == null || !vHandler.isActiveAndEnabled)
                {
                    continue;
                }
                if (vHandler.OnBackButtonPressed())
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The event is passed in as a value, so the null check and the call use the same delegate.
        /// </summary>
        private static void Raise(Action<TouchInfo> aEvent, TouchInfo aTouch)
        {
            if (aEvent != null)
            {
                aEvent(aTouch);
            }
        }

        /// <summary>
        /// Finds the object under the pointer and keeps its ClickDetectors of the highest order.
        /// </summary>
        private void Raycast(TouchInfo aTouch)
        {
            // Hit data is reset first so a miss leaves no detectors or interactive flag from the
            // previous raycast; m_ObjectHit and m_LastObjectHit are not reset.
            aTouch.ClickDetectorObjects.Clear();
            aTouch.HighestSelectionOrder = EInputSelectionOrder.None;
            // A new list instead of Clear, so a list taken from an earlier raycast keeps its
            // contents.
            aTouch.HighestSelectionOrderObjects = new List<GameObject>();
            aTouch.m_ObjectsHitCount = 0;
            aTouch.m_TouchingInteractiveObject = false;

            Camera vCamera = Camera.main;
            RaycastHit vHit;
            // Having no main camera counts the same as hitting nothing.
            if (vCamera == null || !Physics.Raycast(vCamera.ScreenPointToRay(aTouch.m_ScreenPosCur), out vHit))
            {
                return;
            }

            aTouch.m_ObjectHit = vHit;
            // Only the nearest hit is kept, in slot 0.
            aTouch.m_ObjectsHit[0] = vHit;
            aTouch.m_ObjectsHitCount = 1;
            aTouch.m_LastObjectHit = vHit.collider != null ? vHit.collider.gameObject : null;
            if (aTouch.m_LastObjectHit == null)
            {
                return;
            }

            // Detectors on the hit object and on its parents.
            ClickDetector[] vDetectors = aTouch.m_LastObjectHit.GetComponentsInParent<ClickDetector>();
            for (int i = 0; i < vDetectors.Length; i++)
            {
                // Two passes: first find the highest order, then keep every detector with that
                // order. With detectors of orders A < B and B, both B detectors receive the touch
                // and the A one does not.
                if (vDetectors[i].SelectionOrder > aTouch.HighestSelectionOrder)
                {
                    aTouch.HighestSelectionOrder = vDetectors[i].SelectionOrder;
                }
            }
            for (int i = 0; i < vDetectors.Length; i++)
            {
                if (vDetectors[i].SelectionOrder == aTouch.HighestSelectionOrder)
                {
                    aTouch.ClickDetectorObjects.Add(vDetectors[i]);
                    // TargetObject, when set, stands for the detector in this list; otherwise the
                    // detector's own GameObject is used.
                    aTouch.HighestSelectionOrderObjects.Add(vDetectors[i].TargetObject != null ? vDetectors[i].TargetObject : vDetectors[i].gameObject);
                }
            }
            aTouch.m_TouchingInteractiveObject = aTouch.ClickDetectorObjects.Count > 0;
        }

        private void Dispatch(TouchInfo aTouch, ESelectionTriggerType aTrigger)
        {
            // Detectors are called even when no listener is registered.
            for (int i = 0; i < aTouch.ClickDetectorObjects.Count; i++)
            {
                ClickDetector vDetector = aTouch.ClickDetectorObjects[i];
                switch (aTrigger)
                {
                    case ESelectionTriggerType.OnDown:
                        vDetector.OnTouchDown(aTouch);
                        break;
                    case ESelectionTriggerType.OnMove:
                        vDetector.OnTouchMove(aTouch);
                        break;
                    case ESelectionTriggerType.OnUp:
                        vDetector.OnTouchUp(aTouch);
                        break;
                }
            }

            // Listeners are reached only when a detector was hit; a missed or empty raycast stops
            // here.
            if (!aTouch.m_TouchingInteractiveObject)
            {
                return;
            }
            // Only listeners of the highest order hit are called; lower orders on the same object
            // get nothing.
            List<Action<TouchInfo>> vList = GetListeners(aTouch.HighestSelectionOrder, aTrigger, false);
            if (vList == null || vList.Count == 0)
            {
                return;
            }
            // A copy, so listeners that attach or detach during these calls do not shift the loop;
            // the change applies from the next dispatch.
            Action<TouchInfo>[] vListeners = vList.ToArray();
            for (int i = 0; i < vListeners.Length; i++)
            {
                vListeners[i](aTouch);
            }
        }

        #endregion
    }
}
