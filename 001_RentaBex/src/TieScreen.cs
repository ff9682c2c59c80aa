/*
 * Fills the tie result screen with one slot per tied winner, using parallel arrays of flags,
 * avatars and AI markers indexed by slot. Slots up to the number of winners are shown and colored;
 * slots beyond it are hidden. Human winners get an avatar, from the connected online account where
 * the IDs match, and AI winners get a difficulty icon from the base screen's sprites.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

#region Public Methods

/// <summary>
/// Defines the <see cref="TieScreen" />
/// </summary>
public class TieScreen : WinnerScreen
{
    #region Fields
    /// <summary>
    /// Parallel per-slot arrays: slot i uses FlagImages[i], PlayerAvatar[i] and AiPlayer[i], and
    /// each flag's parent object is the slot that gets shown or hidden.
    /// </summary>
    public Image[] FlagImages;
    public PlayerAvatar[] PlayerAvatar;
    public Image[] AiPlayer;
    #endregion

    #region Methods

    #region Override WinnerScreen (abstract)
    public override void Initialize(List<CarcPlayer> aWinners)
    {
        int lPlayerCount = aWinners.Count;

        // Slots are driven by FlagImages.Length, so winners beyond the number of flags are not
        // shown. With 2 winners and 4 flags, slots 0 and 1 are shown and slots 2 and 3 are hidden.
        for (int i = 0; i < FlagImages.Length; i++)
        {
            if (i >= lPlayerCount)
            {
                FlagImages[i].transform.parent.gameObject.SetActive(false);
            }
            else
            {
                FlagImages[i].transform.parent.gameObject.SetActive(true);
                FlagImages[i].color = aWinners[i].PlayerColor;
                AiPlayer[i].gameObject.SetActive(aWinners[i].CreatedPlayerType != ECreatePlayerType.Human);

                if (aWinners[i].CreatedPlayerType == ECreatePlayerType.Human)
                {
                    // A winner whose local and online IDs are equal gets a reset avatar; if
                    // AsmodeeManager2 is missing or has no online account, the avatar is left as
                    // it was.
                    if (aWinners[i].LocalPlayerID == aWinners[i].WWWPlayerID)
                    {
                        PlayerAvatar[i].Reset();
                    }
                    else if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != null)
                    {
                        // A winner who is the connected account first receives that account's
                        // player data, and the avatar is then built from it.
                        if (aWinners[i].WWWPlayerID == MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id)
                        {
                            aWinners[i].SetDOWPlayer(MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer);
                            PlayerAvatar[i].InitAvatar(aWinners[i].DOWPlayer, false);
                        }
                        else
                        {
                            PlayerAvatar[i].InitAvatar(aWinners[i].DOWPlayer, false);
                        }
                    }
                }
                else
                {
                    PlayerAvatar[i].Reset();
                    // For an AI winner, the avatar is cleared and its image hidden, and AiPlayer
                    // then shows the difficulty sprite; an AI type not listed below keeps whatever
                    // sprite the slot already had.
                    PlayerAvatar[i].GetComponent<Image>().enabled = false;
                    if (aWinners[i].CreatedPlayerType == ECreatePlayerType.AIEasy)
                    {
                        AiPlayer[i].sprite = m_IcoAiEasy;
                    }

                    if (aWinners[i].CreatedPlayerType == ECreatePlayerType.AIMedium)
                    {
                        AiPlayer[i].sprite = m_IcoAiMedium;
                    }

                    if (aWinners[i].CreatedPlayerType == ECreatePlayerType.AIHard)
                    {
                        AiPlayer[i].sprite = m_IcoAiHard;
                    }

                    if (aWinners[i].CreatedPlayerType == ECreatePlayerType.AIExpert)
                    {
                        AiPlayer[i].sprite = m_IcoAiExpert;
                    }
                }
            }
        }
    }
    #endregion

    #endregion
}
#endregion
