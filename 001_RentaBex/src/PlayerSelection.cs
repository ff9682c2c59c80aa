/*
 * Builds and edits up to six player slots for creating a game. Start instantiates six
 * CreateGamePlayer2 slots and fills them from saved local or online preferences, or for a private
 * game from the game info's players. It splits them into an active list, in display order, and an
 * inactive pool. AddSlot and RemoveSlot move slots between the two, and UpdateNumberOrder
 * renumbers the active ones and reports how many are filled. Initialize must run before Start,
 * because Start reads its flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.zenmerix;

/// <summary>
/// Script permettant la configuration du nombre de joueurs.
/// </summary>
public class PlayerSelection : MonoBehaviour
{
    #region Members

    [SerializeField] private Transform m_PlayerParent;
    [SerializeField] private CreateGamePlayer2 m_PrefabPlayer;
    /// <summary>
    /// Start splits the six slots between these lists. The active list order matches the on-screen
    /// order, because slots are parented in creation order and AddSlot moves a revived slot to the
    /// end.
    /// </summary>
    private List<CreateGamePlayer2> m_PlayerScriptActive = new List<CreateGamePlayer2>();
    private List<CreateGamePlayer2> m_PlayerScriptInactive = new List<CreateGamePlayer2>();

    public CreatePlayerData[] PlayerTypeData;

    /// <summary>
    /// Invoked by UpdateNumberOrder with the number of active slots whose type is not None.
    /// </summary>
    public System.Action<int> OnPlayerCountChange;

    bool m_IsOnlineGame = false;
    bool m_IsPrivateGame = false;
    bool m_CanPlayerInteract = true;

    #endregion

    #region Accessors
    public bool IsOnlineGame
    {
        get { return m_IsOnlineGame; }
    }

    public bool IsPrivateGame
    {
        get { return m_IsPrivateGame; }
    }

    public bool CanPlayerInteract
    {
        get { return m_CanPlayerInteract; }
    }
    #endregion

    #region Init
    void Start()
    {
        // Offline example with two saved humans and two saved AI levels: slot 0 is the owner and
        // slot 1 is human. Slots 2 and 3 take m_AILevel[0] and m_AILevel[1]. Slot 4 is an empty
        // slot that stays visible, and slot 5 is hidden.
        int l_AvailableLocalHumanPlayerSlots = MonoSingleton<IglooSaveGameManager>.Instance.DataGamePrefs.m_NbLocalHumanPlayers;
        for (int i = 0; i < 6; i++)
        {
            CreateGamePlayer2 l_CurrentPlayer = Instantiate(m_PrefabPlayer);
            l_CurrentPlayer.Initialize(this);

            if (i == 0)
            {
                l_CurrentPlayer.SetOwner();
            }
            else
            {
                if (!m_IsOnlineGame)
                {
                    if (i < l_AvailableLocalHumanPlayerSlots)
                    {
                        l_CurrentPlayer.SetSlot(ECreatePlayerType.Human, i + 1, (i > 1 && m_CanPlayerInteract), m_CanPlayerInteract);
                    }
                    else if (i < (l_AvailableLocalHumanPlayerSlots + MonoSingleton<IglooSaveGameManager>.Instance.DataGamePrefs.m_AILevel.Count))
                    {
                        // Saved AI levels are ints cast straight to ECreatePlayerType, which is
                        // why SaveGamePrefs stores a fixed number per difficulty.
                        l_CurrentPlayer.SetSlot((ECreatePlayerType)MonoSingleton<IglooSaveGameManager>.Instance.DataGamePrefs.m_AILevel[i- l_AvailableLocalHumanPlayerSlots], i + 1, (i > 1 && m_CanPlayerInteract), m_CanPlayerInteract);
                    }
                    else
                    {
                        // slot vides
                        l_CurrentPlayer.SetSlot(ECreatePlayerType.None, i + 1, false, true);
                        // Only the first empty slot after the filled ones stays visible, and none
                        // stay visible when interaction is off.
                        if (i > (l_AvailableLocalHumanPlayerSlots + MonoSingleton<IglooSaveGameManager>.Instance.DataGamePrefs.m_AILevel.Count) || !m_CanPlayerInteract)
                        {
                            l_CurrentPlayer.gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    if (m_IsPrivateGame)
                    {
                        // A private game that already has players lists them by slot index.
                        // Without any, index 1 stays visible and every later slot is hidden.
                        if (MonoSingleton<GameManager>.Instance.GameInfo.PlayerCount > 0)
                        {
                            if (i < MonoSingleton<GameManager>.Instance.GameInfo.PlayerCount)
                            {
                                l_CurrentPlayer.SetInvite(MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex[i], m_CanPlayerInteract, m_CanPlayerInteract);
                            }
                            else
                            {
                                // slot vides
                                l_CurrentPlayer.SetSlot(ECreatePlayerType.None, i, false, true);
                                if (i > MonoSingleton<GameManager>.Instance.GameInfo.PlayerCount || !m_CanPlayerInteract)
                                {
                                    l_CurrentPlayer.gameObject.SetActive(false);
                                }
                            }
                        }
                        else
                        {
                            l_CurrentPlayer.SetSlot(ECreatePlayerType.None, i + 1, (i > 1), true);
                            if (i > 1)
                            {
                                l_CurrentPlayer.gameObject.SetActive(false);
                            }
                        }
                    }
                    else if (i < MonoSingleton<IglooSaveGameManager>.Instance.DataGamePrefs.m_NbOnlineHumanPlayers)
                    {
                        l_CurrentPlayer.SetSlot(ECreatePlayerType.Human, i + 1, (i > 1 && m_CanPlayerInteract), false);
                    }
                    else
                    {
                        // slot vides
                        l_CurrentPlayer.SetSlot(ECreatePlayerType.None, i + 1, false, true);
                        if (i > MonoSingleton<IglooSaveGameManager>.Instance.DataGamePrefs.m_NbOnlineHumanPlayers || !m_CanPlayerInteract)
                        {
                            l_CurrentPlayer.gameObject.SetActive(false);
                        }
                    }
                }
            }

            // Slots are sorted by whether they ended up visible. They are then parented under
            // m_PlayerParent in creation order, with unit scale and zero local position.
            if (l_CurrentPlayer.gameObject.activeSelf)
            {
                m_PlayerScriptActive.Add(l_CurrentPlayer);
            }
            else
            {
                m_PlayerScriptInactive.Add(l_CurrentPlayer);
            }
            
            l_CurrentPlayer.transform.SetParent(m_PlayerParent);
            l_CurrentPlayer.transform.localScale = Vector3.one;
            l_CurrentPlayer.transform.localPosition = Vector3.zero;
        }

        // This also fires OnPlayerCountChange once with the starting count.
        UpdateNumberOrder();
    }

    /// <summary>
    /// Start reads these flags to lay out the slots, so later calls do not change the layout.
    /// AddPlayersToGameInfo and SaveGamePrefs read them when they run.
    /// </summary>
    public void Initialize(bool aIsOnlineGame, bool aIsPrivateGame = false, bool aCanPlayerInteract = true)
    {
        m_IsOnlineGame = aIsOnlineGame;
        m_IsPrivateGame = aIsPrivateGame;
        m_CanPlayerInteract = aCanPlayerInteract;
    }
    #endregion

    /// <summary>
    /// Collects, in slot order, the online id of each active slot that carries a DOWPlayer. Slots
    /// without one are skipped, and duplicate ids are kept.
    /// </summary>
    public List<int> GetFriendsIdList()
    {
        List<int> l_FriendsIdList = new List<int>();

        for (int i = 0; i < m_PlayerScriptActive.Count; i++)
        {
            if (m_PlayerScriptActive[i].CurrentPlayer != null && m_PlayerScriptActive[i].CurrentPlayer.DOWPlayer != null)
            {
                l_FriendsIdList.Add(m_PlayerScriptActive[i].CurrentPlayer.DOWPlayer.w_w_w_id);
            }
        }

        return l_FriendsIdList;
    }

    #region Modifications
    public void AddSlot(int a_PlayerNumber)
    {
        // No slot is added beyond six. With six active, the sixth slot is reset instead, if it
        // holds a player.
        if (m_PlayerScriptActive.Count == 6)
        {
            //Si le 6eme joueur n'est pas NS, on reset le joueur 6 en NS
            if (m_PlayerScriptActive[5].CreatePlayerType != ECreatePlayerType.None)
            {
                m_PlayerScriptActive[5].Reset(a_PlayerNumber - 1);
            }
        }
        else
        {
            // Start creates six slots, so fewer than six active means the pool is not empty and
            // index 0 exists.
            CreateGamePlayer2 l_Player = m_PlayerScriptInactive[0];
            m_PlayerScriptInactive.RemoveAt(0);

            l_Player.gameObject.SetActive(true);
            // Moving it to the last sibling keeps the screen order in step with the active list,
            // where it is appended.
            l_Player.transform.SetAsLastSibling();
            l_Player.Reset(a_PlayerNumber + 1);
            m_PlayerScriptActive.Add(l_Player);
        }

        UpdateNumberOrder();
    }

    public void RemoveSlot(CreateGamePlayer2 a_GamePlayer)
    {
        bool l_AddSlot = false;
        // With six active, removing slot number 6 only resets it. Removing any other slot while
        // the sixth holds a player hides that slot, then AddSlot revives one from the pool, so six
        // slots stay shown.
        if (m_PlayerScriptActive.Count == 6)
        {
            if (a_GamePlayer.m_PlayerNumberDigit == 6)
            {
                if (m_PlayerScriptActive[5].CreatePlayerType != ECreatePlayerType.None)
                {
                    m_PlayerScriptActive[5].Reset(6);
                }

                UpdateNumberOrder();
                return;
            }
            else if (m_PlayerScriptActive[5].CreatePlayerType != ECreatePlayerType.None)
            {
                l_AddSlot = true;
            }
        }

        a_GamePlayer.gameObject.SetActive(false);
        m_PlayerScriptActive.Remove(a_GamePlayer);
        m_PlayerScriptInactive.Add(a_GamePlayer);

        if (l_AddSlot)
        {
            AddSlot(6);
        }

        UpdateNumberOrder();
    }

    public void UpdateNumberOrder()
    {
        int l_PlayerCount = 0;
        // Active slots are numbered 1, 2, 3 in list order. Empty slots still get a number but hide
        // its label and are not counted. Example: Human, AI, None gives two visible labels and a
        // count of 2.
        for (int i = 0; i < m_PlayerScriptActive.Count; i++)
        {
            m_PlayerScriptActive[i].SetPlayerNumber(i + 1);
            if (m_PlayerScriptActive[i].CreatePlayerType == ECreatePlayerType.None)
            {
                m_PlayerScriptActive[i].m_PlayerNumber.enabled = false;
            }
            else
            {
                m_PlayerScriptActive[i].m_PlayerNumber.enabled = true;
                l_PlayerCount++;
            }
        }

        OnPlayerCountChange.SafeInvoke(l_PlayerCount);
    }

    public void AddPlayersToGameInfo()
    {
        // The slot index passed is the position in the active list, empty slots included. Private
        // games add the slot's player object. Other games pass the type, the displayed name, -1
        // and the player's online id.
        for (int i = 0; i < m_PlayerScriptActive.Count; i++)
        {
            if (m_PlayerScriptActive[i].CreatePlayerType != ECreatePlayerType.None)
            {
                if (m_IsPrivateGame)
                {
                    MonoSingleton<GameManager>.Instance.GameInfo.AddPlayer(m_PlayerScriptActive[i].CurrentPlayer, i);
                }
                else
                {
                    MonoSingleton<GameManager>.Instance.GameInfo.AddPlayer(m_PlayerScriptActive[i].CreatePlayerType, m_PlayerScriptActive[i].m_PlayerName.text, -1, m_PlayerScriptActive[i].CurrentPlayer.WWWPlayerID,i);
                }
            }
        }
    }

    public void SaveGamePrefs()
    {
        if (!MonoSingleton<IglooSaveGameManager>.IsInstantiated)
        {
            return;
        }
        // Start casts these AI numbers back to ECreatePlayerType, so they must match that enum.
        // Humans are only counted, and Start later treats that many leading indices, slot 0
        // included, as owner or human.
        if (!m_IsOnlineGame)
        {
            List<int> l_AILevels = new List<int>();
            int NbHumanPlayers = 0;

            for (int i = 0; i < m_PlayerScriptActive.Count; i++)
            {
                if (m_PlayerScriptActive[i].CreatePlayerType == ECreatePlayerType.Human)
                {
                    NbHumanPlayers++;
                }
                else if (m_PlayerScriptActive[i].CreatePlayerType == ECreatePlayerType.AIEasy)
                {
                    l_AILevels.Add(2);
                }
                else if (m_PlayerScriptActive[i].CreatePlayerType == ECreatePlayerType.AIMedium)
                {
                    l_AILevels.Add(3);
                }
                else if (m_PlayerScriptActive[i].CreatePlayerType == ECreatePlayerType.AIHard)
                {
                    l_AILevels.Add(4);
                }
                else if (m_PlayerScriptActive[i].CreatePlayerType == ECreatePlayerType.AIExpert)
                {
                    l_AILevels.Add(5);
                }
            }

            MonoSingleton<IglooSaveGameManager>.Instance.SaveLocalGamePlayerPrefs(NbHumanPlayers, l_AILevels);
        }
        else
        {
            // Stores one less than the active count. Example: four active slots save 3. Start then
            // makes slots 1 and 2 human, keeps slot 3 as a visible empty slot, and hides slots 4
            // and 5.
            MonoSingleton<IglooSaveGameManager>.Instance.SaveOnlineGamePlayerPrefs(m_PlayerScriptActive.Count - 1);
        }
    }
    #endregion
}
