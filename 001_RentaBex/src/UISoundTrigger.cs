using UnityEngine;

/// <summary>
/// Plays a sound effect for a UI element (a click by default).
/// </summary>
public class UISoundTrigger : MonoBehaviour
{
    public ESFXs m_Sound = ESFXs.Click;

    public void TriggerSound()
    {
        if (MonoSingleton<SoundManager>.IsInstantiated)
        {
            MonoSingleton<SoundManager>.Instance.PlaySound(m_Sound);
        }
    }
}
