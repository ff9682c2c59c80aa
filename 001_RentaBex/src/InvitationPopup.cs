/*
 * Shows a received online game invitation, or a notice that its lobby was cancelled, and sends the
 * player's answer. SetGameDetails fills every label, the karma stars and, for a live invitation,
 * the expansion icons and option tints; it also stores m_GameId, which the buttons, the decline
 * listener and OnDestroy all use, so it has to run before any of them. OK accepts and, when the
 * player is not already in a game or room, waits for the user game list event before rejoining the
 * game room; Cancel declines. Destroying the popup without an answer sends a decline, and
 * mBlockInputs keeps repeated taps out while a click is handled.
 */
using com.zenmerix.async;
using allalor.screenmanager;
using LorvaTor.Localization;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InvitationPopup : BaseScreen
{
    public Image m_RobotHotSwapImage;
    public Image m_FriendPresentImage;
    public TextMeshProUGUI m_PopupTitleText;
    public TextMeshProUGUI m_TitleText;
    public TextMeshProUGUI m_PlayerCountText;
    public TextMeshProUGUI m_PlayerClockText;
    public TextMeshProUGUI m_MinRankText;
    public GameObject[] m_KarmaLevelObj;
    public GameObject m_ExpansionPrefab;
    public Transform m_ExpansionParent;
    // FIELD
    [SerializeField]
    Image mFieldsOption;
    // DEADTILE
    [SerializeField]
    Image mDeadTileOption;
    // TILE LIST
    [SerializeField]
    Image mTileListOption;
    [SerializeField]
    Button m_OkButton;
    [SerializeField]
    Button m_CancelButton;

    /// <summary>
    /// Id of the invited game. It is set in SetGameDetails, matched against incoming decline
    /// events, and passed to every accept, decline and update call.
    /// </summary>
    private long m_GameId;
    /// <summary>
    /// Set when a click starts so a second tap does nothing; cleared again on a connectivity
    /// failure so the player can retry.
    /// </summary>
    private bool mBlockInputs;
    /// <summary>
    /// Set once an accept or decline has been sent; OnDestroy sends a decline only while this is
    /// still false.
    /// </summary>
    private bool m_HasBeenAnswered;
    /// <summary>
    /// True when the popup only reports a cancelled lobby. OK then just refreshes and closes, and
    /// OnReceiveUserGameList ignores the event.
    /// </summary>
    private bool m_isDecline;

    public long GameId { get { return m_GameId; } }

    protected override void OnAwake() {
        base.OnAwake();
        // A decline of this popup's game arriving from elsewhere closes it. It is unsubscribed in
        // OnDestroy, so the handler never outlives the screen.
        MonoSingleton<GenericEventManager>.Instance.AddListener<InvitationAnsweredRequest>(EGlobalEvent.OnDeclineInvite, OnDeclineInvite);
    }

    /// <summary>
    /// Events for other games are ignored. Setting m_isDecline first makes a game-list event that
    /// is still pending do nothing before the popup closes.
    /// </summary>
    void OnDeclineInvite(InvitationAnsweredRequest request)
    {
        if (request.game_id != m_GameId)
            return;

        m_isDecline = true;

        ConnectionPopupManager.Instance.CloseConnectionPopup();
        MonoSingleton<ScreenManager>.Instance.RemoveScreen(this);
    }

    /// <summary>
    /// isDecline switches between the invitation layout and the cancelled-lobby layout; the shared
    /// fields are filled in both cases, and mBlockInputs is cleared so the buttons respond.
    /// </summary>
    public void SetGameDetails(GameConfiguration aGameConfiguration, string aInviterName, long aGameId, int aNbPlayers, bool isDecline = false)
    {
        m_isDecline = isDecline;
        mBlockInputs = false;
        // The robot hot-swap image always gets the inactive colour here.
        m_RobotHotSwapImage.color = MonoSingleton<GameManager>.Instance.m_RobotSwapInactiveColor;

        if (!isDecline)
        {
            m_TitleText.text = string.Format(LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_CREATE_ONLINE_GAME_INVITATION_POPUP_MESSAGE"), aInviterName);
        }
        else
        {
            m_TitleText.text = string.Format(LocalizationInterface.GetLocalizedText("UI_HUD/CARC_UI_LOBBY_CANCELLED_DETAIL"), aInviterName);
        }

        m_PlayerCountText.text = aNbPlayers.ToString();
        // The configuration timeout is read as a number of seconds and formatted with the
        // days-capped format.
        m_PlayerClockText.text = TimeSpanUtil.GetTimeText(TimeSpan.FromSeconds(aGameConfiguration.timeout), EPlayerClockTimeFormat.HighestDivisibleMaxIsDays);

        // A minimum rank score of 0 means no rank limit, and the label then depends on whether the
        // game is rated. Any other score is shown after the label, e.g. 1200 gives the label, a
        // space, then 1200.
        if (aGameConfiguration.min_rankscore == 0)
        {
            m_MinRankText.text = string.Empty;
            if (aGameConfiguration.rated)
            {
                m_MinRankText.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_CREATE_ONLINE_GAME_OPTIONS_MIN_RANK_NO_RESTRICT");
            }
            else
            {
                m_MinRankText.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_CREATE_ONLINE_GAME_OPTIONS_MIN_RANK_UNRANKED");
            }
        }
        else
        {
            m_MinRankText.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_CREATE_ONLINE_GAME_OPTIONS_MIN_RANK_LABEL") + " " + aGameConfiguration.min_rankscore;
        }

        // One colour, taken from the 5-star rating of the karma minimum, tints every star.
        int karmaLevel = KarmaUtil.Get5StarRatingByKarmaLevel(aGameConfiguration.min_karma);
        Color karmaColor = KarmaUtil.GetColorByKarmaLevel(karmaLevel);
        // Star i is shown when min_karma reaches GameManager's threshold at index i, so
        // m_KarmaLevel needs at least as many entries as m_KarmaLevelObj.
        for (int karmaIndex = 0; karmaIndex < m_KarmaLevelObj.Length; ++karmaIndex)
        {
            m_KarmaLevelObj[karmaIndex].SetActive(aGameConfiguration.min_karma >= MonoSingleton<GameManager>.Instance.m_KarmaLevel[karmaIndex]);
            m_KarmaLevelObj[karmaIndex].GetComponent<Image>().color = karmaColor;
        }

        m_GameId = aGameId;

        if (!isDecline)
        {
            // Expansion icons and option tints are set up only for a live invitation.
            InitOptions(aGameConfiguration);

            m_PopupTitleText.text = LocalizationInterface.GetLocalizedText("UI_HUD/CARC_UI_CREATE_ONLINE_GAME_INVITATION_POPUP_TITLE");
        }
        else
        {
            // In the cancelled layout the cancel button is hidden through its CanvasGroup, which
            // it must have, and the OK button is moved to the horizontal centre, keeping its
            // height.
            CanvasGroup cancelCanvas = m_CancelButton.GetComponent<CanvasGroup>();
            cancelCanvas.alpha = 0;
            cancelCanvas.interactable = false;

            RectTransform okRect = m_OkButton.GetComponent<RectTransform>();
            okRect.localPosition = new Vector2(0, okRect.localPosition.y);

            m_PopupTitleText.text = LocalizationInterface.GetLocalizedText("UI_HUD/CARC_UI_LOBBY_CANCELLED_TITLE");
        }
    }

    private void InitOptions(GameConfiguration aConfiguration)
    {
        // The generic configuration is converted to game-specific data, whose GameVersions and
        // GameOptions are bitmasks read through MaskFlag.
        CarcGameConfigurationData lConfigurationData = (CarcGameConfigurationData)MonoSingleton<GameManager>.Instance.GameInfo.ExtractGameData(aConfiguration);

        MaskFlag lFlag = new MaskFlag();
        lFlag.FlagValue = lConfigurationData.GameVersions;
        // One icon is created for each EGameVersion value whose bit is set in the mask.
        foreach (EGameVersion lExpansion in Enum.GetValues(typeof(EGameVersion)))
        {
            if (!lFlag.HasFlag((int)lExpansion))
            {
                continue;
            }

            GameObject lExpansionIconObj = GameObject.Instantiate(m_ExpansionPrefab);
            lExpansionIconObj.transform.SetParent(m_ExpansionParent);
            // Scale and position are reset after parenting so the parent's layout decides where
            // the icon goes.
            lExpansionIconObj.transform.localScale = Vector3.one;
            lExpansionIconObj.transform.localPosition = Vector3.zero;

            ExpansionIcon lExpansionIcon = lExpansionIconObj.GetComponent<ExpansionIcon>();
            lExpansionIcon.SetExpansion(lExpansion);
        }

        // Option bits: 0 is fields, 1 is tile list and 2 is dead tile. The calls below are not in
        // bit order.
        MaskFlag lOptionFlag = new MaskFlag();
        lOptionFlag.FlagValue = (lConfigurationData.GameOptions);
        SetOption(mFieldsOption, lOptionFlag.HasFlag(0));
        SetOption(mDeadTileOption, lOptionFlag.HasFlag(2));
        SetOption(mTileListOption, lOptionFlag.HasFlag(1));
    }

    /// <summary>
    /// Tints an option image with GameManager's robot-swap active or inactive colour.
    /// </summary>
    private void SetOption(Image aImage, bool aActive)
    {
        if (aActive)
        {
            aImage.color = MonoSingleton<GameManager>.Instance.m_RobotSwapActiveColor;
        }
        else
        {
            aImage.color = MonoSingleton<GameManager>.Instance.m_RobotSwapInactiveColor;
        }
    }

    protected override void OnDestroy()
    {
        mBlockInputs = false;

        // Closing without an answer declines the invite. The flag is set first so the decline is
        // sent once.
        if (!m_HasBeenAnswered)
        {
            m_HasBeenAnswered = true;
            MonoSingleton<AsmodeeManager2>.Instance.OnlineInvitationWorkflow.DeclineGameInvite(m_GameId);
        }

        ConnectionPopupManager.Instance.CloseConnectionPopup();
        // Removing the game-list listener covers a popup that is destroyed while it is still
        // waiting after an accept.
        MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveUserGameList);
        MonoSingleton<GenericEventManager>.Instance.RemoveListener<InvitationAnsweredRequest>(EGlobalEvent.OnDeclineInvite, OnDeclineInvite);

        base.OnDestroy();
    }

    public void OnOkClick()
    {
        if (!mBlockInputs)
        {
            mBlockInputs = true;

            OnSecureClick(delegate
            {
                // The answer is sent only when the manager is initialised and has connectivity;
                // otherwise the error path runs.
                if (AsmodeeManager2.IsInitialized && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity)
                {
                    if (!m_isDecline)
                    {
                        m_HasBeenAnswered = true;
                        MonoSingleton<AsmodeeManager2>.Instance.OnlineInvitationWorkflow.AcceptGameInvite(m_GameId);

                        // After accepting, when the player is in no game or room, a blocking
                        // connection popup is shown and the flow continues in
                        // OnReceiveUserGameList. Otherwise the popup simply closes.
                        MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.UpdateGameData(m_GameId);
                        if (!MonoSingleton<AsmodeeManager2>.Instance.IsInOnlineGame && !MonoSingleton<AsmodeeManager2>.Instance.IsInPublicRoom && !MonoSingleton<AsmodeeManager2>.Instance.IsInPrivateRoom)
                        {
                            MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.UpdateGameData(m_GameId);
                            // wait for OnReceiveUserGameList
                            ConnectionPopupManager.Instance.ShowConnectionPopup(GenericPopup.EPopupButtons.None);
                            MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveUserGameList);
                        }
                        else
                        {
                            MonoSingleton<ScreenManager>.Instance.RemoveScreen(this);
                        }
                    }
                    else
                    {
                        // close popup
                        MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.UpdateAllGameData();
                        // In the cancelled layout OK refreshes all game data and closes the popup
                        // without sending an answer.
                        MonoSingleton<ScreenManager>.Instance.RemoveScreen(this);
                    }
                }
                else
                {
                    // Input is unblocked so the player can try again after the error.
                    mBlockInputs = false;
                    NetworkError();
                }
            });
        }
    }

    /// <summary>
    /// Runs once after an accepted invitation: the listener is removed first, then the game is
    /// looked up by id in the refreshed game list.
    /// </summary>
    private void OnReceiveUserGameList()
    {
        if (m_isDecline)
        {
            // do nothing
            return;
        }

        MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveUserGameList);
        ConnectionPopupManager.Instance.CloseConnectionPopup();

        StatusReport lStatusReport = MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.GameList.Find(x => x.game_id == m_GameId);
        if (lStatusReport != null)
        {
            // When the game is found, game info is reset from its status report, the room is
            // rejoined, the screens are cleared with MainMenuScreen and HUDScreen passed, and the
            // loading screen is added. When it is missing, the popup just closes.
            MonoSingleton<GameManager>.Instance.GameInfo.ResetWithGameDetails(lStatusReport);
            MonoSingleton<AsmodeeManager2>.Instance.OnlineInvitationWorkflow.RejoinGameRoom(lStatusReport);
            MonoSingleton<ScreenManager>.Instance.RemoveAllScreen(new List<EScreen>() { EScreen.MainMenuScreen, EScreen.HUDScreen });
            MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.LoadingScreen, isAdditive: true);
        }

        MonoSingleton<ScreenManager>.Instance.RemoveScreen(this);
    }

    public void OnCancelClick()
    {
        if (!mBlockInputs)
        {
            mBlockInputs = true;

            OnSecureClick(delegate
            {
                // Same connectivity check as OnOkClick. Declining marks the popup answered, so
                // OnDestroy does not decline a second time.
                if (AsmodeeManager2.IsInitialized && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity)
                {
                    m_HasBeenAnswered = true;
                    MonoSingleton<AsmodeeManager2>.Instance.OnlineInvitationWorkflow.DeclineGameInvite(m_GameId);
                    MonoSingleton<ScreenManager>.Instance.RemoveScreen(this);
                }
                else
                {
                    mBlockInputs = false;
                    NetworkError();
                }
            });
        }
    }

    /// <summary>
    /// Shows the no-connection error; its callback removes this popup, which runs OnDestroy and its
    /// unanswered-decline step.
    /// </summary>
    private void NetworkError()
    {
        mBlockInputs = false;
        ConnectionPopupManager.Instance.ShowErrorPopup(EErrorAsmodee.Connectivity_NoConnection, delegate
        {
            MonoSingleton<ScreenManager>.Instance.RemoveScreen(this);
        });
    }
}
