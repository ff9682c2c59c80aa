/*
 * Drives a tutorial overlay that shows a tooltip message with an optional close button, switches
 * opaque or transparent input blockers and a pointing hand, and passes tooltip clicks on to the
 * tutorial manager's next step and to OnTooltipClicked. The stored close callback is also the
 * Escape-key action, and while it is set the pause menu stays closed. After each input reset,
 * clicks and Escape are ignored for a short frame delay, so a tooltip that has just changed is not
 * dismissed by accident.
 */
using System;
using System.Collections.Generic;
using allalor.screenmanager;
using UnityEngine;

public class TutorialPopup : BaseScreen
{
	[SerializeField]
	private GameObject m_TransparentBlocker;

	[SerializeField]
	private GameObject m_OpaqueBlocker;

	[SerializeField]
	private UIToolTip m_SimpleToolTip;

	[SerializeField]
	private UIHotSpot m_HotSpot;

	[SerializeField]
	private List<GameObject> m_TutoSlides = new List<GameObject>();

	[SerializeField]
	private GameObject m_TutoHand;

	private Action m_CloseButtonCallback;

	public Action OnTooltipClicked;

	/// <summary>
	/// Counts down once per Update while input is disabled, and input turns back on once it drops
	/// below zero, so 30 means 31 frames of delay.
	/// </summary>
	private int m_FrameTimerEscapeBtn = DELAY_FRAME_ESCAPE;

	private const int DELAY_FRAME_ESCAPE = 30;

	private bool m_InputEnable;

	public void ShowText(string aMessage, bool showButton)
	{
		m_SimpleToolTip.gameObject.SetActive(value: true);
		m_HotSpot.gameObject.SetActive(value: false);
		// With a button, Escape acts like pressing it. Without a button, the null callback
		// disables Escape and allows the pause menu.
		if (showButton)
		{
			m_CloseButtonCallback = Internal_OnToolTipClicked;
		}
		else
		{
			m_CloseButtonCallback = null;
		}
		m_SimpleToolTip.ShowTip(aMessage, showButton, Internal_OnToolTipClicked);
		m_OpaqueBlocker.SetActive(value: false);
		m_TransparentBlocker.SetActive(value: false);
	}

	/// <summary>
	/// Unlike the bool overload, the click goes straight to aOnClick, so NextStep and
	/// OnTooltipClicked only run if aOnClick calls them.
	/// </summary>
	public void ShowText(string aMessage, Action aOnClick)
	{
		m_SimpleToolTip.gameObject.SetActive(value: true);
		m_HotSpot.gameObject.SetActive(value: false);
		m_CloseButtonCallback = aOnClick;
		m_SimpleToolTip.ShowTip(aMessage, true, aOnClick);
		m_OpaqueBlocker.SetActive(value: false);
		m_TransparentBlocker.SetActive(value: false);
		m_CloseButtonCallback = aOnClick;
	}

	private void Start()
	{
		// Raises the popup's child camera to depth 499 so it renders after cameras with a lower
		// depth.
		Transform transform = base.transform.Find("Camera");
		if (transform != null)
		{
			transform.GetComponent<Camera>().depth = 499f;
			if (ApplicationManager.useDebugLog)
			{
				UnityEngine.Debug.Log("Change depth of camera of " + base.name);
			}
		}
		else
		{
			UnityEngine.Debug.LogError("No Camera on " + base.name);
		}
		ResetInput();
	}

	public void OnEnable()
	{
		ResetInput();
	}

	protected override void Update()
	{
		base.Update();
		// Escape is ignored during the input delay, when no close callback is set, or while a
		// loading screen exists. The reset before the callback restarts the delay.
		if (m_InputEnable && UnityEngine.Input.GetKeyUp(KeyCode.Escape) && m_CloseButtonCallback != null && !MonoSingleton<ScreenManager>.Instance.ScreenExist(EScreen.LoadingScreen))
		{
			ResetInput();
			m_CloseButtonCallback();
		}
		// The check comes after the Escape test, so the frame that re-enables input cannot also
		// act on Escape.
		if (!m_InputEnable)
		{
			m_FrameTimerEscapeBtn--;
			if (m_FrameTimerEscapeBtn < 0)
			{
				m_InputEnable = true;
			}
		}
	}

	/// <summary>
	/// The pause menu is allowed only when no tooltip action is pending.
	/// </summary>
	public bool CanOpenPauseMenu()
	{
		return m_CloseButtonCallback == null;
	}

	public void ShowHand(bool aEnable)
	{
		m_TutoHand.SetActive(aEnable);
	}

	/// <summary>
	/// ShowText turns both blockers off, and exactly one of them is turned back on here.
	/// </summary>
	public void ShowTextWithBlocker(string aMessage, bool showButton, bool isOpaque)
	{
		ShowText(aMessage, showButton);
		m_OpaqueBlocker.SetActive(isOpaque);
		m_TransparentBlocker.SetActive(!isOpaque);
	}

	public void OnMainMenuPress()
	{
		MonoSingleton<GameManager>.Instance.QuitGame(EScreen.MainMenuScreen);
	}

	public void OnRulesPress()
	{
		MonoSingleton<GameManager>.Instance.QuitGame(EScreen.RulesScreen);
	}

	public void HideToolTip()
	{
		m_CloseButtonCallback = null;
		m_SimpleToolTip.gameObject.SetActive(value: false);
		m_TransparentBlocker.SetActive(value: false);
		m_OpaqueBlocker.SetActive(value: false);
		ResetInput();
	}

	/// <summary>
	/// This button handler is gated by the input delay. Internal_OnToolTipClicked itself is
	/// unguarded and is what the bool ShowText passes as its callback.
	/// </summary>
	public void OnToolTipClicked()
	{
		if (m_InputEnable)
		{
			Internal_OnToolTipClicked();
		}
		else if (ApplicationManager.useDebugLog)
		{
			UnityEngine.Debug.LogWarning("TutorialPopup::OnToolTipClicked delay not finished");
		}
	}

	public void Internal_OnToolTipClicked()
	{
		ResetInput();
		m_CloseButtonCallback = null;
		if (TutorialManager.Instance != null)
		{
			TutorialManager.Instance.NextStep();
		}
		if (OnTooltipClicked != null)
		{
			OnTooltipClicked();
		}
	}

	/// <summary>
	/// Restarts the delay only when input is currently enabled, so calling it during a running
	/// delay leaves the countdown where it is.
	/// </summary>
	private void ResetInput()
	{
		if (m_InputEnable)
		{
			m_InputEnable = false;
			m_FrameTimerEscapeBtn = 30;
		}
	}
}
