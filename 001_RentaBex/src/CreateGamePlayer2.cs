/*
 * One slot of the game-creation lobby: it holds a player record and keeps the slot's icon, avatar,
 * name and number text in step with it. The PlayerSelection given to Initialize supplies the
 * per-type sprites and is told when slots are added, removed or renumbered, so Initialize must run
 * before SetOwner, SetSlot, Reset or any click handler. A click either turns an online public slot
 * straight into a human player or opens a type-of-player popup whose choice comes back through the
 * private AddPlayer. Avatars come from a PlayerAvatarLoader keyed by the player's WWWPlayerID.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class CreateGamePlayer2 : MonoBehaviour
{
    #region CreatePackABC
    [SerializeField]
    public Image m_DefaultProfilAvatar;
    [SerializeField]
    public Image m_PlayerAvatar;
    [SerializeField]
    public GameObject m_PlayerMaskAvatar;
    [SerializeField]
    public Image m_Icone;
    [SerializeField]
    public TextMeshProUGUI m_PlayerName;
    [SerializeField]
    public TextMeshProUGUI m_PlayerNumber;
    [SerializeField]
    public GameObject m_RemoveBtn;
    [SerializeField]
    public Button m_Btn;

    /// <summary>
    /// Slot position shown in m_PlayerNumber, written only by SetPlayerNumber; SetOwner gives it 1,
    /// and the add paths pass it to PlayerSelection.AddSlot.
    /// </summary>
    public int m_PlayerNumberDigit;
    // state
    private PlayerSelection m_PlayerSelection;
    // current player
    private AsmodeePlayer m_CurrentPlayer;
    private PlayerAvatarLoader m_playerAvatarLoader;

    #endregion // CreatePackABC

    // data
    public AsmodeePlayer CurrentPlayer
    {
        get
        {
            return m_CurrentPlayer;
        }
    }

    /// <summary>
    /// Reads m_CurrentPlayer without a null check, so it throws while RemoveLastPlayer has left the
    /// player null.
    /// </summary>
    public ECreatePlayerType CreatePlayerType
    {
        get
        {
            return m_CurrentPlayer.CreatedPlayerType;
        }
    }

    // initialize
    public void Initialize(PlayerSelection aPlayerSelection)
    {
        m_PlayerSelection = aPlayerSelection;
    }

    /// <summary>
    /// Releases the avatar loader when the slot is destroyed; Reset does the same and also drops
    /// the reference.
    /// </summary>
    private void OnDestroy()
    {
        if (m_playerAvatarLoader != null)
        {
            m_playerAvatarLoader.Clean();
        }
    }

    // set player owner: first player
    public void SetOwner()
    {
        if (ApplicationManager.useDebugLog) { Debug.Log("CreateGamePlayer2::SetOwner"); }
        // The owner slot can't be clicked or removed, and it is numbered 1; with number 1,
        // SetPlayerNumber skips its SetPlayerType rebuild.
        m_Btn.enabled = false;
        m_RemoveBtn.SetActive(false);
        SetPlayerNumber(1);

        m_DefaultProfilAvatar.enabled = false;

        // With an online account, the slot shows the connected player, and SetAvatar swaps in the
        // avatar once the loader delivers it.
        if (AsmodeeManager2.IsInstantiated
            && AsmodeeManager2.Instance.OnlineAccount != null)
        {
            var tPlayer = AsmodeeManager2.Instance.OnlineAccount.ConnectedPlayer;

            m_CurrentPlayer = new CarcPlayer(tPlayer);

            m_PlayerName.text = m_CurrentPlayer.Name;

            m_playerAvatarLoader = new PlayerAvatarLoader();
            m_playerAvatarLoader.Init(m_CurrentPlayer.WWWPlayerID, null, SetAvatar);
        }
        else
        {
            // Offline, a local human named after the label plus the number text, which is already
            // "1" from the SetPlayerNumber call above.
            m_CurrentPlayer = new CarcPlayer(ECreatePlayerType.Human, -1, -1, LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_LEADERBOARD_COLUMN_PLAYER_LABEL") + " " + m_PlayerNumber.text);

            m_PlayerName.text = m_CurrentPlayer.Name;

            // Takes the sprite at index 1 of PlayerTypeData, so that array needs at least two
            // entries.
            m_Icone.sprite = m_PlayerSelection.PlayerTypeData[1].m_PlayerSprite;
        }
    }

    /// <summary>
    /// Does not call UpdateVisual; the icon is replaced only when the loader calls SetAvatar.
    /// </summary>
    public void SetInvite(AsmodeePlayer aPlayer, bool aRemoveButton = true, bool aEnableBtn = true)
    {
        m_CurrentPlayer = aPlayer;
        m_PlayerName.text = m_CurrentPlayer.Name;
        m_RemoveBtn.SetActive(aRemoveButton);
        m_Btn.enabled = aEnableBtn;
        m_playerAvatarLoader = new PlayerAvatarLoader();
        m_playerAvatarLoader.Init(m_CurrentPlayer.WWWPlayerID, null, SetAvatar);
    }

    public void SetSlot(ECreatePlayerType aPlayerType, int aPlayerNumber, bool aEnableRemoveBtn, bool aEnableBtn = true)
    {
        m_Btn.enabled = aEnableBtn;
        m_RemoveBtn.SetActive(aEnableRemoveBtn);

        // The number must be set before the type, because SetPlayerType builds the name from
        // m_PlayerNumber.text.
        SetPlayerNumber(aPlayerNumber);
        SetPlayerType(aPlayerType);
        UpdateVisual();
    }

    public void Reset(int aPlayerNumber)
    {
        if (m_playerAvatarLoader != null)
        {
            m_playerAvatarLoader.Clean();
            m_playerAvatarLoader = null;
        }

        // A None placeholder rather than null, so CreatePlayerType keeps working and the None
        // checks in the click paths see an unregistered slot.
        m_CurrentPlayer = new AsmodeePlayer(ECreatePlayerType.None, -1, -1, string.Empty);
        m_Icone.gameObject.SetActive(true);
        m_PlayerAvatar.gameObject.SetActive(false);
        m_PlayerMaskAvatar.SetActive(false);

        m_PlayerName.text = string.Empty;

        SetPlayerNumber(aPlayerNumber);
        m_RemoveBtn.SetActive(false);

        UpdateVisual();
    }

    // change player
    public void OnChangePlayerClick()
    {
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.MatchmakingLobbyScreen, AmplitudeNavAction.create_game_add_player, AmplitudeOtherAction.not_applicable);

        if (MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
        {
            // Online public games skip the popup: an empty slot is registered with PlayerSelection
            // first, then becomes a human slot.
            if (m_PlayerSelection.IsPrivateGame == false)
            {
                if (m_CurrentPlayer.CreatedPlayerType == ECreatePlayerType.None)
                {
                    m_PlayerSelection.AddSlot(m_PlayerNumberDigit);
                    m_RemoveBtn.SetActive(true);
                }
                
                SetPlayerType(ECreatePlayerType.Human);
                m_PlayerSelection.UpdateNumberOrder();
            }
            else
            {
                // Private online games pick from a popup fed with the friend id list; offline, the
                // popup gets no list.
                CreateGameTypeOfPlayer.ShowPopup(m_CurrentPlayer, m_PlayerSelection.GetFriendsIdList(), true, AddPlayer);
            }
        }
        else
        {
            CreateGameTypeOfPlayer.ShowPopup(m_CurrentPlayer, null, false, AddPlayer);
        }
    }

    /// <summary>
    /// Popup callback: it registers the slot if it was empty, then fills it as an invite (private)
    /// or as a typed slot.
    /// </summary>
    private void AddPlayer(AsmodeePlayer aPlayer)
    {
        if (ApplicationManager.useDebugLog && aPlayer.DOWPlayer != null)
        {
            Debug.Log("ONLINE CreateGamePlayer2::AddPlayer " + aPlayer.DOWPlayer.name + " localID:" + aPlayer.DOWPlayer.id);
        }

        if (m_CurrentPlayer.CreatedPlayerType == ECreatePlayerType.None)
        {
            m_PlayerSelection.AddSlot(m_PlayerNumberDigit);
            m_RemoveBtn.SetActive(true);
        }

        if (m_PlayerSelection.IsPrivateGame)
        {
            SetInvite(aPlayer);
        }
        else
        {
            // The remove button is hidden only for slot 2; slot 3 gets true, for example.
            SetSlot(aPlayer.CreatedPlayerType, m_PlayerNumberDigit, m_PlayerNumberDigit == 2 ? false : true);
        }

        m_PlayerSelection.UpdateNumberOrder();
    }

    // remove player
    public void OnRemovePlayer()
    {
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.MatchmakingLobbyScreen, AmplitudeNavAction.create_game_remove_player, AmplitudeOtherAction.not_applicable);

        // The slot leaves its own teardown and the renumbering to PlayerSelection.
        m_PlayerSelection.RemoveSlot(this);
    }

    // set number
    public void SetPlayerNumber(int aPlayerNumber)
    {
        if (ApplicationManager.useDebugLog) { Debug.Log("CreateGamePlayer2::SetPlayerNumber " + aPlayerNumber); }

        m_PlayerNumberDigit = aPlayerNumber;

        m_PlayerNumber.text = aPlayerNumber.ToString();

        // Offline, a renumbered non-owner slot rebuilds its player from the current type so the
        // name suffix follows the number, e.g. an AIEasy slot moved from 3 to 2 gets a name ending
        // " 2". The rebuild replaces m_CurrentPlayer with a new AsmodeePlayer.
        if (!MonoSingleton<GameManager>.Instance.GameInfo.IsOnline && m_CurrentPlayer != null && aPlayerNumber != 1)
        {
            SetPlayerType(CreatePlayerType);
        }
    }

    // replace 
    public void ReplacePlayer(AsmodeePlayer aNewPlayer)
    {
        if (ApplicationManager.useDebugLog) { Debug.Log("CreateGamePlayer2::ReplacePlayer "); }

        // Reference equality: passing the same object does nothing, including no redraw.
        if (m_CurrentPlayer == aNewPlayer)
        {
            return;
        }

        RemoveLastPlayer();

        m_CurrentPlayer = aNewPlayer;

        UpdateVisual();
    }

    // set player type
    public virtual void SetPlayerType(ECreatePlayerType aPlayerType)
    {
        if (ApplicationManager.useDebugLog) { Debug.Log("CreateGamePlayer2::SetPlayerType " + aPlayerType.ToString()); }

        var tName = string.Empty;

        // None, or any type not listed, leaves tName empty.
        switch (aPlayerType)
        {
            case ECreatePlayerType.Human:
                tName = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_LEADERBOARD_COLUMN_PLAYER_LABEL") + " " + m_PlayerNumber.text;
                break;
            case ECreatePlayerType.AIEasy:
                tName = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_MATCHMAKING_LOBBY_AIEASYNEW") + " " + m_PlayerNumber.text;
                break;
            case ECreatePlayerType.AIMedium:
                tName = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_MATCHMAKING_LOBBY_AIMEDIUMNEW") + " " + m_PlayerNumber.text;
                break;
            case ECreatePlayerType.AIHard:
                tName = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_MATCHMAKING_LOBBY_AIHARDNEW") + " " + m_PlayerNumber.text;
                break;
            case ECreatePlayerType.AIExpert:
                tName = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_MATCHMAKING_LOBBY_AICHAMPIONNEW") + " " + m_PlayerNumber.text;
                break;
        }

        // Replaces m_CurrentPlayer with a fresh AsmodeePlayer rather than editing the existing
        // one.
        AddPlayer(aPlayerType, tName);

        UpdateVisual();
    }
    
    public void RemoveLastPlayer()
    {
        if (ApplicationManager.useDebugLog) { Debug.Log("CreateGamePlayer2::RemoveLastPlayer "); }

        if (m_CurrentPlayer == null)
        {
            return;
        }

        // A null player is drawn as None by UpdateVisual, but CreatePlayerType can't read it.
        m_CurrentPlayer = null;
    }

    // add player
    public void AddPlayer(ECreatePlayerType aPlayerType, string aName)
    {
        if (ApplicationManager.useDebugLog) { Debug.Log("CreateGamePlayer2::AddPlayer " + aPlayerType + " " + aName); }

        // For None, aName is ignored and the name is stored empty.
        if (aPlayerType == ECreatePlayerType.None)
        {
            m_CurrentPlayer = new AsmodeePlayer(ECreatePlayerType.None, -1, -1, string.Empty);
            return;
        }
        
        m_CurrentPlayer = new AsmodeePlayer(aPlayerType, -1, -1, aName);
    }

    private void SetAvatar(Sprite aAvatar)
    {
        if (ApplicationManager.useDebugLog) { Debug.Log("CreateGamePlayer2::SetAvatar"); }

        m_PlayerAvatar.gameObject.SetActive(true);
        m_PlayerMaskAvatar.SetActive(true);
        m_Icone.gameObject.SetActive(false);

        // With no sprite, the default profile image is shown and the avatar and mask are hidden
        // again.
        if (aAvatar != null)
        {
            m_PlayerAvatar.sprite = aAvatar;
        }
        else
        {
            m_DefaultProfilAvatar.enabled = true;
            m_PlayerMaskAvatar.gameObject.SetActive(false);
            m_PlayerAvatar.gameObject.SetActive(false);
        }
    }

    #region Utils
    // update visual
    private void UpdateVisual()
    {
        if (ApplicationManager.useDebugLog) { Debug.Log("CreateGamePlayer2::UpdateVisual"); }

        // A null player is drawn as an empty slot of type None.
        ECreatePlayerType tCreatePlayerType = m_CurrentPlayer == null ? ECreatePlayerType.None : m_CurrentPlayer.CreatedPlayerType;

        // Hidden on every redraw; only SetAvatar with a null sprite turns it back on.
        m_DefaultProfilAvatar.enabled = false;

        // The first PlayerTypeData entry matching the type wins; with no match, the icon stays as
        // it was but the name is still refreshed.
        for (int i = 0; i < m_PlayerSelection.PlayerTypeData.Length; i++)
        {
            var cCreatePlayerData = m_PlayerSelection.PlayerTypeData[i];

            if (cCreatePlayerData.m_PlayerType == tCreatePlayerType)
            {
                if (cCreatePlayerData.m_PlayerType == ECreatePlayerType.Human)
                {
                    // A human with a known WWWPlayerID has the loader write straight into m_Icone
                    // with no callback; without one, the shared default avatar sprite is used.
                    if (m_CurrentPlayer != null && m_CurrentPlayer.WWWPlayerID != -1)
                    {
                        m_playerAvatarLoader = new PlayerAvatarLoader();
                        m_playerAvatarLoader.Init(m_CurrentPlayer.WWWPlayerID, m_Icone, null);
                    }
                    else
                    {
                        m_Icone.sprite = MonoSingleton<AvatarSpriteManager>.Instance.m_DefaultAvatarSprite;
                    }
                }
                else
                {
                    m_Icone.sprite = cCreatePlayerData.m_PlayerSprite;
                }

                break;
            }
        }

        m_PlayerName.text = m_CurrentPlayer == null ? string.Empty : m_CurrentPlayer.Name;
    }

    private ECreatePlayerType GetNextPlayer(ECreatePlayerType aPlayerType)
    {
        // Adds one to the enum's integer value modulo 7, then maps Tutorial and every later value
        // to None, so repeated calls cycle back to None.
        ECreatePlayerType cCurrentPlayer = (ECreatePlayerType)(((int)aPlayerType + 1) % 7);

        if (cCurrentPlayer >= ECreatePlayerType.Tutorial)
        {
            cCurrentPlayer = ECreatePlayerType.None;
        }
        return cCurrentPlayer;
    }
    #endregion // Utils
}
