/*
 * Shows one game as a row in the online game list. GameListScreen assigns GameDetail, which
 * creates a companion stats panel the first time and refreshes the row's labels, colors and join
 * eligibility. Pressing join locks the list screen's canvas and this row's inputs, listens for
 * lobby-joined and join-denied events, copies the game's expansions and options into
 * GameManager.GameInfo, then asks the public game workflow to join. Update re-gates the join
 * button every frame on connectivity and login, and the cached can't-join reason also picks the
 * tooltip text.
 */
using com.zenmerix.async;
using System;
using UnityEngine;
using UnityEngine.UI;

public class GameListGame : MonoBehaviour {

    public Button m_TooltipBtn;
    public Button m_JoinBtn;
    public GameObject m_ExpansionObj;
    public Image m_RobotHotSwapImage;
    public Image m_FriendPresentImage;
    public TMPro.TextMeshProUGUI m_GameNameText;
    public TMPro.TextMeshProUGUI m_PlayerCountText;
    public TMPro.TextMeshProUGUI m_GameClockText;
    public Animator m_ArrowToolTip;

    GameDetails m_GameDetail;
    GameListStat m_Stat;
    /// <summary>
    /// Screen handed to the tooltip popup when it is opened from this row.
    /// </summary>
    allalor.screenmanager.BaseScreen m_ParentScreen;
    /// <summary>
    /// Set by OnJoinClick so a second click is ignored while a join is pending. It is cleared only
    /// by PlayerJoinFailed and OnDestroy.
    /// </summary>
    bool mBlockInputs;

    public GameDetails GameDetail {
        get { return m_GameDetail; }
        set {
            // The stats panel is created only on the first assignment, while m_GameDetail is still
            // null. Later assignments reuse it and do not call SetGameDetails again.
            if (m_GameDetail == null) {
                GameObject go = Instantiate<GameObject>(m_ExpansionObj);
                // The panel becomes a sibling of this row under the same list parent, not a child,
                // so it has its own place in the list layout.
                go.transform.SetParent(transform.parent);
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;
                m_Stat = go.GetComponent<GameListStat>();
                // Uses value because m_GameDetail is not assigned until the next line.
                m_Stat.SetGameDetails(value.configuration);
            }
            m_GameDetail = value;
            UpdateVisual();
        }
    }
    public allalor.screenmanager.BaseScreen ParentScreen { set { m_ParentScreen = value; } }

    private void OnDestroy() {
        mBlockInputs = false;
        // Listener removal is skipped if the event manager no longer exists.
        if (MonoSingleton<GenericEventManager>.IsInstantiated) {
            MonoSingleton<GenericEventManager>.Instance.RemoveListener<com.zenmerix.Player>(EGlobalEvent.OnPlayerJoinedLobby, PlayerJoinSuccess);
            MonoSingleton<GenericEventManager>.Instance.RemoveListener<LobbyJoinDeniedRequest.JoinError>(EGlobalEvent.OnPlayerJoinLobbyDenied, PlayerJoinFailed);
        }
        // The stats panel is a sibling, so destroying the row does not take it along; it has to be
        // destroyed here explicitly.
        Destroy(m_Stat.gameObject);
    }

    /// <summary>
    /// Hiding also hides the stats panel. Showing leaves the panel as it was, so an unopened panel
    /// stays closed.
    /// </summary>
    public void UpdateDisplay(bool aShowIt) {
        if (!aShowIt)
            m_Stat.gameObject.SetActive(aShowIt);
        gameObject.SetActive(aShowIt);
    }

    void UpdateVisual() {
        m_RobotHotSwapImage.color = m_GameDetail.configuration.game_mode == GameConfiguration.GameMode.AUTOPLAY ? MonoSingleton<GameManager>.Instance.m_RobotSwapActiveColor : MonoSingleton<GameManager>.Instance.m_RobotSwapInactiveColor;
        m_FriendPresentImage.color = MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.IsAnyoneFriend(m_GameDetail.players) ? MonoSingleton<GameManager>.Instance.m_FriendPresentActiveColor : MonoSingleton<GameManager>.Instance.m_FriendPresentInactiveColor;
        // The localized configuration name is used as a format string, and the first player's name
        // fills {0}. This requires at least one entry in players.
        m_GameNameText.text = string.Format(LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, m_GameDetail.configuration.name), m_GameDetail.players[0].name);
        // With 2 players and min_players 4, the label reads "2/4".
        m_PlayerCountText.text = m_GameDetail.players.Count.ToString() + "/" + m_GameDetail.configuration.min_players.ToString();
        m_GameClockText.text = TimeSpanUtil.GetTimeText(TimeSpan.FromSeconds(m_GameDetail.configuration.timeout), EPlayerClockTimeFormat.HighestDivisibleMaxIsDays);
        // The reason is cached because Update and OnTooltipClick read it again later.
        m_CannotJoinReason = MonoSingleton<AsmodeeManager2>.Instance.OnlineLobbyWorkflow.Lobby.CanJoin(m_GameDetail);
        m_JoinBtn.interactable = m_CannotJoinReason == ECannotJoinReason.None;
        // The tooltip button is shown only when joining is refused, so it can explain why.
        m_TooltipBtn.gameObject.SetActive(!m_JoinBtn.interactable);
    }

    //Block screen behind to avoid accidental double click
    void LockGameListScreenCanvas(bool aLock) {
        // The cast returns null if no list screen exists or the screen is another type, and the
        // lock is then skipped.
        GameListScreen screen = MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.GetScreen(EScreen.GameListScreen) as GameListScreen;
        if (screen != null)
            screen.LockMasterCanvas(aLock);
    }

    public void OnJoinClick() {
        if (mBlockInputs)
            return;
        LockGameListScreenCanvas(true);
        mBlockInputs = true;
        // Both listeners are registered before Join is sent, so an answer that arrives quickly is
        // not missed.
        MonoSingleton<GenericEventManager>.Instance.AddListener<com.zenmerix.Player>(EGlobalEvent.OnPlayerJoinedLobby, PlayerJoinSuccess);
        MonoSingleton<GenericEventManager>.Instance.AddListener<LobbyJoinDeniedRequest.JoinError>(EGlobalEvent.OnPlayerJoinLobbyDenied, PlayerJoinFailed);
        CarcGameConfigurationData data = (CarcGameConfigurationData)MonoSingleton<GameManager>.Instance.GameInfo.ExtractGameData(m_GameDetail.configuration);
        MonoSingleton<GameManager>.Instance.GameInfo.SetExpansion(data.GameVersions);
        MonoSingleton<GameManager>.Instance.GameInfo.SetOption(data.GameOptions);
        MonoSingleton<AsmodeeManager2>.Instance.OnlinePublicGameWorkflow.Join(m_GameDetail.game_id);
    }

    public void Update() {
        // Runs every frame and overrides what UpdateVisual set: offline, logged out or
        // uninitialized forces the button off, otherwise the cached reason decides.
        if (AsmodeeManager2.IsInitialized == false ||
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity == false ||
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.IsLoggedIn == false)
            m_JoinBtn.interactable = false;
        else
            m_JoinBtn.interactable = m_CannotJoinReason == ECannotJoinReason.None;
    }

    public void OnShowStatClick() {
        // Toggles the panel. The arrow animator's IsOpen then follows the panel's own active flag
        // after the toggle.
        m_Stat.gameObject.SetActive(!m_Stat.isActiveAndEnabled);
        m_ArrowToolTip.SetBool("IsOpen", m_Stat.gameObject.activeSelf);
    }

    ECannotJoinReason m_CannotJoinReason;
    public void OnTooltipClick() {
        if (m_CannotJoinReason == ECannotJoinReason.None)
            return;
        // Attached with no parent screen. Reasons without a case below leave text empty, so the
        // popup shows only the generic error title.
        TooltipScreen tooltip = MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.AttachScreen(EScreen.TooltipPopup, EScreen.None) as TooltipScreen;
        string text = string.Empty;

        switch (m_CannotJoinReason) {
            case ECannotJoinReason.NotEnoughGamePlayed:
                text = LocalizationUtil.LocalizeString(ELocalizationSection.Error_msg, "CARC_ERROR_SERVERBROWSER_NO20");
                // Inserts the literal "20" into the localized message's {0} placeholder.
                text = string.Format(text, "20");
                break;
            case ECannotJoinReason.NotEnoughKarma:
            case ECannotJoinReason.NotEnoughRank:
                text = LocalizationUtil.LocalizeString(ELocalizationSection.Error_msg, "CARC_ERROR_SERVERBROWSER_POPUP_CANNOT_JOIN_MIN_KARMA_RANKING");
                break;
            case ECannotJoinReason.None:
                break;
            case ECannotJoinReason.NotConnected:
                break;
            default:
                break;
        }

        tooltip.SetInfo(m_ParentScreen, m_JoinBtn.transform, new Vector3(-3, 0, 0), LocalizationUtil.LocalizeString(ELocalizationSection.Error_msg, "CARC_ERROR_GENERIC_ERROR_TITLE"), text);
    }

    void PlayerJoinSuccess(com.zenmerix.Player aPlayer) {
        // The joined-lobby event can report any player, so only the local player's join changes
        // screens.
        if (!MonoSingleton<GameManager>.Instance.GameInfo.IsMyPlayer(aPlayer))
            return;
        MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.AttachScreen(EScreen.MatchmakingLobbyScreen, EScreen.GameListScreen);
        // Passe par la callback de closeTransitionCallback pour laisser les animations se fairent
        MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.RemoveScreen(EScreen.GameListScreen);
    }

    void PlayerJoinFailed(LobbyJoinDeniedRequest.JoinError aCause) {
        // Both listeners are removed so a later click registers them again without duplicates, and
        // the canvas and row inputs are unlocked for another attempt.
        MonoSingleton<GenericEventManager>.Instance.RemoveListener<com.zenmerix.Player>(EGlobalEvent.OnPlayerJoinedLobby, PlayerJoinSuccess);
        MonoSingleton<GenericEventManager>.Instance.RemoveListener<LobbyJoinDeniedRequest.JoinError>(EGlobalEvent.OnPlayerJoinLobbyDenied, PlayerJoinFailed);
        LockGameListScreenCanvas(false);
        mBlockInputs = false;

        if (ApplicationManager.useDebugLog)
            Debug.LogWarning("GameListGame :: PlayerJoinFailed : Cannot join the lobby. Maybe it is full? - cause = " + aCause);

        GenericPopup.Show(
                "CARC_ERROR_POPUP_CANNOT_JOIN_LOBBY",
                ELocalizationSection.Error_msg,
                GenericPopup.EPopupButtons.Ok, null);
    }
}
