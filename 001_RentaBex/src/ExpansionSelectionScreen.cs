/*
 * Lets the player choose expansions while creating a game, as the step between player selection
 * and gameplay options. Awake subscribes to GameInfo's version added and removed events and builds
 * one toggle for each store expansion that can be purchased and is visible. Winter and Gingerbread
 * toggles go in the winter list and the rest in the classic list, while Classic gets no toggle.
 * The Classic and Winter indicators and backgrounds follow whether those versions are set in
 * GameInfo.GameVersions. The subscribed events keep them current. Selected expansions are restored
 * in LoadGamePrefs and stored in SaveGamePrefs, which the base screen calls from Start and
 * OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ExpansionSelectionScreen : GameCreationBaseScreen
{
	[SerializeField]
	private Transform m_ClassicExpansionParent = null;
	[SerializeField]
	private Transform m_WinterExpansionParent = null;
	[SerializeField]
	private ToggleGroup m_ClassicExpansionListToggleGroup = null;
	[SerializeField]
	private ToggleGroup m_WinterExpansionListToggleGroup = null;
	[SerializeField]
	private CreateGameExpansion m_PrefabExpansion = null;

	[SerializeField]
	private GameObject m_ClassicExpansionIndicator = null;
	[SerializeField]
	private GameObject m_WinterExpansionIndicator = null;

	[SerializeField]
	private Image m_ClassicBackgroundImage = null;
	[SerializeField]
	private Image m_WinterBackgroundImage = null;
	[SerializeField]
	private Color m_BackgroundActiveColor;
	[SerializeField]
	private Color m_BackgroundInactiveColor;

	protected override void Awake()
	{
		base.Awake();

		// Fixed targets used by the base class's back and next navigation.
		m_PreviousScreen = EScreen.PlayerSelectionScreen;
		m_NextScreen = EScreen.GameplayOptionsScreen;
		// Unsubscribed in OnDestroy; both handlers only refresh the Classic and Winter indicators.
		MonoSingleton<GameManager>.Instance.GameInfo.OnGameVersionAdded += OnGameVersionAdded;
		MonoSingleton<GameManager>.Instance.GameInfo.OnGameVersionRemoved  += OnGameVersionRemoved;

		foreach( EGameVersion iGameVersion in Enum.GetValues(typeof(EGameVersion)) )
		{
			if(iGameVersion == EGameVersion.Last)
			{
				continue;
			}

			// Runs before the Classic skip below, so Classic's indicator is set even though it
			// gets no toggle.
			SetActiveGameVersionIndicator(iGameVersion, MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag((int)iGameVersion));

			// not add the classic/core expansion, it's in the top
			if(iGameVersion == EGameVersion.Classic)
			{
				continue;
			}

			StoreItem lIapItem = null;

			lIapItem = MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItemContainingExpansion(iGameVersion);

			// A missing store item is logged only when debug logging is on, and that version is
			// skipped either way.
			if(lIapItem == null)
			{
				if(ApplicationManager.useDebugLog)
				{
					Debug.LogError("CreateGameScreen2::Awake store item is null");
				}
				continue;
			}

			// Versions that cannot be purchased or are hidden on the store get no toggle.
			if(!lIapItem.CanBePurchased || !lIapItem.VisibleOnStore)
				continue;

			CreateGameExpansion lExpansion = Instantiate<CreateGameExpansion>(m_PrefabExpansion);
			switch(iGameVersion)
			{
				case EGameVersion.Winter:
				case EGameVersion.Gingerbread:
					// The toggle group passed here decides which list the button belongs to; the
					// first argument is null for every toggle built on this screen.
					lExpansion.SetScreenInfo(null, iGameVersion, m_WinterExpansionListToggleGroup);
					lExpansion.transform.SetParent(m_WinterExpansionParent);
					break;
				default:
					lExpansion.SetScreenInfo(null, iGameVersion, m_ClassicExpansionListToggleGroup);
					lExpansion.transform.SetParent(m_ClassicExpansionParent);
					break;
			}
			// Scale and local position are reset after reparenting so each toggle sits at unit
			// scale at its parent's origin.
			lExpansion.transform.localScale = Vector3.one;
			lExpansion.transform.localPosition = Vector3.zero;
		}
	}

	protected override void OnDestroy()
	{
		// Handlers are removed only while the GameManager singleton still exists.
		if (MonoSingleton<GameManager>.IsInstantiated)
		{
			MonoSingleton<GameManager>.Instance.GameInfo.OnGameVersionAdded -= OnGameVersionAdded;
			MonoSingleton<GameManager>.Instance.GameInfo.OnGameVersionRemoved  -= OnGameVersionRemoved;
		}

		base.OnDestroy();
	}

	protected override void LoadGamePrefs()
	{
		// Starts from a reset set, then re-adds each saved expansion: Classic whenever it was
		// saved, others only if their store item exists, can be purchased and is visible.
		MonoSingleton<GameManager>.Instance.GameInfo.ResetExpansions();

		foreach(int expansion in MonoSingleton<IglooSaveGameManager>.Instance.DataGamePrefs.m_ExpansionsSelected)
		{
			if(expansion != (int)EGameVersion.Classic)
			{
				StoreItem item = MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItemContainingExpansion((EGameVersion)expansion);
				if(item == null)
				{
					continue;
				}

				if (!item.CanBePurchased || !item.VisibleOnStore)
				{
					continue;
				}
			}
			MonoSingleton<GameManager>.Instance.GameInfo.AddExpansion((EGameVersion)expansion);
		}
	}

	protected override void SaveGamePrefs()
	{
		base.SaveGamePrefs();

		// The base save runs first; expansion saving stops if the save manager no longer exists.
		if (!MonoSingleton<IglooSaveGameManager>.IsInstantiated)
			return;

		List<int> lExpansions = new List<int>();
		// Every enum value whose flag is set in GameVersions is stored as its int value, Classic
		// included, matching what LoadGamePrefs reads back.
		foreach(EGameVersion iGameVersion in Enum.GetValues(typeof(EGameVersion)))
		{
			if(MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag((int)iGameVersion))
			{
				lExpansions.Add((int)iGameVersion);
			}
		}

		MonoSingleton<IglooSaveGameManager>.Instance.SaveGameExpansionPrefs(lExpansions);
	}

	public void OnGameVersionAdded(EGameVersion aVersion)
	{
		SetActiveGameVersionIndicator(aVersion, true);
	}

	public void OnGameVersionRemoved(EGameVersion aVersion)
	{
		SetActiveGameVersionIndicator(aVersion, false);
	}

	public void SetActiveGameVersionIndicator(EGameVersion aVersion, bool aActive)
	{
		// Only Classic and Winter have indicators; any other version, Gingerbread included, is
		// ignored.
		switch(aVersion)
		{
			case EGameVersion.Classic:
				m_ClassicExpansionIndicator.SetActive(aActive);
				m_ClassicBackgroundImage.color = aActive ? m_BackgroundActiveColor : m_BackgroundInactiveColor;
				break;
			case EGameVersion.Winter:
				m_WinterExpansionIndicator.SetActive(aActive);
				m_WinterBackgroundImage.color = aActive ? m_BackgroundActiveColor : m_BackgroundInactiveColor;
				break;
		}
	}
}
