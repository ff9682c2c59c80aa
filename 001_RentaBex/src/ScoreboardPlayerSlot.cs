/*
 * Holds the UI references for one player's row on the scoreboard and fills them from a CarcPlayer.
 * SetPlayer stores the player, attaches the signed-in online account to the matching local human
 * player, then sets the avatar, name, colour and a starting score of zero. Players not created as
 * human get their avatar reset and hidden.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ScoreboardPlayerSlot
{
    public Image FlagImage;
    public TextMeshProUGUI PlayerName;
    public Image AiImage;
    public TextMeshProUGUI PlayerScore;
    public RectTransform WinnerHighlight;
    public TextMeshProUGUI PlayerRankTxt;
    public GameObject PlayerSlotObj;
    public Animator Animator;
    public CanvasGroup CanvasGroup;
    [SerializeField]
    private PlayerAvatar Avatar;

    public CarcPlayer Player { get; private set; }
    public Transform AvatarTransform { get { return Avatar.transform; } }

    public void SetPlayer(CarcPlayer aPlayer)
    {
        Player = aPlayer;

        // A human player whose ID matches the connected online account gets that account's player
        // data attached before the avatar is built from DOWPlayer.
        if (MonoSingleton<AsmodeeManager2>.IsInstantiated
            && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != null
            && aPlayer.WWWPlayerID == MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id
            && aPlayer.Agent.PlayerType == EPlayerType.Human)
        {
            aPlayer.SetDOWPlayer(MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer);
        }
        Avatar.InitAvatar(aPlayer.DOWPlayer, false);
        PlayerName.text = aPlayer.Name;
        FlagImage.color = aPlayer.PlayerColor;
        PlayerScore.text = "0";

		// Checks CreatedPlayerType rather than the agent's PlayerType, so this follows how the
		// player was created.
		if (Player.CreatedPlayerType != ECreatePlayerType.Human)
		{
			Avatar.Reset();
			Avatar.GetComponent<Image>().enabled = false;
		}
	}
}
