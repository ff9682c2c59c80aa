using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a player's avatar once AvatarSpriteManager has it: at once when cached, otherwise when
/// the download ends. Clean stops waiting.
/// </summary>
public class PlayerAvatarLoader
{
    private int m_WWWId = -1;
    private Image m_Image;
    private Action<Sprite> m_OnLoaded;
    private bool m_IsListening;

    public void Init(int wwwId, Image image, Action<Sprite> onLoaded = null)
    {
        Clean();
        m_WWWId = wwwId;
        m_Image = image;
        m_OnLoaded = onLoaded;

        Sprite sprite = AvatarSpriteManager.Instance.GetAvatarSpriteByWWWId(wwwId);
        if (sprite != null)
        {
            Apply(sprite);
            return;
        }

        MonoSingleton<GenericEventManager>.Instance.AddListener<int>(EGlobalEvent.OnAvatarSpriteLoaded, OnAvatarSpriteLoaded);
        m_IsListening = true;
        AvatarSpriteManager.Instance.RequestAvatarByWWWId(wwwId, false);
    }

    public void Clean()
    {
        if (m_IsListening && MonoSingleton<GenericEventManager>.IsInstantiated)
        {
            MonoSingleton<GenericEventManager>.Instance.RemoveListener<int>(EGlobalEvent.OnAvatarSpriteLoaded, OnAvatarSpriteLoaded);
        }
        m_IsListening = false;
    }

    private void OnAvatarSpriteLoaded(int wwwId)
    {
        if (wwwId != m_WWWId)
        {
            return;
        }

        Clean();
        Apply(AvatarSpriteManager.Instance.GetAvatarSpriteByWWWId(wwwId));
    }

    /// <summary>A null sprite (no avatar found) leaves the image as it is and is passed on.</summary>
    private void Apply(Sprite sprite)
    {
        if (m_Image != null && sprite != null)
        {
            m_Image.sprite = sprite;
        }
        if (m_OnLoaded != null)
        {
            m_OnLoaded(sprite);
        }
    }
}
