/*
 * Shows a player's avatar image and an online-status dot. The Init methods resolve a Player,
 * either the signed-in account or one found in the game info. They pass its id to a
 * PlayerAvatarLoader, whose SetAvatar callback shows the sprite; Reset cleans up the loader and
 * hides the image. Every half second the dot is recoloured: by connection quality for the
 * signed-in player, otherwise by presence in the game or lobby, otherwise by the is_active flag.
 * Offline is the fallback colour.
 */
using UnityEngine;
using UnityEngine.UI;
using com.zenmerix;

public class PlayerAvatar : MonoBehaviour
{
    #region Accessors
    public bool UseOnlineDot
    {
        get { return m_UseOnlineDot; }
    }
    #endregion

    #region Inspector
    [SerializeField] private Image m_PlayerAvatarImage;
    [SerializeField] private GameObject m_MaskAvatarImage;
    [SerializeField] private Image m_OnlineDot;
    #endregion

    #region Members
    /// <summary>
    /// Seconds between dot refreshes. m_UpdateDotTime holds the Time.time of the last refresh.
    /// </summary>
    private float m_UpdateDotPeriod = 0.5f;
    private float m_UpdateDotTime;
    private Player m_Player = null;

    private bool m_UseOnlineDot = false;
    #endregion

    #region Methods

    #region Lifecycle
    #region Unity API
    private void Start()
    {
        if (m_OnlineDot != null)
        {
            m_OnlineDot.color = MonoSingleton<GameManager>.Instance.m_DotOfflineColor;
        }

        UpdateOnlineDot();
    }

    private void Update()
    {
        // With the default period, a refresh at 10.0 s makes the next one run on the first frame
        // at or after 10.5 s.
        if (Time.time - m_UpdateDotTime >= m_UpdateDotPeriod)
        {
            UpdateOnlineDot();
        }
    }
    /// <summary>
    /// The Init methods create this lazily and reuse it across calls. Reset cleans it and sets it
    /// to null, so the next Init builds a new one.
    /// </summary>
    private PlayerAvatarLoader m_playerAvatarLoader;

    private void OnDestroy()
    {
        if (m_playerAvatarLoader != null)
        {
            m_playerAvatarLoader.Clean();
        }
    }
    #endregion
    #endregion

    #region Init
    public void InitMyAvatar(bool aUseOnlineDot)
    {
        // With no online manager or no signed-in account there is no player to show, so the avatar
        // is cleared.
        if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != null)
        {
            Player l_Player = MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer;
            InitAvatar(l_Player, aUseOnlineDot);
        }
        else
        {
            Reset();
        }
    }

    public void InitAvatar(int aWWWId, bool aUseOnlineDot)
    {
        m_Player = null;
        // The signed-in account is matched by id first; the game info is searched only when it
        // does not match.
        if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != null &&
            MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer != null && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id == aWWWId)
        {
            m_Player = MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer;
        }
        else
        {
            m_Player = MonoSingleton<GameManager>.Instance.GameInfo.GetDowPlayerByWWWId(aWWWId);
        }

        // If no Player object is found, the avatar is still loaded by raw id. m_Player stays null,
        // though, so UpdateOnlineDot keeps the dot in the offline colour.
        if (m_Player == null)
        {
            // Reset does not touch the dot, so its visibility still follows aUseOnlineDot.
            ActiveOnlineDot(aUseOnlineDot);
            Reset();

            if (m_playerAvatarLoader == null)
            {
                m_playerAvatarLoader = new PlayerAvatarLoader();
            }

            m_playerAvatarLoader.Init(aWWWId, null, SetAvatar);
        }
        else
        {
            InitAvatar(m_Player, aUseOnlineDot);
        }
    }

    public void InitAvatar(Player aPlayer, bool aUseOnlineDot = false)
    {
        m_Player = aPlayer;
        ActiveOnlineDot(aUseOnlineDot);

        if (m_Player != null)
        {
            if (m_playerAvatarLoader == null)
            {
                m_playerAvatarLoader = new PlayerAvatarLoader();
            }

            m_playerAvatarLoader.Init(m_Player.w_w_w_id, null, SetAvatar);
        }
        else
        {
            Reset();
        }
    }
    #endregion

    public void Reset()
    {
        if (m_playerAvatarLoader != null)
        {
            m_playerAvatarLoader.Clean();
            m_playerAvatarLoader = null;
        }

        // The mask is hidden along with the image until SetAvatar receives a sprite.
        m_PlayerAvatarImage.sprite = null;
        m_MaskAvatarImage.SetActive(false);
        m_PlayerAvatarImage.gameObject.SetActive(false);
    }

    private void SetAvatar(Sprite aAvatar)
    {
        m_PlayerAvatarImage.gameObject.SetActive(true);
        m_MaskAvatarImage.SetActive(true);
        // A null sprite shows the image object but hides the mask, and the previous sprite stays
        // assigned.
        if (aAvatar != null)
        {
            m_PlayerAvatarImage.sprite = aAvatar;
        }
        else
        {
            m_MaskAvatarImage.gameObject.SetActive(false);
        }
    }

    public void ActiveOnlineDot(bool aActive)
    {
        // Both the dot and its parent are toggled. With no dot assigned, the flag is forced back
        // to false, so UseOnlineDot is true only when a dot exists.
        m_UseOnlineDot = aActive;
        if (m_OnlineDot != null)
        {
            m_OnlineDot.transform.parent.gameObject.SetActive(m_UseOnlineDot);
            m_OnlineDot.gameObject.SetActive(m_UseOnlineDot);
        }
        else
        {
            m_UseOnlineDot = false;
        }
    }

    private void UpdateOnlineDot()
    {
        // The timestamp is taken before the early returns, so a hidden dot also waits a full
        // period before the next check.
        m_UpdateDotTime = Time.time;

        if (!m_UseOnlineDot)
        {
            return;
        }

        if (m_OnlineDot == null)
        {
            return;
        }

        if (!m_OnlineDot.gameObject.activeSelf)
        {
            return;
        }

        Color l_Color = MonoSingleton<GameManager>.Instance.m_DotOfflineColor;

        if (AsmodeeManager2.IsInitialized &&
            MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn &&
            m_Player != null)
        {
            Player l_ConnectedPlayer = MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer;
            // Connection quality is shown only in the slot holding the signed-in player. HIGH and
            // MEDIUM share the medium colour, and any other quality value falls back to offline.
            bool l_ConnectedPlayerInSlot = l_ConnectedPlayer != null && m_Player.w_w_w_id == l_ConnectedPlayer.w_w_w_id;

            if (l_ConnectedPlayerInSlot)
            {
                switch (MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.ConnectivityQuality)
                {
                    case ConnectivityManager.QUALITY.BEST:
                        l_Color = MonoSingleton<GameManager>.Instance.m_DotOnlineColor; break;
                    case ConnectivityManager.QUALITY.HIGH:
                        l_Color = MonoSingleton<GameManager>.Instance.m_DotOnlineMediumColor; break;
                    case ConnectivityManager.QUALITY.MEDIUM:
                        l_Color = MonoSingleton<GameManager>.Instance.m_DotOnlineMediumColor; break;
                    case ConnectivityManager.QUALITY.LOW:
                        l_Color = MonoSingleton<GameManager>.Instance.m_DotOnlineLowColor; break;
                    default: //No Internet
                        l_Color = MonoSingleton<GameManager>.Instance.m_DotOfflineColor; break;
                }
            }
            else if (MonoSingleton<GameManager>.Instance.GameInfo != null)
            {
                // For other players, presence in the current game decides the colour. If the
                // player is not in the game, the online lobby (when there is one) is searched by
                // id. If both searches miss, is_active picks online or offline.
                AsmodeePlayer l_AsmodeePlayer = MonoSingleton<GameManager>.Instance.GameInfo.GetPlayerWithWWWId(m_Player.w_w_w_id);
                if (l_AsmodeePlayer == null)
                {
                    // Not play an online game, look into online lobby
                    l_AsmodeePlayer = MonoSingleton<AsmodeeManager2>.Instance.OnlineLobbyWorkflow.Lobby?.Players.Find(x => x.WWWPlayerID == m_Player.w_w_w_id);
                }

                if (l_AsmodeePlayer != null)
                {
                    switch (l_AsmodeePlayer.Presence)
                    {
                        case EPlayerPresence.InGame:
                            l_Color = MonoSingleton<GameManager>.Instance.m_DotOnlineColor; break;
                        case EPlayerPresence.Present:
                            l_Color = MonoSingleton<GameManager>.Instance.m_DotOnlineLowColor; break;
                        case EPlayerPresence.Absent:
                        default:
                            l_Color = MonoSingleton<GameManager>.Instance.m_DotOfflineColor; break;
                    }
                }
                else
                {
                    l_Color = m_Player.is_active ? MonoSingleton<GameManager>.Instance.m_DotOnlineColor : MonoSingleton<GameManager>.Instance.m_DotOfflineColor;
                }
            }
        }

        m_OnlineDot.color = l_Color;
    }
    #endregion
}
