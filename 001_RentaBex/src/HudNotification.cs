/*
 * Shows notifications one at a time in arrival order. ShowNotification enqueues and displays right
 * away only when the queue was empty. OnShowNotificationComplete runs the head's callback,
 * dequeues it and displays the next, so the entry on screen is the head of the queue.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Immutable bundle of a message, an indicator colour and an optional completion callback.
/// </summary>
public class HudNotificationData
{
	public HudNotificationData(string aMessageToDisplay, Color aIndicatorColor, System.Action aOnShowNotificationComplete = null)
	{
		MessageToDisplay = aMessageToDisplay;
		IndicatorColor = aIndicatorColor;
		OnShowNotificationComplete = aOnShowNotificationComplete;
	}

	public string MessageToDisplay { get; private set; }
	public Color IndicatorColor { get; private set; }
	public System.Action OnShowNotificationComplete { get; private set; }
}

public class HudNotification : MonoBehaviour
{
	private const string FLOAT_ANIM_SPEED = "FloatAnimationSpeed";

	[SerializeField]
	private Animator m_NotificationAnimator;

	[SerializeField]
	private TextMeshProUGUI m_MessageText;

	[SerializeField]
	private List<Image> m_ColorIndicators;

	private System.Action m_OnShowNotificationCompleteEvent;
	private Queue<HudNotificationData> m_NotificationQueue = new Queue<HudNotificationData>();

	public void ShowNotification(string aMessageToDisplay, Color aIndicatorColor, System.Action aOnShowNotificationComplete = null)
	{
		ShowNotification(new HudNotificationData(aMessageToDisplay, aIndicatorColor, aOnShowNotificationComplete));
	}
	public void ShowNotification(HudNotificationData aNotificationData)
	{
		m_NotificationQueue.Enqueue(aNotificationData);
		// A count of 1 means nothing else is on screen. Otherwise the entry waits until completion
		// of the earlier ones reaches it.
		if (m_NotificationQueue.Count == 1)
		{
			DisplayNotification(m_NotificationQueue.Peek());
		}
	}

	private void DisplayNotification(HudNotificationData aNotificationData)
	{
		foreach (Image colourIndicator in m_ColorIndicators)
		{
			colourIndicator.color = aNotificationData.IndicatorColor;
		}

		// The speed is re-read for every notification, so setting changes apply to the next one
		// shown.
		m_NotificationAnimator.SetFloat(FLOAT_ANIM_SPEED, MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor);

		m_NotificationAnimator.SetTrigger("Show");

		m_MessageText.text = aNotificationData.MessageToDisplay;
		// The field is cleared after each callback runs, so a notification without a callback
		// leaves it null.
		if (aNotificationData.OnShowNotificationComplete != null)
		{
			m_OnShowNotificationCompleteEvent = aNotificationData.OnShowNotificationComplete;
		}
	}

    public void OnShowNotificationComplete()
    {
        // Ignores completion calls that arrive while nothing is queued.
        if (m_NotificationQueue.Count == 0)
        {
            return;
        }

        if (m_OnShowNotificationCompleteEvent != null)
        {
            // Runs before the dequeue. A ShowNotification made inside the callback sees a count of
            // 2, only enqueues, and is then displayed by the Peek below.
            m_OnShowNotificationCompleteEvent();

            m_OnShowNotificationCompleteEvent = null;
        }

        m_NotificationQueue.Dequeue();

		if (m_NotificationQueue.Count > 0)
		{
			DisplayNotification(m_NotificationQueue.Peek());
		}
	}
}
