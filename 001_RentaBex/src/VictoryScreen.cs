/*
 * Fills the victory screen for the first winner in the list: the name, the flag colors, and either
 * an online avatar for a human or a difficulty icon for an AI. Only aWinners[0] is read, so the
 * list must hold at least one player.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class VictoryScreen : WinnerScreen
{
    public TextMeshProUGUI WinnerName;
    public List<Image> FlagImages;
    public PlayerAvatar Player;
    public Image AiPlayer;

    public override void Initialize(List<CarcPlayer> aWinners)
    {
        WinnerName.text = aWinners[0].Name;
        foreach (Image img in FlagImages)
        {
            img.color = aWinners[0].PlayerColor;
        }

        // The AI icon is shown for every winner who is not human.
        AiPlayer.gameObject.SetActive( aWinners[0].CreatedPlayerType != ECreatePlayerType.Human );
        if ( aWinners[0].CreatedPlayerType == ECreatePlayerType.Human )
        {
            // A human whose local ID equals their WWW ID gets a reset avatar; otherwise the avatar
            // is loaded only when an online account exists.
            if ( aWinners[0].LocalPlayerID == aWinners[0].WWWPlayerID )
            {
                Player.Reset();
            }
            else if ( MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != null )
            {
                // When the winner is the connected account's player, that account player is
                // attached to the winner before the avatar is loaded from it.
                if ( aWinners[0].WWWPlayerID == MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id )
                {
                    aWinners[0].SetDOWPlayer( MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer );
                    Player.InitAvatar( aWinners[0].DOWPlayer, false );
                }
                else
                {
                    Player.InitAvatar( aWinners[0].DOWPlayer, false );
                }
            }
        }
        else
        {
            Player.Reset();
            // The avatar image is disabled for AI winners so that only the AI icon is visible.
            Player.GetComponent<Image>().enabled = false;

            if(aWinners[ 0 ].CreatedPlayerType == ECreatePlayerType.AIEasy )
            {
                AiPlayer.sprite = m_IcoAiEasy;
            }

            if (aWinners[ 0 ].CreatedPlayerType == ECreatePlayerType.AIMedium )
            {
                AiPlayer.sprite = m_IcoAiMedium;
            }

            if(aWinners[ 0 ].CreatedPlayerType == ECreatePlayerType.AIHard )
            {
                AiPlayer.sprite = m_IcoAiHard;
            }

            if (aWinners[0].CreatedPlayerType == ECreatePlayerType.AIExpert)
            {
                AiPlayer.sprite = m_IcoAiExpert;
            }
        }
    }
}
