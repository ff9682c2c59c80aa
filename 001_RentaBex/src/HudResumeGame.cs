/*
 * Runs the resume-game panel, which lists local saves and online games in one list under
 * m_GameListParent and switches between them with two tabs. OnShowClick asks the server for a
 * refresh, builds the local entries, picks the starting tab and filters. Server entries arrive
 * later through the OnReceiveUserGameList event, whose handler rebuilds only the online entries.
 * m_GameListObj holds every spawned entry, and ClearList destroys them when the panel is hidden or
 * destroyed. Each frame Update shows the no-result text when no entry is on an active object.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;

public class HudResumeGame : MonoBehaviour
{
	public GameObject m_ImageBlockerGameObject;
	public GameObject m_ResumeGameGameObject;

	public GameObject m_NoResultText;

	public Animator m_OnlineBtnAnimator;
	public Animator m_OfflineBtnAnimator;

	public GameObject m_GameListExpansionPrefab;
	public GameObject m_GameListOfflinePrefab;
	public GameObject m_GameListOnlinePrefab;

	public Transform m_GameListParent;

	private bool m_IsOnlineDisplayed;

	/// <summary>
	/// A reused buffer for GetComponentsInChildren, so Update does not build a new list each frame.
	/// </summary>
	private List<ResumeListGame> m_ActiveResumeSlot = new List<ResumeListGame>();
	private List<ResumeListGame> m_GameListObj = new List<ResumeListGame>();

	private void Start()
	{
		MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.UpdateAllGameData();
		// The panel starts hidden, with an empty list.
		OnHideClick();
		MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveGameList);
	}

	private void Update()
	{
        // Passing false counts only ResumeListGame components on active objects.
        m_GameListParent.GetComponentsInChildren(false, m_ActiveResumeSlot);

        m_NoResultText.SetActive(m_ActiveResumeSlot.Count == 0);
    }

	public void OnDestroy()
	{
		if (MonoSingleton<GenericEventManager>.IsInstantiated)
		{
			MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveGameList);
		}
		ClearList();
	}

	public void OnShowClick()
	{
		MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.UpdateAllGameData();
		m_ResumeGameGameObject.SetActive(true);
		m_ImageBlockerGameObject.SetActive(true);
		GetComponent<CanvasGroup>().alpha = 1;
		GetComponent<CanvasGroup>().interactable = true;
		GetComponent<CanvasGroup>().blocksRaycasts = true;
		if (m_GameListObj == null)
		{
			m_GameListObj = new List<ResumeListGame>();
		}
        bool isOnline = MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.GameList.Count > 0;
        // Local entries are rebuilt on every show, because hiding clears the list.
        bool foundLocal = SetLocalSaveGame();
        // Opens on the online tab when server games exist, or when no local save was found.
        m_IsOnlineDisplayed = isOnline || !foundLocal;
	   RefreshGameListDisplay();
	}

	public void OnHideClick()
	{
		GetComponent<CanvasGroup>().alpha = 0;
		GetComponent<CanvasGroup>().interactable = false;
		GetComponent<CanvasGroup>().blocksRaycasts = false;
		m_ResumeGameGameObject.SetActive(false);
		m_ImageBlockerGameObject.SetActive(false);
        ClearList();
	}

	public void OnOnlineGameClick()
	{
		m_IsOnlineDisplayed = true;
		RefreshGameListDisplay();
	}

	public void OnOfflineGameClick()
	{
		m_IsOnlineDisplayed = false;
		RefreshGameListDisplay();
	}

	private void ClearList()
	{
		for (int i = 0; i < m_GameListObj.Count; ++i)
		{
			if (m_GameListObj[i] != null)
			{
				GameObject.Destroy(m_GameListObj[i].gameObject);
			}
		}
		m_GameListObj.Clear();
	}

	private bool SetLocalSaveGame()
	{
        bool foundLocal = false;
        // foundLocal becomes true whenever any save exists, including the current one. The current
        // save is not added, so a list holding only that save reports true yet shows no offline
        // entries.
        Dictionary <string, SaveGameDataManager.SaveGameStruct> saveGameList = MonoSingleton<IglooSaveGameManager>.Instance.SaveGameList;

        if (saveGameList.Count > 0)
        {
            for (int i = 0; i < saveGameList.Count; ++i)
            {
                // ElementAt walks the key collection again on each pass.
                SaveGameDataManager.SaveGameStruct saveGameData = saveGameList[saveGameList.Keys.ElementAt(i)];
                if(MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame != saveGameData.m_StorageFile.FileName)
                {
                    AddElement(saveGameData);
                    foundLocal = true;
                }
				else
				{
					foundLocal = true;
				}

            }
        }
        return foundLocal;

    }

	private void RefreshGameListDisplay()
	{
		// While the panel is hidden, the tab animators and the filter are skipped, and entries
		// added then are not filtered.
		if (!m_ResumeGameGameObject.activeSelf)
		{
			return;
		}

		if (m_IsOnlineDisplayed)
		{
			m_OfflineBtnAnimator.SetTrigger("Normal");
			m_OnlineBtnAnimator.SetTrigger("Highlighted");
		}
		else
		{
			m_OfflineBtnAnimator.SetTrigger("Highlighted");
			m_OnlineBtnAnimator.SetTrigger("Normal");
		}

		for (int i = 0; i < m_GameListObj.Count; ++i)
		{
            ResumeListGame game = m_GameListObj[i];
            if (game != null)
            { 
                // Only entries whose online flag matches the selected tab are shown.
                game.Show(m_IsOnlineDisplayed == game.IsOnline);
            }
			
		}
	}

	private void OnReceiveGameList()
	{
        // Server lists are ignored when not logged in.
        if (!MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
        {
            return;
		}

        for (int i = 0; i < m_GameListObj.Count; i++)
        {
            if (m_GameListObj[i] != null && m_GameListObj[i].IsOnline)
            {
                GameObject.Destroy(m_GameListObj[i].gameObject);
                // Stepping i back compensates for RemoveAt shifting later entries down. Example:
                // for [online A, online B], removing A at 0 moves B to 0, and i returns to 0 to
                // check it.
                m_GameListObj.RemoveAt(i);
                i--;
            }
        }

        //Add the server game list
        List<com.zenmerix.@async.StatusReport> serverGameList = MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.GameList;
		for (int i = 0; i < serverGameList.Count; ++i)
		{
			// The server game now in progress is left out. With no current game details, every
			// server game is added.
			if (MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails == null || MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.game_id != serverGameList[i].game_id)
			{
				AddElement(serverGameList[i]);
			}
		}


		RefreshGameListDisplay();
	}

    private void AddElement(com.zenmerix.@async.StatusReport aStatusReport)
    {

        // A null status report selects the offline prefab.
        GameObject instance = (GameObject)Instantiate(aStatusReport != null ? m_GameListOnlinePrefab : m_GameListOfflinePrefab);
        instance.transform.SetParent(m_GameListParent);
        // Scale and position are reset after SetParent so the new entry sits at the parent's
        // origin at unit scale.
        instance.transform.localScale = Vector3.one;
        instance.transform.localPosition = Vector3.zero;
        ResumeListGame resumeList = instance.GetComponent<ResumeListGame>();
        resumeList.StatusReport = aStatusReport;
        m_GameListObj.AddUnique(resumeList);
     
    }

    private void AddElement(SaveGameDataManager.SaveGameStruct aInfo)
    {
        GameObject instance = (GameObject)Instantiate(m_GameListOfflinePrefab);
        instance.transform.SetParent(m_GameListParent);
        instance.transform.localScale = Vector3.one;
        instance.transform.localPosition = Vector3.zero;
        ResumeListGame resumeList = instance.GetComponent<ResumeListGame>();
        resumeList.SetLocalSaveGameInfo(aInfo);
        m_GameListObj.AddUnique(resumeList);
      
    }

   
}
