using System;
using System.Collections;
using System.Collections.Generic;
using allalor.carcassonne.input;
using allalor.screenmanager;
using UnityEngine;

/// <summary>
/// The in-game HUD: the players' panels, the current tile and meeple choice, the confirm button,
/// the dragon progress and notifications. It keeps the state the game flow sets; its panels are
/// serialized children. Its buttons confirm or cancel the current step, choose the meeple type,
/// open the tiles-left popup and the pause menu.
/// </summary>
public class HUDScreen : BaseScreen
{
    public Camera HUDCamera;
    public HudDragonProgress DragonProgressPanel;
    public HudNotification NotificationPanel;
    public HudEndOfGame EndOfGamePanel;
    public PopupTilesLeft m_PopupTilesLeft;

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
        m_PopupTilesLeft.gameObject.SetActive(false);
        // The board's rotation control answers taps at the rotation order.
        GameObject vRotate = MonoSingleton<GameManager>.Instance.Game.Board.m_RotateTileObj;
        vRotate.SetActive(false);
        if (vRotate.GetComponent<ClickDetector>() == null)
        {
            ClickDetector vDetector = vRotate.AddComponent<ClickDetector>();
            vDetector.SelectionOrder = EInputSelectionOrder.TileRotation;
            vDetector.SetTargetObject(vRotate);
        }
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

    /// <summary>
    /// The checkmark: confirms the tile's place, then the meeple (or no meeple) and the turn.
    /// </summary>
    public void OnConfirmClick()
    {
        MonoSingleton<GameManager>.Instance.Game.GameFlow.ConfirmPlacement();
    }

    /// <summary>
    /// Takes back the meeple choice and goes back to rotating the tile.
    /// </summary>
    public void OnCancelClick()
    {
        MonoSingleton<GameManager>.Instance.Game.GameFlow.CancelPlaceMeeple();
    }

    /// <summary>
    /// Chooses the type of the meeple the next tap on a slot places.
    /// </summary>
    public void OnMeepleTypeClick(EMeepleType aMeepleType)
    {
        SelectedType = aMeepleType;
        MonoSingleton<GameManager>.Instance.Game.GameFlow.ChooseMeepleType(aMeepleType, (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent);
    }

    public void OnTilesLeftClick()
    {
        Board vBoard = MonoSingleton<GameManager>.Instance.Game.Board;
        m_PopupTilesLeft.gameObject.SetActive(true);
        m_PopupTilesLeft.SetTotalTile(vBoard.TotalGameTiles.ToString(), vBoard.TileLeftCount.ToString());
        m_PopupTilesLeft.ActiveList(true);
    }

    public void OnTilesLeftCloseClick()
    {
        m_PopupTilesLeft.ActiveList(false);
    }
}
