/*
 * Runs the end-of-game scoreboard. Initialize builds one column per score category that is in play
 * and fills the player rows in rank order. The DisplayStats coroutine then reveals each category
 * in turn, scrolling the bar and pulsing the font, and finally highlights the winners and enables
 * the exit buttons. m_Data links each category to its per-slot text fields, so Initialize must run
 * before the reveal reads them. The same expansion and option checks appear in MakeScoreBoard,
 * Initialize and DisplayStats and must stay in agreement. One detail popup is shared by all player
 * slots, and CurrentPlayerSlotIndex tracks which slot owns it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

using allalor.screenmanager;
using UnityEngine.UI;
    
public class ScoreboardScreen : BaseScreen
{
    public CanvasGroup CanvasGroup;
	public Transform m_ScrollContent;
	public Scrollbar m_ScrollBar;
	public Button m_MainMenuButton;
	public Button m_ReviewBoardButton;
	[SerializeField] GameObject m_ToolTips;
	public GameObject PlayerDetailsPrefab;
	public GameObject m_ResultStatsColumnPrefab;
	public ScoreboardStatsColomnSlot[] m_ScoreboardStatsColomnInfo;
    public Transform PlayerDetailParentTransform;
    public ScoreboardPlayerSlot[] PlayerSlots;

    private PlayerDetailInfoElement PlayerDetailPopup;          
	private ResultStatsColumn[] m_ResultStatsColumnList;
	/// <summary>
	/// Maps each category to six text fields, one per player slot, copied from its column. A
	/// category whose column was skipped keeps null entries, so every write to it needs the same
	/// guard used at creation.
	/// </summary>
	private Dictionary<EScoreType, TextMeshProUGUI[]> m_Data;
	public Sprite m_IcoAiEasy;
	public Sprite m_IcoAiMedium;
	public Sprite m_IcoAiHard;
	public Sprite m_IcoAiExpert;

    /// <summary>
    /// Holds -1 while no popup is open; otherwise it holds the slot index whose popup is showing.
    /// </summary>
    private int CurrentPlayerSlotIndex = -1;
    /// <summary>
    /// Number of categories that will be revealed, used as the denominator of the scrollbar target.
    /// Road, Abbey and Castle give the base of 3, and Initialize recomputes it.
    /// </summary>
    private int totalNumStatsToDisplay =  3;
	/// <summary>
	/// Pre-incremented before each reveal, so the first category passed to the scroll step is 1.
	/// </summary>
	private int currentStatToDisplay = 0;

	void Start()
    {
        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnTutorialEndGame);
	}
	
    protected override void OnDestroy()
    {
        // Halts the reveal sequence started in Initialize before the base teardown runs.
        StopAllCoroutines();
        base.OnDestroy();
    }

    private void MakeScoreBoard()
    {
		// Every category gets six slots whatever the player count, which matches the slot ids 0 to
		// 5 that OnPlayerButtonClick accepts.
		m_Data = new Dictionary<EScoreType, TextMeshProUGUI[]>();
		m_Data.Add(EScoreType.Road, new TextMeshProUGUI[6]);
		m_Data.Add(EScoreType.Abbey, new TextMeshProUGUI[6]);
		m_Data.Add(EScoreType.Garden, new TextMeshProUGUI[6]);
		m_Data.Add(EScoreType.Castle, new TextMeshProUGUI[6]);
		m_Data.Add(EScoreType.Resource, new TextMeshProUGUI[6]);
		m_Data.Add(EScoreType.Fairy, new TextMeshProUGUI[6]);
		m_Data.Add(EScoreType.Ginger, new TextMeshProUGUI[6]);
		m_Data.Add(EScoreType.Field, new TextMeshProUGUI[6]);
		// Indexed by config position, so a skipped config entry leaves a null gap in this list.
		m_ResultStatsColumnList = new ResultStatsColumn[m_ScoreboardStatsColomnInfo.Length];


		for (int Counter = 0; Counter < m_ScoreboardStatsColomnInfo.Length; Counter++)
        {
			// Road, Abbey and Castle are always built, and each other category needs its expansion
			// flag or option. Because && binds tighter than ||, each line is one
			// category-and-condition pair.
			if (m_ScoreboardStatsColomnInfo[Counter].m_ScroreType == EScoreType.Garden && !MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.Abbot) ||
				m_ScoreboardStatsColomnInfo[Counter].m_ScroreType == EScoreType.Resource && !MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.TradersAndBuilders) ||
				m_ScoreboardStatsColomnInfo[Counter].m_ScroreType == EScoreType.Fairy && !MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.PrincessAndDragon) ||
				m_ScoreboardStatsColomnInfo[Counter].m_ScroreType == EScoreType.Ginger && !MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.Gingerbread) ||
                (m_ScoreboardStatsColomnInfo[Counter].m_ScroreType == EScoreType.Field && !MonoSingleton<GameManager>.Instance.GameInfo.IsOptionEnabled(EGameOption.Fields))
            )
 
            {
				continue;
			}

			GameObject col = Instantiate(m_ResultStatsColumnPrefab);
			// SetParent keeps the world transform by default, so the next three lines reset the
			// local position, scale and rotation inside the scroll content.
			col.transform.SetParent(m_ScrollContent);
            col.transform.localPosition = Vector3.zero;
            col.transform.localScale = Vector3.one;
            col.transform.localRotation = Quaternion.Euler(0, 0, 0);
            Sprite icon;
            // The winter icon is used only when the Winter version is active and this entry has
            // one; otherwise the classic icon is used.
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.Winter) && m_ScoreboardStatsColomnInfo[Counter].m_WinterIcon != null)
            {
                icon = m_ScoreboardStatsColomnInfo[Counter].m_WinterIcon;
            }
            else
            {
                icon = m_ScoreboardStatsColomnInfo[Counter].m_ClassicIcon;
            }

            ResultStatsColumn resutStat = col.GetComponent<ResultStatsColumn>();
            resutStat.SetIcon(icon);
            resutStat.SetText(m_ScoreboardStatsColomnInfo[Counter].m_TextId);

            m_ResultStatsColumnList[Counter] = resutStat;
            // The column's PlayerScore fields are copied into m_Data by index, so there can be at
            // most six of them or the six-slot array overflows.
            resutStat.ActivePlayerScore(MonoSingleton<GameManager>.Instance.GameInfo.PlayerCount);
            for (int index = 0; index < resutStat.PlayerScore.Length; index++)
            {
                m_Data[m_ScoreboardStatsColomnInfo[Counter].m_ScroreType][index] = resutStat.PlayerScore[index];
            }
        }
    }

    public void Initialize(List<CarcPlayer> aOrderedPlayerList, ScoreSystem aScoreSystem)
    {
        // Must come first, because the reset loop below writes through m_Data.
        MakeScoreBoard();

        // The popup is created once and stays hidden until a slot is clicked. SetAsLastSibling
        // places it after its siblings under the shared parent.
        PlayerDetailPopup = Instantiate(PlayerDetailsPrefab).GetComponent<PlayerDetailInfoElement>();
        PlayerDetailPopup.transform.SetParent(PlayerDetailParentTransform);
        PlayerDetailPopup.transform.SetAsLastSibling();
        PlayerDetailPopup.RT.anchoredPosition3D = Vector3.zero;
        PlayerDetailPopup.gameObject.SetActive(false);

        List<CarcPlayer> winningPlayers = new List<CarcPlayer>();
        // Dense ranking over a list already ordered by score: totals 40, 40, 30 give ranks 1, 1,
        // 2. Starting prevScore at -1 gives the first player rank 1 for any non-negative total.
        int rank = 0;
        int prevScore = -1;

        // The loop walks all slots rather than only the players, so slots without a player are
        // hidden.
        for (int index = 0; index < PlayerSlots.Length; index++)
        {
            // The zero reset uses the same conditions as column creation, because skipped
            // categories hold null fields.
            m_Data[EScoreType.Road][index].text = "0";
            m_Data[EScoreType.Abbey][index].text = "0";
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.Abbot))
            {
                m_Data[EScoreType.Garden][index].text = "0";
            }
            m_Data[EScoreType.Castle][index].text = "0";
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.TradersAndBuilders))
            {
                m_Data[EScoreType.Resource][index].text = "0";
            }
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.PrincessAndDragon))
            {
                m_Data[EScoreType.Fairy][index].text = "0";
            }
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.Gingerbread))
            {
                m_Data[EScoreType.Ginger][index].text = "0";
            }
            if (MonoSingleton<GameManager>.Instance.GameInfo.IsOptionEnabled(EGameOption.Fields))
            {
                m_Data[EScoreType.Field][index].text = "0";
            }

			// Clears the winner animation state; ShowWinnersHeaders sets it again at the end.
			PlayerSlots[index].Animator.SetBool("IsFirstPosition", false);

			if (index >= aOrderedPlayerList.Count)
            {
                PlayerSlots[index].PlayerSlotObj.SetActive(false);
                continue;
            }

            CarcPlayer player = aOrderedPlayerList[index];
            PlayerSlots[index].SetPlayer(player);

            // The AI badge shows for any non-human created type, and the checks below choose its
            // sprite by difficulty.
            PlayerSlots[index].AiImage.gameObject.SetActive(player.CreatedPlayerType != ECreatePlayerType.Human);
            if (player.CreatedPlayerType == ECreatePlayerType.AIEasy)
            {
                PlayerSlots[index].AiImage.sprite = m_IcoAiEasy;
            }
            if (player.CreatedPlayerType == ECreatePlayerType.AIMedium)
            {
                PlayerSlots[index].AiImage.sprite = m_IcoAiMedium;
            }
            if (player.CreatedPlayerType == ECreatePlayerType.AIHard)
            {
                PlayerSlots[index].AiImage.sprite = m_IcoAiHard;
            }
            if (player.CreatedPlayerType == ECreatePlayerType.AIExpert)
            {
                PlayerSlots[index].AiImage.sprite = m_IcoAiExpert;
            }
            
            // Reads as A || (B && IsMe()). It turns off clicks for non-human agents, and for the
            // local player when an online account exists.
            if (    player.Agent.PlayerType != EPlayerType.Human ||  
                    (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != null)
                        && player.IsMe())
            {   
                PlayerSlots[index].CanvasGroup.blocksRaycasts = false;
            }


            int totalScore = aScoreSystem.GetPlayerTotalScore(player);
            if (totalScore != prevScore)
                rank++;
            prevScore = totalScore;

            PlayerSlots[index].PlayerSlotObj.SetActive(true);
            PlayerSlots[index].PlayerRankTxt.text = string.Empty + rank;
            PlayerSlots[index].WinnerHighlight.gameObject.SetActive(false);

            // Only rank-1 players are collected. Since the list is ordered, they fill the first
            // slots, which ShowWinnersHeaders relies on by indexing slots from 0.
            if (rank == 1)
                winningPlayers.Add(player);
        }

        // Counts one per enabled extra on top of the base 3; for example, Abbot plus Fields gives
        // 5. This must match the reveal count in DisplayStats for the scroll fraction to reach 1.
        totalNumStatsToDisplay = 3;
        
        if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.Abbot))
            totalNumStatsToDisplay++;
        if (MonoSingleton<GameManager>.Instance.GameInfo.IsOptionEnabled(EGameOption.Fields))
            totalNumStatsToDisplay++;
        if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.TradersAndBuilders))
            totalNumStatsToDisplay++;
        if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.PrincessAndDragon))
            totalNumStatsToDisplay++;
        if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.Gingerbread))
            totalNumStatsToDisplay++;

        StartCoroutine(DisplayStats(aOrderedPlayerList, aScoreSystem, winningPlayers));
	}

	private IEnumerator DisplayStats(List<CarcPlayer> aOrderedPlayerList, ScoreSystem aScoreSystem, List<CarcPlayer> aWinningPlayers)
	{
		// A one-second pause comes before the first category is revealed.
		yield return new WaitForSeconds(1f);

		// Packed by position; DisplayStatsForScoreType casts index 0 back to the list and index 1
		// back to the score system.
		object[] data = new object[] { aOrderedPlayerList, aScoreSystem };

		//Display all score
		yield return DelayDisplayStatsForeScoreType(EScoreType.Road, data);
		yield return DelayDisplayStatsForeScoreType(EScoreType.Abbey, data);
		// Each optional category is revealed only under the condition used to build its column and
		// to count totalNumStatsToDisplay, which keeps the scroll steps in step.
		if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.Abbot))
		{
			yield return DelayDisplayStatsForeScoreType(EScoreType.Garden, data);
		}
		yield return DelayDisplayStatsForeScoreType(EScoreType.Castle, data);
		if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.TradersAndBuilders))
		{
			yield return DelayDisplayStatsForeScoreType(EScoreType.Resource, data);
		}
		if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.PrincessAndDragon))
		{
			yield return DelayDisplayStatsForeScoreType(EScoreType.Fairy, data);
		}
		if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.Gingerbread))
		{
			yield return DelayDisplayStatsForeScoreType(EScoreType.Ginger, data);
		}
        if(MonoSingleton<GameManager>.Instance.GameInfo.IsOptionEnabled(EGameOption.Fields))
        {
            yield return DelayDisplayStatsForeScoreType(EScoreType.Field, data);
        }


		// Runs only after every category has been revealed.
		ShowWinnersHeaders(aWinningPlayers);
	}

	private IEnumerator DelayDisplayStatsForeScoreType(EScoreType aScoreType, object[] aArgs)
	{
		// Each category waits for any scroll, shows its scores, then pauses one second before the
		// next.
		yield return DelayedScrollbarTweenToNextStats(currentStatToDisplay = currentStatToDisplay + 1);
		DisplayStatsForScoreType(aScoreType, aArgs);
		yield return new WaitForSeconds(1f);
	}

	private IEnumerator DelayedScrollbarTweenToNextStats(int nextStatToScrollTo)
	{
		// There is no scroll for categories 1 to 4. From the fifth on, the bar moves to
		// (n-4)/(total-4); with 7 categories, the fifth goes to 1/3 and the seventh to 1.
		if (nextStatToScrollTo > 4)
		{
			LeanTween.value(m_ScrollBar.gameObject,
			m_ScrollBar.value, (float)(nextStatToScrollTo - 4) / (float)(totalNumStatsToDisplay - 4), 0.4f)
			.setOnUpdateParam(m_ScrollBar)
			.setOnUpdate((float f, object obj) => { (obj as Scrollbar).value = f; });
			// The 0.7-second wait outlasts the 0.4-second tween, so the scroll finishes before the
			// scores appear.
			yield return new WaitForSeconds(0.7f);
		}

	}

    private void DisplayStatsForScoreType(EScoreType aScoreType, object[] aData)
    {
        List<CarcPlayer> aOrderedPlayerList = (List<CarcPlayer>)aData[0];
        ScoreSystem aScoreSystem = (ScoreSystem)aData[1];

		for (int index = 0; index < aOrderedPlayerList.Count; index++)
		{
			CarcPlayer player = aOrderedPlayerList[index];
			m_Data[aScoreType][index].text = aScoreSystem.GetPlayerScoreType(player, aScoreType) + string.Empty;

			// The font starts at double size and shrinks back to its current size over 0.5
			// seconds. For example, size 30 tweens from 60 to 30.
			float origFontSize = 2 * m_Data[aScoreType][index].fontSize;
			LeanTween.value(m_Data[aScoreType][index].gameObject,
				origFontSize, m_Data[aScoreType][index].fontSize, 0.5f)
				.setOnUpdateParam(m_Data[aScoreType][index])
				.setOnUpdate((float f, object obj) => { (obj as TextMeshProUGUI).fontSize = f; });


			// Adds this category to a running total by parsing the slot's current total text. That
			// text must hold an integer before the first reveal, or int.Parse throws.
			PlayerSlots[index].PlayerScore.text = (int.Parse(PlayerSlots[index].PlayerScore.text) + aScoreSystem.GetPlayerScoreType(player, aScoreType)).ToString();

            // One sound plays per player row revealed.
            if(MonoSingleton<SoundManager>.Instance)
			{
			    MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.MeeplePlaced, null);
			}
		}
    }

	public void ShowWinnersHeaders(List<CarcPlayer> winningPlayers)
	{
		if (MonoSingleton<SoundManager>.IsInstantiated)
			MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.ResultScreenWinner);

		for (int index = 0; index < winningPlayers.Count; index++)
		{
			// Winners sit in slots 0 to Count-1 because the list is ranked.
			PlayerSlots[index].WinnerHighlight.gameObject.SetActive(true);
			// With a rect width of 100, width becomes 150. Over one second, x moves from -150 to 0
			// while sizeDelta.x shrinks from 150 to 0.
			var width = PlayerSlots[index].WinnerHighlight.rect.width * 1.5f;
			PlayerSlots[index].WinnerHighlight.anchoredPosition3D = new Vector3(-width, PlayerSlots[index].WinnerHighlight.anchoredPosition3D.y, PlayerSlots[index].WinnerHighlight.anchoredPosition3D.z);
			PlayerSlots[index].WinnerHighlight.sizeDelta = new Vector2(-width, PlayerSlots[index].WinnerHighlight.sizeDelta.y);
			PlayerSlots[index].Animator.SetBool("IsFirstPosition", true);

			LeanTween.value(PlayerSlots[index].WinnerHighlight.gameObject,
					width, 0f, 1f)
					.setOnUpdateParam(PlayerSlots[index].WinnerHighlight)
					.setOnUpdate((float f, object obj) =>
					{
						RectTransform rectTransform = obj as RectTransform;
						rectTransform.anchoredPosition3D = new Vector3(-f, rectTransform.anchoredPosition3D.y, rectTransform.anchoredPosition3D.z);
						rectTransform.sizeDelta = new Vector2(f, rectTransform.sizeDelta.y);
					});
		}

		// The exit buttons become usable only once the whole reveal has finished.
		EnableButton(true);

        // Reports the end of the sequence when a unit test run is active.
        if(MonoSingleton<UnitTestManager>.Instance.UnitTestStarted)
        {
            MonoSingleton<UnitTestManager>.Instance.EndOfGameSequenceFinished();
        }
	}


	public void OnMainMenuButtonPressed()
	{
		OnSecureClick(() =>
		{
			// In an online game the outcome is confirmed before leaving the room. The game then
			// quits to the main menu and this screen is removed.
			if (MonoSingleton<AsmodeeManager2>.Instance.IsInOnlineGame)
			{
				MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.ConfirmGameOutcome();
			}

			MonoSingleton<AsmodeeManager2>.Instance.LeaveRoomOrGame();

			MonoSingleton<GameManager>.Instance.QuitGame(EScreen.MainMenuScreen);
			MonoSingleton<ScreenManager>.Instance.RemoveScreen(this);
		});
	}

	public void OnReviewBoardButtonPressed()
	{
		OnSecureClick(() => {
			// Hides the screen without destroying it, by clearing alpha, interactivity and
			// raycasts. It then returns input to the camera and shows the scoreboard HUD over the
			// board.
			CanvasGroup.alpha = 0f;
			CanvasGroup.interactable = CanvasGroup.blocksRaycasts = false;
			MonoSingleton<GameManager>.Instance.CamTarget.EnableUserInput();
			MonoSingleton<GameManager>.Instance.Game.HUD.ShowScoreboardHUD();
		});
	}

    public void OnPlayerButtonClick(int aPlayerID)
    {
        // Only slot ids 0 to 5 are handled; other values are ignored.
        if (aPlayerID < 0 || aPlayerID > 5)
            return;

        // Clicking the slot that already owns the popup closes it instead.
        if (CurrentPlayerSlotIndex == aPlayerID)
        {
            OnPopupButtonClosed();
            return;
        }

        CurrentPlayerSlotIndex = aPlayerID;

        ScoreboardPlayerSlot buttonSource = PlayerSlots[aPlayerID];
        PlayerDetailPopup.SetCloseButtonEventHandler(OnPopupButtonClosed);
        PlayerDetailPopup.SetPlayer(buttonSource.Player, false);
        PlayerDetailPopup.gameObject.SetActive(true);
        // The popup is parented to the avatar and zeroed to take its spot. It is then moved back
        // under the shared parent, keeping that world position by default.
        PlayerDetailPopup.gameObject.transform.SetParent(buttonSource.AvatarTransform);
        PlayerDetailPopup.RT.anchoredPosition3D = Vector3.zero;
        PlayerDetailPopup.gameObject.transform.SetParent(PlayerDetailParentTransform);
    }

    /// <summary>
    /// Passing true enables both buttons, and false disables them.
    /// </summary>
    public void EnableButton(bool aDisable)
    {
        m_MainMenuButton.interactable = aDisable;
        m_ReviewBoardButton.interactable = aDisable;
    }

    public void ShowTutoText(string aText)
    {
        // The tooltip object is activated before the tip text is shown.
        m_ToolTips.SetActive(true);	
        m_ToolTips.GetComponent<UIToolTip>().ShowTip(aText);
    }

    #region InfoPopup

    private void OnPopupButtonClosed/*On popup window close*/()
    {
        // Resetting to -1 lets the next click on any slot, including the same one, open the popup
        // again.
        CurrentPlayerSlotIndex = -1;
        PlayerDetailPopup.SetCloseButtonEventHandler(null);
        PlayerDetailPopup.gameObject.SetActive(false);
        PlayerDetailPopup.SetCloseButtonEventHandler(null);
    }
    #endregion InfoPopup
}
