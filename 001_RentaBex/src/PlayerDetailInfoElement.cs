/*
 * Fills a player detail panel that exists in two copies, a bottom layout and a top layout (the
 * _Top fields), and keeps them identical. SetPlayer writes the name, stats, karma stars, presence
 * dot and avatar. It also picks the friend and ignore buttons from the online friend directory and
 * subscribes to change events so UpdateFriendIgnoreList can refresh those buttons later.
 * SetPosition then places the panel and chooses which layout shows. OnCloseClick unsubscribes,
 * hides the panel and runs the close callback, while the click handlers change the directory.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerDetailInfoElement : MonoBehaviour
{
    /// <summary>
    /// Each stat text has a _Top twin, and SetPlayer writes both, so whichever layout SetPosition
    /// activates shows the same data.
    /// </summary>
    public TextMeshProUGUI m_NameText;
    public TextMeshProUGUI m_Ranking;
    public TextMeshProUGUI m_Ranking_Top;
    public TextMeshProUGUI m_GamePlayed;
    public TextMeshProUGUI m_GamePlayed_Top;
        
    public Image m_OnlineDot;

    public Image m_ProfileImage;

    public Button m_FriendBtn;
    public Button m_FriendBtn_Top;
    public Button m_IgnoreBtn;
    public Button m_IgnoreBtn_Top;
    public Button m_UnFriendBtn;
    public Button m_UnFriendBtn_Top;
    public Button m_UnIgnoreBtn;
    public Button m_UnIgnoreBtn_Top;
    /// <summary>
    /// These are indexed in step with m_KarmaObj_Top and GameManager.m_KarmaLevel. SetPlayer loops
    /// over this array's length, so the other two need at least as many entries.
    /// </summary>
    public GameObject[] m_KarmaObj;
    public GameObject[] m_KarmaObj_Top;

    private AsmodeePlayer m_Player;
    public AsmodeePlayer Player { get { return m_Player; } }

    private RectTransform m_RT;
    /// <summary>
    /// Looks up the RectTransform on first access and caches it.
    /// </summary>
    public RectTransform RT { get { if (m_RT == null) m_RT = GetComponent<RectTransform>(); return m_RT; } }

    [SerializeField]
    private GameObject m_Top;
    [SerializeField]
    private GameObject m_Bottom;
    private RectTransform m_Parent;

    /// <summary>
    /// When true, the friend and ignore handlers hide the panel right after changing the directory.
    /// </summary>
    private bool m_CloseOnFriendOrIgnore;

    private Action CloseButtonAction;
    private Action OnShowAction;

    [SerializeField]
    private PlayerAvatar m_PlayerAvatar;

    /// <summary>
    /// Created on the first SetPlayer and reused for every later player. OnDestroy cleans it.
    /// </summary>
    private PlayerAvatarLoader m_playerAvatarLoader = null;

    private void OnDestroy()
    {
        if(m_playerAvatarLoader != null)
        {
            m_playerAvatarLoader.Clean();
        }
    }

    public void SetPlayer(AsmodeePlayer aPlayer, bool aCloseOnFriendOrIgnore)
    {
        // This runs on every SetPlayer call, and only OnCloseClick removes these listeners.
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnFriendChanged, UpdateFriendIgnoreList);
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnIgnoreChanged, UpdateFriendIgnoreList);

        m_Player = aPlayer;

        m_CloseOnFriendOrIgnore = aCloseOnFriendOrIgnore;

        // Friend and ignore states are read once here to set the initial buttons. Later changes
        // arrive through UpdateFriendIgnoreList.
        bool lbIsFriend = MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.GetFriend(aPlayer.WWWPlayerID) != null;
        bool lbIsIgnore = MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.GetIgnore(aPlayer.WWWPlayerID) != null;

        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;

        m_NameText.text = aPlayer.Name;

        // For an ignored player, rank and games played show the localized not-available text in
        // both layouts instead of the stats.
        if (lbIsIgnore)
        {
            m_Ranking.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_GENERIC_NA");
            m_GamePlayed.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_GENERIC_NA");

            m_Ranking_Top.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_GENERIC_NA");
            m_GamePlayed_Top.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_GENERIC_NA");
        }
        else
        {
            // Format "0" prints the rank score with no decimal digits, so a fractional score
            // appears rounded to a whole number.
            m_Ranking.text = aPlayer.DOWPlayer.rank_score.ToString("0");
            m_GamePlayed.text = aPlayer.DOWPlayer.nb_games.ToString();

            m_Ranking_Top.text = aPlayer.DOWPlayer.rank_score.ToString("0");
            m_GamePlayed_Top.text = aPlayer.DOWPlayer.nb_games.ToString();

        }

        // Karma maps to a five-star level, which picks a single color for every star. Which stars
        // show is decided separately against the GameManager thresholds.
        int llKarmaLevel = KarmaUtil.Get5StarRatingByKarmaLevel(aPlayer.DOWPlayer.karma);
        Color llKarmaColor = KarmaUtil.GetColorByKarmaLevel(llKarmaLevel);

        for (int i = 0; i < m_KarmaObj.Length; i++)
        {
            // Star i shows once karma reaches threshold i. For example, with thresholds 0, 20, 40,
            // 60, 80, a karma of 45 lights the first three stars in both layouts.
            m_KarmaObj[i].SetActive(aPlayer.DOWPlayer.karma >= MonoSingleton<GameManager>.Instance.m_KarmaLevel[i]);
            m_KarmaObj_Top[i].SetActive(aPlayer.DOWPlayer.karma >= MonoSingleton<GameManager>.Instance.m_KarmaLevel[i]);

            m_KarmaObj[i].GetComponent<Image>().color = llKarmaColor;
            m_KarmaObj_Top[i].GetComponent<Image>().color = llKarmaColor;
        }
        // Only Absent gets the offline color, and every other presence value uses the online
        // color.
        m_OnlineDot.color = m_Player.Presence == EPlayerPresence.Absent ? MonoSingleton<GameManager>.Instance.m_DotOfflineColor : MonoSingleton<GameManager>.Instance.m_DotOnlineColor;

        if (m_playerAvatarLoader == null)
        {
            m_playerAvatarLoader = new PlayerAvatarLoader();
        }
        
        // Loads the new player's avatar into m_ProfileImage through the same loader instance.
        m_playerAvatarLoader.Init(aPlayer.WWWPlayerID, m_ProfileImage, null);

        // Runs the callback set by SetOnShowEventHandler before the panel is activated.
        OnShowAction.SafeInvoke();
                
        // In each layout, exactly one of add friend or unfriend is shown, and exactly one of
        // ignore or unignore.
        gameObject.SetActive(true);
        m_FriendBtn.gameObject.SetActive(!lbIsFriend);
        m_IgnoreBtn.gameObject.SetActive(!lbIsIgnore);
        m_UnFriendBtn.gameObject.SetActive(lbIsFriend);
        m_UnIgnoreBtn.gameObject.SetActive(lbIsIgnore);

        m_FriendBtn_Top.gameObject.SetActive(!lbIsFriend);
        m_IgnoreBtn_Top.gameObject.SetActive(!lbIsIgnore);
        m_UnFriendBtn_Top.gameObject.SetActive(lbIsFriend);
        m_UnIgnoreBtn_Top.gameObject.SetActive(lbIsIgnore);

        if (aPlayer != null && aPlayer.DOWPlayer != null)
            m_PlayerAvatar.InitAvatar(aPlayer.DOWPlayer, false);
    }

    /// <summary>
    /// Places the panel at the parent's world position plus aOffset, or at aOffset alone when there
    /// is no parent. At or above the marker's height, the bottom layout shows; below it, the top
    /// layout shows, so exactly one is active. For example, panel y 300 against marker y 250 shows
    /// m_Bottom.
    /// </summary>
    public void SetPosition(Vector3 aOffset, RectTransform aParent, RectTransform aDummyPosPlayerDetail)
    {
        m_Parent = aParent;

        transform.position = (m_Parent == null ? Vector3.zero : m_Parent.position) + aOffset;

        m_Bottom.SetActive(transform.position.y >= aDummyPosPlayerDetail.position.y);
        m_Top.SetActive(transform.position.y < aDummyPosPlayerDetail.position.y);
    }

    public void SetOnShowEventHandler(Action aOnShowTriggerAction)
    {
        // Replaces any earlier handler, so only one show callback is kept. The close handler
        // setter below works the same way.
        OnShowAction = aOnShowTriggerAction;
    }

    public void SetCloseButtonEventHandler(Action aOnCloseButtonTriggerAction)
    {
        CloseButtonAction = aOnCloseButtonTriggerAction;
    }

    public void OnCloseClick()
    {
        // Unsubscribing here stops a hidden panel from reacting to friend or ignore changes. The
        // close callback runs only if one was set.
        MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnFriendChanged, UpdateFriendIgnoreList);
        MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnIgnoreChanged, UpdateFriendIgnoreList);

        gameObject.SetActive(false);
        if (CloseButtonAction != null)
        {
            CloseButtonAction();
        }
    }

    /// <summary>
    /// This handler does not swap the buttons itself. They change in UpdateFriendIgnoreList when an
    /// OnFriendChanged event arrives.
    /// </summary>
    public void OnUnFriendClick()
    {
        MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.RemoveFriend(m_Player.WWWPlayerID);
        MonoSingleton<AmplitudeManager>.Instance.FriendManagement(AmplitudeFriendAction.remove);
        if (m_CloseOnFriendOrIgnore)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unlike the friend, unfriend and ignore handlers, this one makes no FriendManagement call.
    /// </summary>
    public void OnUnIgnoreClick()
    {
        MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.RemoveIgnore(m_Player.WWWPlayerID);
        if (m_CloseOnFriendOrIgnore)
        {
            gameObject.SetActive(false);
        }
    }

    public void OnFriendClick()
    {
        MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.AddFriend(m_Player.WWWPlayerID);
        MonoSingleton<AmplitudeManager>.Instance.FriendManagement(AmplitudeFriendAction.add);
        if (m_CloseOnFriendOrIgnore)
            gameObject.SetActive(false);
    }

    public void OnIgnoreClick()
    {
        MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.AddIgnore(m_Player.WWWPlayerID);
        MonoSingleton<AmplitudeManager>.Instance.FriendManagement(AmplitudeFriendAction.ignore);
        if (m_CloseOnFriendOrIgnore)
            gameObject.SetActive(false);
    }

    /// <summary>
    /// Re-reads the directory to set the add buttons. Each remove button is the inverse of the
    /// bottom layout's add button, and the top remove buttons copy that same bottom state.
    /// </summary>
    void UpdateFriendIgnoreList()
    {
        m_FriendBtn.gameObject.SetActive(MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.GetFriend(m_Player.WWWPlayerID) == null);
        m_FriendBtn_Top.gameObject.SetActive(MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.GetFriend(m_Player.WWWPlayerID) == null);
        m_IgnoreBtn.gameObject.SetActive(MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.GetIgnore(m_Player.WWWPlayerID) == null);
        m_IgnoreBtn_Top.gameObject.SetActive(MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.GetIgnore(m_Player.WWWPlayerID) == null);
        m_UnFriendBtn.gameObject.SetActive(!m_FriendBtn.gameObject.activeSelf);
        m_UnFriendBtn_Top.gameObject.SetActive(!m_FriendBtn.gameObject.activeSelf);
        m_UnIgnoreBtn.gameObject.SetActive(!m_IgnoreBtn.gameObject.activeSelf);
        m_UnIgnoreBtn_Top.gameObject.SetActive(!m_IgnoreBtn.gameObject.activeSelf);
    }

    /// <summary>
    /// Changes only whether the add friend and ignore buttons accept clicks, not whether they are
    /// visible.
    /// </summary>
    private void SetactiveBtn(bool aActive)
    {
        m_FriendBtn.interactable = aActive;
        m_IgnoreBtn.interactable = aActive;

        m_FriendBtn_Top.interactable = aActive;
        m_IgnoreBtn_Top.interactable = aActive;
    }
}
