/*
 * Turns a touch that begins on the joystick's rectangle into a direction vector and moves the
 * stick graphic to match, using a released/pressed state machine updated every frame. While
 * released, a new touch inside the rectangle whose finger no listed joystick holds is claimed, and
 * entering pressed records where it started. While pressed, GetInput gives the offset from that
 * start divided by 75 and clamped to length 1, the stick is drawn up to MAXJOYSTICKDIST from its
 * rest position, and an ended or canceled touch releases it. Release frees the finger and puts the
 * graphics back at rest.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class VirtualJoystick : MonoBehaviour
{
  private enum VIRTUALJOYSTICK_STATE
  {
    PRESSED,
    RELEASED,
  }

  private const float MAXJOYSTICKDIST = 150f;
  public Camera m_Camera;
  public RectTransform m_Joystick;
  public RectTransform m_Origin;
  public List<VirtualJoystick> m_OtherJoystick;

  [HideInInspector]
  public int m_FingerIndex = -1;

  private StateMachineGame m_StateMachine = new StateMachineGame();
  private Vector2 m_PressedCursorPos;
  private Vector2 m_InitialPos;

  private void Awake()
  {
    // Rest position captured once; stick and origin both return here on release.
    m_InitialPos = m_Origin.anchoredPosition;
    m_StateMachine.AddState(VIRTUALJOYSTICK_STATE.PRESSED  , StateMachineGame.TypeActionState.OnEnter, EnterPressed);
    m_StateMachine.AddState(VIRTUALJOYSTICK_STATE.PRESSED  , StateMachineGame.TypeActionState.Update, UpdatePressed);
    m_StateMachine.AddState(VIRTUALJOYSTICK_STATE.RELEASED , StateMachineGame.TypeActionState.OnEnter, EnterReleased);
    m_StateMachine.AddState(VIRTUALJOYSTICK_STATE.RELEASED , StateMachineGame.TypeActionState.Update, UpdateReleased);
    // Starting in RELEASED runs EnterReleased, which puts the graphics at rest and frees the
    // finger.
    m_StateMachine.SetState(VIRTUALJOYSTICK_STATE.RELEASED);
  }

  private void Update()
  {
    m_StateMachine.SMUpdate();
  }

  private void EnterPressed()
  {
    m_PressedCursorPos = GetCursorPos();
  }

  private void UpdatePressed()
  {
    // GetInput has length at most 1, so the stick moves at most 150 units from its rest position.
    m_Joystick.anchoredPosition = m_InitialPos + GetInput() * MAXJOYSTICKDIST;

    if (GetInputUp())
      m_StateMachine.SetState(VIRTUALJOYSTICK_STATE.RELEASED);
  }

  private void EnterReleased()
  {
    m_FingerIndex = -1;
    m_Joystick.anchoredPosition = m_InitialPos;
    m_Origin.anchoredPosition   = m_InitialPos;
  }

  private void UpdateReleased()
  {
    if (GetInputDown())
      m_StateMachine.SetState(VIRTUALJOYSTICK_STATE.PRESSED);
  }

  public Vector2 GetInput()
  {
    if (!m_StateMachine.CompareState(VIRTUALJOYSTICK_STATE.PRESSED))
      return Vector2.zero;

    Vector2 cursorPos = GetCursorPos();
    
    // Example: a 75 px drag right gives (1,0); 150 px right is clamped to (1,0) too; a (75,75)
    // drag has length about 1.41 and is clamped to about (0.71,0.71).
    return Vector2.ClampMagnitude(new Vector2((cursorPos.x - m_PressedCursorPos.x)/75f, (cursorPos.y - m_PressedCursorPos.y) / 75f), 1.0f);     
  }

  private bool IsInJoystickRect(Vector2 aPos)
  {
    return RectTransformUtility.RectangleContainsScreenPoint(m_Joystick, aPos, m_Camera);
  }

  private Vector2 GetCursorPos()
  {
    return GetCurrentTouch().position;
  }

  private bool GetInputDown()
  {
    Touch[] touches = Input.touches;
    for (int i = 0; i < touches.Length; ++i)                  
    {
      if (touches[i].phase != TouchPhase.Began)
        continue;
      
      if (!IsInJoystickRect(touches[i].position))
        continue;

      // The new touch is skipped if another listed joystick already owns that finger; otherwise
      // this joystick claims it and stops at the first match.
      bool busyJoystickFound = false;
      for (int j = 0; j < m_OtherJoystick.Count; ++j)
      {
        if (m_OtherJoystick[j].m_FingerIndex != touches[i].fingerId)
          continue;

        busyJoystickFound = true;
        break; 
      }

      if (!busyJoystickFound)
      {
        m_FingerIndex = touches[i].fingerId;
        return true;
      }
    }
    return false;
  }

  private bool GetInputUp()
  {
    Touch touch = GetCurrentTouch();
    return touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
  }

  private Touch GetCurrentTouch()
  {
    for (int i = 0; i < Input.touches.Length; ++i)
    {
      if (Input.touches[i].fingerId != m_FingerIndex)
        continue;

      return Input.touches[i];
    }
    // When no current touch has this finger id, a default Touch at position zero is returned.
    return new Touch();
  }
}
