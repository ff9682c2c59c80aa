/*
 * Shows a player's name and picture in a selectable list element and passes clicks back through
 * OnCallback. SetPlayer first releases any earlier avatar loader. It then either starts loading
 * the online avatar for a player that has a DOWPlayer, or picks a sprite based on the created
 * player type. The loader is cleaned again when the element is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

public class TypeOfPlayerInfoElement : MonoBehaviour
{
    public Image m_ProfileImg;
    public GameObject m_MaskObj;
    public Image m_AvatarImg;
    public TextMeshProUGUI m_NameText;
    public Sprite m_AiEasyImg;
    public Sprite m_AiMediumImg;
    public Sprite m_AiHardImg;
    public Sprite m_AiExpertImg;
    public Animator m_Animator;

    /// <summary>
    /// Invoked with the stored player on click; nothing happens when it is unset.
    /// </summary>
    public Action<AsmodeePlayer> OnCallback { get; set; }

    AsmodeePlayer m_Player = null;

    private PlayerAvatarLoader m_playerAvatarLoader = null;

    void OnDestroy()
    {
        if (m_playerAvatarLoader != null)
        {
            m_playerAvatarLoader.Clean();
        }
    }

    private void CleanupPlayerAvatarLoader()
    {
        if (m_playerAvatarLoader != null)
        {
            m_playerAvatarLoader.Clean();
            m_playerAvatarLoader = null;
        }
    }

    public void SetPlayer(AsmodeePlayer aPlayer)
    {
        // Cleans any loader left from an earlier SetPlayer call before a new one may be created.
        CleanupPlayerAvatarLoader();
        m_MaskObj.SetActive(false);

        m_Player = aPlayer;
        m_NameText.text = m_Player.Name;

        // A player with a DOWPlayer has its avatar loaded by WWW player ID, and the result arrives
        // in SetAvatar. Other players get a built-in sprite by type. A type that matches none of
        // the branches leaves the profile sprite unchanged.
        if (m_Player.DOWPlayer != null)
        {
            m_playerAvatarLoader = new PlayerAvatarLoader();
            m_playerAvatarLoader.Init(m_Player.WWWPlayerID, null, SetAvatar);
        }
        else if (aPlayer.CreatedPlayerType == ECreatePlayerType.AIEasy)
        {
            m_ProfileImg.sprite = m_AiEasyImg;
        }
        else if (aPlayer.CreatedPlayerType == ECreatePlayerType.AIMedium)
        {
            m_ProfileImg.sprite = m_AiMediumImg;
        }
        else if (aPlayer.CreatedPlayerType == ECreatePlayerType.AIHard)
        {
            m_ProfileImg.sprite = m_AiHardImg;
        }
        else if (aPlayer.CreatedPlayerType == ECreatePlayerType.AIExpert)
        {
            m_ProfileImg.sprite = m_AiExpertImg;
        }
        else if (aPlayer.CreatedPlayerType == ECreatePlayerType.Human)
        {
            m_ProfileImg.sprite = MonoSingleton<AvatarSpriteManager>.Instance.m_DefaultAvatarSprite;
        }
    }

    public void ShowSelected(bool aSelected)
    {
        m_Animator.SetBool("Bool_Selected", aSelected);
    }

    /// <summary>
    /// The mask stays visible only when a sprite arrived; a null avatar hides it again.
    /// </summary>
    void SetAvatar(Sprite aAvatar)
    {
        m_AvatarImg.gameObject.SetActive(true);
        m_MaskObj.SetActive(true);
        if (aAvatar != null)
        {
            m_AvatarImg.sprite = aAvatar;
        }
        else
        {
            m_MaskObj.gameObject.SetActive(false);
        }
    }

    public void OnPlayerInfoClick()
    {
        if (OnCallback != null)
        {
            OnCallback(m_Player);
        }
    }
}
