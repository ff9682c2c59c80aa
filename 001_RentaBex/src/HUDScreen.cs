using System;
using System.Collections;
using System.Collections.Generic;
using allalor.screenmanager;
using UnityEngine;

/// <summary>
/// The in-game HUD: the players' panels, the current tile and meeple choice, the confirm button,
/// the dragon progress and notifications. It keeps the state the game flow sets; its panels are
/// serialized children.
/// </summary>
public class HUDScreen : BaseScreen
{
    public Camera HUDCamera;
    public HudDragonProgress DragonProgressPanel;
    public HudNotification NotificationPanel;
    public HudEndOfGame EndOfGamePanel;

    private readonly List<CarcPlayer> m_Players = new List<CarcPlayer>();
    private readonly List<HUDPlayer> m_PlayerHuds = new List<HUDPlayer>();

    /// <summary>
    /// The meeple type chosen for the next placement.
    /// </summary>
    public EMeepleType SelectedType { get; set; }

    public bool IsTileShown { get; private set; }
    public bool IsMeepleShown { get; private set; }
    public bool IsConfirmShown { get; private set; }
    public bool IsCheckmarkActive { get; private set; }
    public bool IsFirstTilePlaced { get; private set; }
    public bool IsPlayersInputLocked { get; private set; }
    public bool IsWaitingConnection { get; private set; }
    public bool IsEndOfGame { get; private set; }
    public int RemainingNumberOfTiles { get; private set; }
    public int CurrentUITileKey { get; private set; }
    public AsmodeePlayer ThinkingPlayer { get; private set; }

    public List<CarcPlayer> Players
    {
        get { return m_Players; }
    }

    public IEnumerator Initialize(List<CarcPlayer> aPlayers)
    {
        m_Players.Clear();
        for (int i = 0; i < m_PlayerHuds.Count; i++)
        {
            if (m_PlayerHuds[i] != null)
            {
                Destroy(m_PlayerHuds[i].gameObject);
            }
        }
        m_PlayerHuds.Clear();
        if (aPlayers != null)
        {
            m_Players.AddRange(aPlayers);
            for (int i = 0; i < aPlayers.Count; i++)
            {
                GameObject vObject = new GameObject("HUDPlayer" + (i + 1));
                vObject.transform.SetParent(transform, false);
                HUDPlayer vHud = vObject.AddComponent<HUDPlayer>();
                vHud.Initialize(aPlayers[i]);
                m_PlayerHuds.Add(vHud);
            }
        }
        SelectedType = EMeepleType.Follower;
        IsEndOfGame = false;
        yield return null;
    }

    /// <summary>
    /// The HUD panel of aPlayer, or null.
    /// </summary>
    public HUDPlayer GetCarcPlayerHUD(CarcPlayer aPlayer)
    {
        return m_PlayerHuds.Find(x => x != null && x.Player == aPlayer);
    }

    public void ShowTile()
    {
        IsTileShown = true;
        IsMeepleShown = false;
    }

    public void ShowMeeple()
    {
        IsMeepleShown = true;
        IsTileShown = false;
    }

    public void ShowConfirm(bool aShow)
    {
        IsConfirmShown = aShow;
    }

    public void ActivateCheckmarkButton()
    {
        IsCheckmarkActive = true;
    }

    public void HideConfirmCancel()
    {
        IsConfirmShown = false;
        IsCheckmarkActive = false;
    }

    public void FirstTilePlaced()
    {
        IsFirstTilePlaced = true;
    }

    public void SetRemainingNumberOfTiles(int aCount)
    {
        RemainingNumberOfTiles = aCount;
    }

    /// <summary>
    /// Shows the tile aTileKey as the next tile of the HUD.
    /// </summary>
    public void PlaceUITile(int aTileKey, bool aAnimate)
    {
        CurrentUITileKey = aTileKey;
    }

    public void OnDragonTurn(CarcPlayer aPlayer, Action aOnComplete)
    {
        if (aOnComplete != null)
        {
            aOnComplete();
        }
    }

    public void OnDragonTurnEnd()
    {
    }

    public void LockAllPlayersHudInput(bool aLock)
    {
        IsPlayersInputLocked = aLock;
    }

    public void EnableAnimThinkingAI(AsmodeePlayer aPlayer)
    {
        ThinkingPlayer = aPlayer;
    }

    public void DisableAnimThinking()
    {
        ThinkingPlayer = null;
    }

    public void OnShowWaitConnection()
    {
        IsWaitingConnection = true;
    }

    public void OnHideWaitConnection()
    {
        IsWaitingConnection = false;
    }

    public void StartEndPanel()
    {
        IsEndOfGame = true;
    }

    public void SetupHUDForEndOfGame()
    {
        IsEndOfGame = true;
        HideConfirmCancel();
        IsTileShown = false;
        IsMeepleShown = false;
    }

    public void HideAndDeactivateForEndGame()
    {
        LockAllPlayersHudInput(true);
        gameObject.SetActive(false);
    }

    public void ShowScoreboardHUD()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// The pause button: opens the pause screen over the HUD.
    /// </summary>
    public void GameMenu()
    {
        if (!MonoSingleton<ScreenManager>.Instance.ScreenExist(EScreen.PauseScreen))
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, AmplitudeScreen.InGame, EScreen.PauseScreen, AmplitudeNavAction.pause);
            MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.PauseScreen, EScreen.HUDScreen);
        }
    }
}
