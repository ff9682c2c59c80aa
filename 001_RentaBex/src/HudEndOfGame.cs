/*
 * Passes an animation-completion call on to the linked HudNotification, which then advances its
 * queue.
 */
using UnityEngine;

public class HudEndOfGame : MonoBehaviour
{
    public HudNotification hudNotification;

    public void OnShowNotificationComplete()
    {
        hudNotification.OnShowNotificationComplete();
    }
}
