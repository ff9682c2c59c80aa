/*
 * Tracks the local player's in-game achievement progress, keeps it in line with the server's award
 * list, and queues unlock popups. Gameplay code calls the tracking methods, which route into
 * ValidateAchievement; that method bumps or sets a counter in the save-game data and marks the
 * m_Data entry done once the counter reaches its goal. At startup the manager waits for the other
 * managers and for login, then fetches the server's awards and marks entries that are already
 * earned. Update shows queued popups one at a time. Showing a popup, or calling
 * RemoveFirtsNewAchievement, sends the unlock request to the server.
 */
using UnityEngine;
using System.Collections;
using NordadexNet.Foundation;
using System.Collections.Generic;
using System.Linq;
using System;

using RentaBex.Common.Plugin.Network;

using Eppy;
using allalor.screenmanager;

/// <summary>
/// A singleton that lives as a component; its event flags and queues are plain instance state
/// shared by the tracking, sync and popup code.
/// </summary>
public class AchievementManager : MonoSingleton<AchievementManager>
{
	#region Constructor, Init, Start, Update, OnDestroy
	public AchievementManager() : base()
	{ }

	protected override void Init()
	{	
	}

	/// <summary>
	/// Startup chain: first wait for every manager to be ready, then wait for login, then fetch
	/// awards.
	/// </summary>
	void Start()
	{
		StartCoroutine(WaitAllManagerIsReady());
	}

	void Update()
	{
		// Shows at most one popup at a time. ShowAchievementNotification sets the active flag, and
		// the Closed handler clears it and removes the type from the queue, so the next queued
		// entry appears on a later frame. Nothing is shown while the app is still booting.
		if (!MonoSingleton<ApplicationManager>.Instance.IsAppBoot && !m_IsAchievementNotificationActive && m_AchievementNotificationToShow.Count > 0)
		{
			// The queue holds enum values, which are turned into m_Data indices here; this only
			// finds the right entry when m_Data is laid out in enum order.
			AchievementData achievement = m_Data[(int)m_AchievementNotificationToShow[0]];
			ShowAchievementNotification(achievement);
		}
	}

	override protected void OnDestroy()
	{
		base.OnDestroy();
	}

	#endregion
	/////////////////////////////////////
	///	PUBLIC API	
	///////

	#region PUBLIC API

    public bool HasNewAchievement
    { 
        get
        {
            // Entries land in this list when an achievement is unlocked without a popup, either by
            // ValidateAchievement or by the server sync.
            return m_NewAchievement.Count > 0;
        }
    }

	public AchievementData GetFirtsNewAchievement
	{ 
		get
		{
            // Indexes the list directly, so an empty list throws; check HasNewAchievement first.
            return m_NewAchievement[0];
		}
	}

	/// <summary>
	/// Reports the oldest silent unlock to the server and drops it from the list. Like the getter,
	/// it needs a non-empty list.
	/// </summary>
	public void RemoveFirtsNewAchievement()
	{
		AchievementData award = GetFirtsNewAchievement;
		UnlockAward(award.m_Type.ToString());
		m_NewAchievement.RemoveAt(0);
	}

	public AchievementData GetData(AchievementList aId)
	{
		int index = (int)aId;
		// Only the upper bound is checked here; an index at or past the array length returns null.
		if (index >= m_Data.Length)
		{
			return null;
		}

		return m_Data[(int)aId];
	}

	public bool ResetData(AchievementList aId)
	{
		int index = (int)aId;
		// Checks both bounds and returns false for an out-of-range id. The stored progress counter
		// is left unchanged.
		if (index >= m_Data.Length || index < 0)
		{
			return false;
		}

		m_Data[(int)aId].IsDone = false;
		m_Data[(int)aId].Award = null;

		return true;
	}

	#endregion

	/////////////////////////////////////
	///	MAIN PROCESS	
	///////
	#region MAIN PROCESS

	protected override IEnumerator WaitAllManagerIsReady()
	{
		yield return base.WaitAllManagerIsReady();

		// Starts the login wait only after the base wait has finished, so the account manager is
		// available when it is polled.
		StartCoroutine(WaitPlayerIsConnected());
    }
    
    private IEnumerator WaitPlayerIsConnected()
	{
		// Polls once per frame for up to 20 seconds of unscaled time, so a paused time scale does
		// not stretch the wait. If login never happens, no fetch runs here; UpdateAchievement or
		// RetryGetAchievement can fetch later.
		float wait = 20f;
        while (wait > 0 && !MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
		{
			yield return null;
			wait -= Time.unscaledDeltaTime;
		}

		if (MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
		{
			Debug.Log("----------------------------------------------------------------------");
			Debug.Log("DEBUG JDOE AchievementManager::WaitPlayerIsConnected -> YES");
			Debug.Log("----------------------------------------------------------------------");

			GetAchievement(null);
		}
		else
		{
			Debug.Log("----------------------------------------------------------------------");
			Debug.Log("DEBUG JDOE AchievementManager::WaitPlayerIsConnected -> NO");
			Debug.Log("----------------------------------------------------------------------");
		}
    }
    
    private void UnlockAward(string aAward)
	{
		// The award tag sent is the enum name of the achievement, which is the same tag GetAward
		// matches on.
		RestAPIManager.AwardRestAPIModule.UnlockAward(aAward);
	}

	public void UpdateAchievement(Action<List<AwardStructure>> onSuccess = null)
	{
		// Clearing the ready flag and every done/award mark before fetching lets the sync rebuild
		// them from the server list and the local counters.
		mIsAchievementReady = false;
		ResetData();
		GetAchievement(onSuccess);
	}

	private void GetAchievement(Action<List<AwardStructure>> onSuccess)
	{
		var player = MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer;
		if (player != null)
		{
			// On success the list is merged into m_Data before the caller's callback runs. On
			// error the fetch is retried after 5 seconds with the same callback, and this repeats
			// for as long as the requests fail.
			RestAPIManager.AwardRestAPIModule.GetUserAchievements(
                player.w_w_w_id,
				aAwardList =>
				{
                    OnGetUserAchievementsSuccess(player.w_w_w_id, aAwardList);
					onSuccess.SafeInvoke(aAwardList);
				},
				error =>
				{
					StartCoroutine(GetAchievementAgain(onSuccess));
				});
		}
		else
		{
			// Without a connected player nothing is fetched and no retry is scheduled, so
			// mIsAchievementReady stays false after UpdateAchievement.
			Debug.LogWarning("AchievementManager :: GetAchievement WARNING : Probably stuck in a waiting state here.");
		}
	}

    private void OnGetUserAchievementsSuccess(int userWWWId, List<AwardStructure> aAwardList)
	{
		// A null list returns before the ready flag is set, so callers still see the achievements
		// as not ready.
		if (aAwardList == null)
		{
			return;
		}

		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("----------------------------------------------------------------------");
			Debug.Log("DEBUG JDOE AchievementManager::OnAchievementUnlockedList: Count:" + aAwardList.Count);
			Debug.Log("----------------------------------------------------------------------");
		}

		mIsAchievementReady = true;

		// For each entry: it counts as done if the local counter has reached its goal or the
		// server already holds the award. If it is done locally but missing on the server, it is
		// queued for a popup (whose display sends the unlock) or added to the silent list. If the
		// server has the award but the local counter is lower, the counter is raised to the goal.
		// For example, goal 5, local 2 and a server award gives a stored counter of 5.
		for (int i = 0; i < m_Data.Length; i++)
		{
			// Matching is by m_Type name, while ValidateAchievement looks entries up by array
			// index; the two agree only when entry i has type i.
			m_Data[i].Award = GetAward(m_Data[i].m_Type.ToString(), aAwardList);
			if (IsAchieved(m_Data[i].m_Type) || m_Data[i].Award != null)
			{
				m_Data[i].IsDone = true;

				if (m_Data[i].Award == null)
				{
					if (m_Data[i].m_ShowNotification)
					{
						if (!m_AchievementNotificationToShow.Contains(m_Data[i].m_Type))
						{
							m_AchievementNotificationToShow.Add(m_Data[i].m_Type);
						}
					}
					else
					{
						m_NewAchievement.Add(m_Data[i]);
					}
				}
				else
				{
					if (GetCurrentAchievementValue(m_Data[i].m_Type) < m_Data[i].m_Goal)
					{
						MonoSingleton<IglooSaveGameManager>.Instance.DataAchievements.SetAchievementGoal(m_Data[i].m_Type, m_Data[i].m_Goal);
					}
				}
			}
		}
	}

	private IEnumerator GetAchievementAgain(Action<List<AwardStructure>> onSuccess)
	{
		// A fixed 5-second pause between failed fetches.
		yield return new WaitForSeconds(5);
		GetAchievement(onSuccess);
	}

	private void ResetData()
	{
		for (int i = 0; i < m_Data.Length; i++)
		{
			m_Data[i].Award = null;
			m_Data[i].IsDone = false;
		}
	}

	private AwardStructure GetAward(string aTag, List<AwardStructure> aAwardList)
	{
		// Linear scan that returns the first award whose tag equals the achievement's enum name,
		// or null if none does.
		for (int i = 0; i < aAwardList.Count; ++i)
		{
			if (aAwardList[i].tag == aTag)
			{
				return aAwardList[i];
			}
		}

		return null;
    }

	#endregion

	/////////////////////////////////////
	///	TRACK ACHIEVEMENT	
	///////
	#region TRACK ACHIEVEMENT

	public void UpdateFriendCount(int aNbOfFriends)
	{
		// Passes aIncrease false, so the counter is set to the current friend count rather than
		// added to; for example, 7 friends stores 7.
		ValidateAchievement(AchievementList.WELL_MET, true, false, false, aNbOfFriends);
	}

	#region CAROUSSEL
	public void PlaceMeeple(MeepleSlot aMeeplSlot, MeepleData aMeepleData, Board aBoard)
	{
		if (aMeeplSlot == null || aMeepleData == null)
		{
			return;
		}

		// Only counts when the current player is the local player, so other players' placements
		// are ignored.
		if (IsMeReally())
		{
			switch (aMeeplSlot.MeepleSlotType)
			{
				case EMeepleSlotType.Field:
					ValidateAchievement(AchievementList.FARMER_FRENZY);
					break;
				case EMeepleSlotType.Garden:
					ValidateAchievement(AchievementList.SMELL_THE_ROSES);
					break;
			}

			switch (aMeepleData.MeepleType)
			{
				case EMeepleType.BigFollower:
					ValidateAchievement(AchievementList.SIZE_MATTERS);
					break;
				case EMeepleType.Ginger:
					ValidateAchievement(AchievementList.HOLIDAY_RUN);
					break;
			}

			// Counts a meeple placed on some tile other than the just-placed portal tile, that is,
			// one sent through the portal.
			if (aBoard.LastTilePlaced.SpecialTileType == ETileSpecialType.Portal && aMeeplSlot.TileDataRef != aBoard.LastTilePlaced)
			{
				ValidateAchievement(AchievementList.MAGIC_PORTAL);
			}
		}
	}

	public void TakeBackMeeple(MeepleSlot aMeepleSlot, EMeepleType aMeepleType, Board aBoard)
	{
		if (aMeepleSlot == null || aMeepleSlot.MeepleData == null)
		{
			return;
		}

		// Every achievement below requires that the take-back went through a princess castle
		// section of the last placed tile.
		if (IsMeReally() && UsedPrincessTakeBack(aMeepleSlot, aBoard))
		{
			ValidateAchievement(AchievementList.BANISHMENT);

			// Taking back one of the current player's own meeples.
			if (aMeepleSlot.MeepleData.Owner == MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer)
			{
				ValidateAchievement(AchievementList.FALL_BACK);
			}

			// Removing the meeple must leave the current player as the only owner, and the region
			// must already be closed.
			if (HasGainedDominanceFromTakeBack(aMeepleSlot, aBoard) && GetRegionFromMeepleSlot(aMeepleSlot, aBoard).IsRegionClosed())
			{
				ValidateAchievement(AchievementList.ROYAL_ACQUISITION);
			}
		}
	}

	private bool UsedPrincessTakeBack(MeepleSlot aMeepleSlot, Board aBoard)
	{
		// Only castle slots can be removed by a princess.
		if (aMeepleSlot.MeepleSlotType != EMeepleSlotType.Castle)
		{
			return false;
		}

		List<Region> scoringRegions = new List<Region>();
		// Collects the root regions of the last tile's sections that carry the CastlePrincess
		// flag; these are the regions the princess could act on.
		foreach (MeepleSlot meepleSlot in aBoard.LastTilePlaced.m_MeepleSlot)
		{
			TileSection tileSection = Tile.GetSection(aBoard.LastTilePlaced, meepleSlot.m_AssociatedRegion);
			if (tileSection.m_TileSectionType.HasFlag(ETileSectionType.CastlePrincess))
			{
				scoringRegions.Add(aBoard.BoardState.GetRegion(tileSection.RegionId).GetRootRegion());
			}
		}

		var regionOfTakenBackMeeple = GetRegionFromMeepleSlot(aMeepleSlot, aBoard);
		// True when the removed meeple's root region is one of those princess regions.
		return scoringRegions.Exists(r => r == regionOfTakenBackMeeple);
	}

	private bool HasGainedDominanceFromTakeBack(MeepleSlot aMeepleSlot, Board aBoard)
	{
		var registeredRegion = GetRegionFromMeepleSlot(aMeepleSlot, aBoard);
		var registeredOwners = registeredRegion.GetRegionOwners();

		// A region with no owners cannot give dominance to anyone.
		if (registeredOwners.Count <= 0)
		{
			return false;
		}

		// If the current player is already the sole owner, the take-back gives them nothing new.
		if (registeredOwners.Count <= 1 && registeredOwners[0] == MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer)
		{
			return false;
		}

		// Works on a deep copy so that removing the meeple for the test leaves the live board
		// unchanged. Example: owners A and B are tied, A removes B's meeple, the copy's owners
		// become [A], and the result is true.
		var region = registeredRegion.CreateDeepCopy(aBoard);
		region.RemoveMeepleFromRegion(aMeepleSlot.MeepleData);
		var newRegionOwner = region.GetRegionOwners();
		return newRegionOwner.Count == 1 && newRegionOwner[0] == MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer;
	}

	private static Region GetRegionFromMeepleSlot(MeepleSlot aMeepleSlot, Board aBoard)
	{
		var tileSection = Tile.GetSection(aMeepleSlot.TileDataRef, aMeepleSlot.m_AssociatedRegion);
		// Maps the slot's section to its region id, then to the root region, so merged regions
		// compare as one.
		return aBoard.BoardState.GetRegion(tileSection.RegionId).GetRootRegion();
	}

	public void MoveDragonMeeple(MeepleSlot aDragonSlotDestination)
	{
		if (!IsMeReally())
		{
			return;
		}

		// We get all the meeple slots around the dragon.
		List<MeepleSlot> meepleSlotList = FastPoolUtil.GetListMeepleSlot();
		// The pooled list is filled with every used slot on the dragon's destination tile and must
		// go back to the pool with Put at the end.
		aDragonSlotDestination.TileDataRef.GetMeepleSlotsUsed(meepleSlotList, EMeepleType.None);

		foreach (var meepleSlot in meepleSlotList)
		{
			// Each eaten meeple validates again, so one dragon move can add several points to the
			// counter. The dragon itself is skipped.
			if (meepleSlot.MeepleData != null && meepleSlot.MeepleData.MeepleType != EMeepleType.Dragon)
			{
				ValidateAchievement(AchievementList.DRAGON_FOOD);
				// Eating one of the current player's own meeples also counts as a sacrifice.
				if (meepleSlot.MeepleData.Owner == MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer)
				{
					ValidateAchievement(AchievementList.SACRIFICE);
				}
			}
		}

		FastPoolUtil.Put(meepleSlotList);
	}

	public void MoveFairyMeeple(Board aBoard)
	{
		if (!IsMeReally())
		{
			return;
		}

		if (aBoard.m_Fairy != null)
		{
			ValidateAchievement(AchievementList.FAIRY_WINGS);
		}
	}

	public void GiveStartTurnFairyPoint()
	{
		if (!IsMeReally())
		{
			return;
		}

		// Adds 1 to the counter through the aValue path; the effect equals a plain increment.
		ValidateAchievement(AchievementList.MAGICAL_BODYGUARD, true, true, false, 1);
	}

	public void OnGiveGingerPoint(List<Eppy.Tuple<CarcPlayer, RegionReward>> aRewards)
	{
		// Starts from the gingerbread meeple's slot and resolves it to its root region on the live
		// board.
		var registeredRegion = GetRegionFromMeepleSlot(MonoSingleton<GameManager>.Instance.Game.Board.m_Ginger.MeepleSlot, MonoSingleton<GameManager>.Instance.Game.Board);
		var root = registeredRegion.GetRootRegion();
		// Counts the local player's normal and big followers in that region; three or more unlocks
		// the first achievement.
		var nbMeeples = root._Meeples.Where(x => x.Owner != null && x.Owner.IsMeReally() && (x.MeepleType == EMeepleType.Follower || x.MeepleType == EMeepleType.BigFollower)).Count();
		var goalMeeples = 3;

		if (nbMeeples >= goalMeeples)
		{
			ValidateAchievement(AchievementList.A_TASTY_TREAT);
		}

		// Looks for the local player's ginger-scored reward. The two thresholds are 10 and 20
		// points scored, so 15 points unlocks only the first of them.
		var tuple = aRewards.Find(r => r.Item1 != null && r.Item1.IsMeReally() && r.Item2.m_ScoreType == EScoreType.Ginger);
		// List.Find returns the default value when nothing matches, so a null reference means no
		// ginger reward for the local player.
		if (!object.ReferenceEquals(tuple, null))
		{
			var sixPointsGoal = 10;
			if (tuple.Item2.PointsWon >= sixPointsGoal)
			{
				ValidateAchievement(AchievementList.PICKING_UP_THE_CRUMBS);
			}

			var twelvePointsGoal = 20;
			if (tuple.Item2.PointsWon >= twelvePointsGoal)
			{
				ValidateAchievement(AchievementList.CRUMB_TASTIC);
			}
		}
	}

	#endregion

	#region SCORE
	public void CompleteCastle(List<CarcPlayer> aPlayers, int aTileCount, List<MeepleData> aMeepleList, int aNumberOfShields, int aNumberOfCathedrals)
	{
		// Owner-only checks run only when the local player is among the castle's owners. The fairy
		// and gingerbread checks further down do not depend on ownership.
		if (IsOwner(aPlayers))
		{
			ValidateAchievement(AchievementList.UNDER_CONSTRUCTION);

			if (aTileCount >= 10)
			{
				ValidateAchievement(AchievementList.METROPOLIS);
			}

			if (NotAlone(aMeepleList, aPlayers.Count))
			{
				ValidateAchievement(AchievementList.HOSTILE_TAKEOVER);
			}

			if (aNumberOfCathedrals >= 1)
			{
				ValidateAchievement(AchievementList.PIOUS);
			}

			// Two cathedrals unlock both this one and the single-cathedral check above.
			if (aNumberOfCathedrals == 2)
			{
				ValidateAchievement(AchievementList.CHURCH_AND_STATE);
			}

			if (aNumberOfShields > 0)
			{
				ValidateAchievement(AchievementList.SHIELDS_UP);
			}
		}

		if (aMeepleList.Exists(m => m.MeepleType == EMeepleType.Fairy && m.Owner != null && m.Owner.IsMeReally()))
		{
			// Each completed castle holding the local player's fairy adds 3 to the counter.
			ValidateAchievement(AchievementList.CITY_GODMOTHER, true, true, false, 3);
		}

		// This check uses the current-player test, not castle ownership.
		if (aMeepleList.Exists(m => m.MeepleType == EMeepleType.Ginger) && IsMeReally())
		{
			ValidateAchievement(AchievementList.GINGERBREAD_HOUSE);
		}
	}

	private bool NotAlone(List<MeepleData> aMeepleList, int aNbOwners)
	{
		// The pooled dictionary counts meeples per owner; it is returned to the pool before the
		// result is used.
		var dict = FastPoolUtil.GetDictPlayerToInt();
		for (int i = 0; i < aMeepleList.Count; i++)
		{
			if (aMeepleList[i].Owner == null)
			{
				continue;
			}

			if (dict.ContainsKey(aMeepleList[i].Owner))
			{
				dict[aMeepleList[i].Owner]++;
			}
			else
			{
				dict.Add(aMeepleList[i].Owner, 1);
			}

		}
		int total = dict.Count;
		FastPoolUtil.Put(dict);

		// True when more than one player had meeples and there are more of them than winning
		// owners, meaning somebody lost the castle. Example: meeples from A, A and B with owners
		// [A] give 2 distinct players, which is more than 1, so the result is true.
		return total > 1 && total > aNbOwners;
	}

	public void CompleteRoad(List<CarcPlayer> aPlayers, int aTileCount, bool aHasInn)
	{
		if (IsOwner(aPlayers))
		{
			ValidateAchievement(AchievementList.MAKING_CONNECTIONS);

			if (aTileCount >= 7)
			{
				ValidateAchievement(AchievementList.THE_LONG_AND_WINDING_ROAD);
			}

			if (aHasInn)
			{
				ValidateAchievement(AchievementList.BED_AND_BREAKFAST);
			}
		}
	}

	public void CompleteAbbey(List<CarcPlayer> aPlayers)
	{
		if (IsOwner(aPlayers))
		{
			ValidateAchievement(AchievementList.A_HIGHER_CALLING);
		}
	}

	private bool IsOwner(List<CarcPlayer> aPlayers)
	{
		for (int i = 0; i < aPlayers.Count; ++i)
		{
			if (aPlayers[i].IsMeReally())
			{
				return true;
			}
		}

		return false;
    }

    private bool IsMeReally(int aWWWPlayerId = -1)
    {
        // Online: the connected account's id is compared with the given id, or with the current
        // player's id when the default of -1 is passed. A missing account manager means false.
        if (MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
        {
            if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != null)
            {
                if (aWWWPlayerId == -1)
                {
                    aWWWPlayerId = MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.WWWPlayerID;
                }

                if (MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id == aWWWPlayerId)
                {
                    return true;
                }
            }
        }
        else
        {
            // Offline: the id argument is ignored, and only the current player with local id 0
            // counts as the local player.
            if (MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.LocalPlayerID == 0)
            {
                return true;
            }
        }

        return false;
    }
	#endregion

	#region END GAME
	public void NewGameDone(Dictionary<CarcPlayer, Score> aPlayerScores)
	{
		if (MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
		{
			if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != null)
			{
				// Online games take the winner achievements from the score system's winners;
				// offline games compare the local score with each AI.
				ValidateOnlineWinner();

				CarcPlayer player = MonoSingleton<GameManager>.Instance.GameInfo.GetPlayerWithWWWId(MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id) as CarcPlayer;
				// A final total of 120 or more points.
				if (aPlayerScores.ContainsKey(player) && aPlayerScores[player].TotalScore >= 120)
				{
					ValidateAchievement(AchievementList.YOU_ARE_A_WHIZ_ARD);
				}

				FieldOwned(player);
			}
		}
		else
		{
			ValidateLocalWinner();
			
			CarcPlayer player = MonoSingleton<GameManager>.Instance.GameInfo.GetPlayerByLocalId(0) as CarcPlayer;
			if (aPlayerScores.ContainsKey(player) && aPlayerScores[player].TotalScore >= 120)
			{
				ValidateAchievement(AchievementList.YOU_ARE_A_WHIZ_ARD);
			}

			FieldOwned(player);
		}

		// Runs for both online and offline games.
		PlayWithExtension();
	}

	private void FieldOwned(CarcPlayer aPlayer)
	{
		Dictionary<CarcPlayer, int> dictFieldsPerPlayer = FastPoolUtil.GetDictPlayerToInt();
		bool hasPig = false;

		List<Region> allRegions = MonoSingleton<GameManager>.Instance.Game.Board.BoardState.GetAllRegions();
		for (int i = 0; i < allRegions.Count; ++i)
		{
			if (allRegions[i] is FieldRegion)
			{
				// Once a pig has been found for the local player, further fields are not searched
				// for pigs.
				if (!hasPig)
				{
					var rootRegions = allRegions[i].GetRegionOwners();
					for (int j = 0; j < rootRegions.Count; j++)
					{
						if (rootRegions[j].IsMeReally() && (allRegions[i] as FieldRegion).HasPigMeepleInRootField(rootRegions[j]))
						{
							hasPig = true;
							break;
						}
					}
				}

				// Counts, for each player, the number of field regions in which GetRegionPlayers
				// reports them. The pooled list goes back to the pool after each region.
				var regionPlayers = FastPoolUtil.GetListPlayer();
				allRegions[i].GetRegionPlayers(regionPlayers);

				for (int k = 0; k < regionPlayers.Count; k++)
				{
					if (!dictFieldsPerPlayer.ContainsKey(regionPlayers[k]))
					{
						dictFieldsPerPlayer.Add(regionPlayers[k], 1);
					}
					else
					{
						dictFieldsPerPlayer[regionPlayers[k]]++;
					}
				}

				FastPoolUtil.Put(regionPlayers);
			}
		}

		if (hasPig)
		{
			ValidateAchievement(AchievementList.PIG_HERDER);
		}

		if (dictFieldsPerPlayer.Count > 0)
		{
			// A descending sort by field count. The local player must hold strictly more fields
			// than the runner-up, or be the only player listed. Example: 4 against 3 unlocks it,
			// while a 4 to 4 tie does not.
			var sortedField = from entry in dictFieldsPerPlayer orderby entry.Value descending select entry;
			List<KeyValuePair<CarcPlayer, int>> lField = sortedField.ToList();

			if (lField[0].Key.IsMeReally())
			{
				if (lField.Count > 1)
				{
					if (lField[0].Value > lField[1].Value)
					{
						ValidateAchievement(AchievementList.HATCHING_A_PLOT);
					}
				}
				else
				{
					ValidateAchievement(AchievementList.HATCHING_A_PLOT);
				}
			}
		}

		FastPoolUtil.Put(dictFieldsPerPlayer);
    }
    
    public void ValidateDoubleTurn(bool hasDoubleTurn)
	{
		if (hasDoubleTurn && IsMeReally())
		{
			ValidateAchievement(AchievementList.BUILDER);
		}
	}

	public void ValidateResourcesPoints()
	{
		int counter = 0;
		// For each resource, if the local player is among those with the most, that trader
		// achievement is validated once. The break stops a second match from counting again.
		foreach (ETradersResources value in Enum.GetValues(typeof(ETradersResources)))
		{
			List<Eppy.Tuple<CarcPlayer, RegionReward>> resultList = GameFlow.GetRegionRewardsForPlayersWithMostResources(value);

			for (int i = 0; i < resultList.Count; i++)
			{
				if (resultList[i].Item1.IsMeReally())
				{
					switch (value)
					{
						case ETradersResources.Wine:
							ValidateAchievement(AchievementList.WINE_TRADER);
							counter++;
							break;

						case ETradersResources.Cloth:
							ValidateAchievement(AchievementList.CLOTH_TRADER);
							counter++;
							break;

						case ETradersResources.Grain:
							ValidateAchievement(AchievementList.WHEAT_TRADER);
							counter++;
							break;
					}
					break;
				}
			}
		}

		// Reaches 3 only when the local player leads in wine, cloth and grain, the only cases that
		// raise the counter.
		if (counter == 3)
		{
			ValidateAchievement(AchievementList.ULTIMATE_TRADER);
		}
	}

	void PlayWithExtension()
	{
		if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.River))
		{
			ValidateAchievement(AchievementList.JUST_AROUND_THE_RIVER_BEND);
		}
	}

	public void ValidateOnlineWinner()
	{
		List<CarcPlayer> lWinners = MonoSingleton<GameManager>.Instance.Game.ScoreSystem.GetWinners();

		for (int i = 0; i < lWinners.Count; i++)
		{
			if (lWinners[i].IsMeReally())
			{
				ValidateAchievement(AchievementList.HEAR_YE_HEAR_YE);

				// These three are validated only for wins in games that are not private.
				if (!MonoSingleton<GameManager>.Instance.GameInfo.IsPrivate)
				{
					ValidateAchievement(AchievementList.KNIGHT_IN_SHINING_ARMOR);
					ValidateAchievement(AchievementList.NOBLE_OF_THE_COURT);
					ValidateAchievement(AchievementList.TILE_PRODIGY);
				}
			}
		}
	}

	public void ValidateLocalWinner()
	{
		var players = MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex;
		AsmodeePlayer localPlayer = null;
		// Finds the local player among all seats; if more than one seat matches, the last one is
		// used.
		for (var i = 0; i < players.Count; i++)
		{
			var element = players.ElementAt(i);
			if (element.Value.IsMeReally())
			{
				localPlayer = element.Value;
			}
		}

		var totalScore = MonoSingleton<GameManager>.Instance.Game.ScoreSystem.GetAllPlayerScore();
		var localPlayerScore = totalScore[(CarcPlayer)localPlayer].TotalScore;

		var nbAIBeaten1 = 0;
		var nbAIBeaten2 = 0;
		var nbAIBeaten3 = 0;
		var nbAIBeaten4 = 0;

		for (var i = 0; i < players.Count; i++)
		{
			var player = players.ElementAt(i);
			if (player.Value.Agent is AIAgent)
			{
				var aiScore = totalScore[(CarcPlayer)player.Value].TotalScore;

				// Only a strictly higher score counts as beating an AI, and the tally is kept per
				// AI level.
				if (localPlayerScore > aiScore)
				{
					var ai = (AIAgent)player.Value.Agent;
					switch (ai.AILevel)
					{
						case EAILevel.Easy:
							nbAIBeaten1++;
							break;

						case EAILevel.Medium:
							nbAIBeaten2++;
							break;

						case EAILevel.Hard:
							nbAIBeaten3++;
							break;

						case EAILevel.Expert:
							nbAIBeaten4++;
							break;
					}
				}
			}
		}

		// Each beaten AI validates once, so beating two easy AIs adds 2 to that counter.
		ValidateAIAchievement(AchievementList.WELCOME_WAGON, nbAIBeaten1);
		ValidateAIAchievement(AchievementList.THE_VILLAGE_MEEPLE, nbAIBeaten2);
		ValidateAIAchievement(AchievementList.LOYAL_SUBJECT, nbAIBeaten3);

		// Exactly five hard AIs beaten in one game.
		if (nbAIBeaten3 == 5)
		{
			ValidateAchievement(AchievementList.ROYAL_RUMBLE);
		}
	}

	private void ValidateAIAchievement(AchievementList aAchievement, int aNumber)
	{
		// Calls the validation once per beaten AI. After the achievement is done, later calls
		// return early.
		for (var i = 0; i < aNumber; ++i)
		{
			ValidateAchievement(aAchievement);
		}
	}
	#endregion

	private void ValidateAchievement(AchievementList aAchievement,
		bool aShowNotification = true, bool aIncrease = true, bool aForceToDisplay = false, int aValue = 0)
	{
		// Nothing is recorded while logged out, for achievements already done, while loading, off
		// the game's main thread, or while the tutorial manager exists.
		if (!MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn || m_Data[(int)aAchievement].IsDone ||
			MonoSingleton<GameManager>.Instance.GameInfo.GameState.IsLoading || 
			((MonoSingleton<GameManager>.Instance.Game != null && !MonoSingleton<GameManager>.Instance.Game.IsMainThread) ||
			LorvaTor.TutorialModule.LHTutorialManager.Instance != null)) { return; }

		AchievementData aData = GetData(aAchievement);

		// Expansion achievements also need that expansion's store item to be visible and bought.
		if (aData.m_ExpansionOwner != EGameVersion.Classic)
		{
			StoreItem storeItem = MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItemContainingExpansion(aData.m_ExpansionOwner);

			IAPStoreData iapStoreData = MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore;
			if (!MonoSingleton<CarcaStoreDataManager>.Instance.IsVisibleOnStore(storeItem.Item) || !iapStoreData.IsBuy(storeItem.Item))
			{
				return;
			}
		}

		AchievementsData achievementData = MonoSingleton<IglooSaveGameManager>.Instance.DataAchievements;

		// The counter is increased by 1 when aValue is 0, increased by aValue otherwise, and set
		// to aValue when aIncrease is false. Every change is saved both locally and to the cloud.
		if (aIncrease)
		{
			if (aValue == 0)
			{
				achievementData.IncrementAchievementGoal(aAchievement);
			}
			else
			{
				achievementData.SetAchievementGoal(aAchievement, achievementData.GetAchievementGoal(aAchievement) + aValue);
			}
			MonoSingleton<IglooSaveGameManager>.Instance.SaveAchievement();
			MonoSingleton<IglooSaveGameManager>.Instance.SaveAchievementCloudData();
		}
		else
		{
			achievementData.SetAchievementGoal(aAchievement, aValue);
			MonoSingleton<IglooSaveGameManager>.Instance.SaveAchievement();
			MonoSingleton<IglooSaveGameManager>.Instance.SaveAchievementCloudData();
		}

		// Example: goal 10, counter 9, one increment gives 10 and the achievement is unlocked. It
		// is queued for a popup when both notification flags allow it or the display is forced;
		// otherwise it goes to the silent list once.
		if (IsAchieved(aAchievement))
		{
			AchievementData achUnlocked = m_Data[(int)aAchievement];
			achUnlocked.IsDone = true;

			if (((aShowNotification && achUnlocked.m_ShowNotification) || aForceToDisplay))
			{
				if (!m_AchievementNotificationToShow.Contains(aAchievement))
				{
					m_AchievementNotificationToShow.Add(aAchievement);
				}
			}
			else if (!m_NewAchievement.Contains(achUnlocked))
			{
				m_NewAchievement.Add(achUnlocked);
			}
		}
	}

	private bool IsAchieved(AchievementList aAchievement)
	{
		int current = GetCurrentAchievementValue(aAchievement);
		int goal = m_Data[(int)aAchievement].m_Goal;

		// Reaching the goal exactly counts as achieved.
		if (current >= goal)
		{
			return true;
		}

		return false;
	}

	private int GetCurrentAchievementValue(AchievementList aAchievement)
	{
		AchievementsData achievementData = MonoSingleton<IglooSaveGameManager>.Instance.DataAchievements;

		// Despite the getter's name, this returns the stored progress counter that
		// ValidateAchievement changes, not the goal from m_Data.
		int current = achievementData.GetAchievementGoal(aAchievement);
		return current;
	}

	#endregion

	/////////////////////////////////////
	///	SHOW NOTIFICATION	
	///////
	#region SHOW NOTIFICATION
	public void ShowAchievementNotification(AchievementData aAchievementData)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("AchievementManager :: ShowAchievementNotification : aAchievement name = " + aAchievementData.m_Name);
		}


		// The unlock is sent to the server at the moment the popup is shown.
		UnlockAward(aAchievementData.m_Type.ToString());
		AchievementUnlockedNotification notification = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.AchievementUnlockedNotificationPopup, EScreen.None) as AchievementUnlockedNotification;
		// The handler is removed again on close, and the active flag blocks Update from opening a
		// second popup.
		notification.Closed += AchievementUnlockedNotification_Closed;
		notification.Initialize(aAchievementData);

		m_IsAchievementNotificationActive = true;
	}

	private void AchievementUnlockedNotification_Closed(ScreenResponse aResponse)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("AchievementManager :: AchievementUnlockedNotification_Closed");
		}

		// Unsubscribes first so that a closed screen does not keep calling back into this manager.
		aResponse.Screen.Closed -= AchievementUnlockedNotification_Closed;

		// The queue entry is removed only now, using the data the popup was initialised with, so
		// Update did not reshow it while it was open.
		m_AchievementNotificationToShow.Remove((aResponse.Screen as AchievementUnlockedNotification).m_AchievementData.m_Type);

		m_IsAchievementNotificationActive = false;
	}

	public void RemoveAchievement(AchievementList aAchievement)
	{
		// After the server removal succeeds, the local done and award marks are cleared; the local
		// progress counter is left unchanged.
		RestAPIManager.AwardRestAPIModule.RemoveAward(aAchievement.ToString(),
			() => ResetData(GetAchievementListId(aAchievement.ToString())));
	}

	private AchievementList GetAchievementListId(string aAward)
	{
		// Finds the enum value whose name equals the tag by scanning up to MAX, and returns NONE
		// when nothing matches.
		for (int i = 0; i < (int)AchievementList.MAX; i++)
		{
			if (((AchievementList)i).ToString() == aAward)
			{
				return (AchievementList)i;
			}
		}

		return AchievementList.NONE;
	}

	public void RetryGetAchievement(Action<List<AwardStructure>> onSuccess)
	{
		// Unlike UpdateAchievement, this keeps the current done and award marks and simply fetches
		// again.
		GetAchievement(onSuccess);
	}
	#endregion

	#region MemberFields
	/// <summary>
	/// Lookups index this array by enum value, while the sync matches entries by their m_Type.
	/// </summary>
	public AchievementData[] m_Data;

	/// <summary>
	/// Becomes true only after a non-null server list has been merged, and goes back to false while
	/// UpdateAchievement is fetching.
	/// </summary>
	public bool mIsAchievementReady = false;
 
	private bool m_IsAchievementNotificationActive = false;

	/// <summary>
	/// Unlocks that give no popup; they are reported to the server by RemoveFirtsNewAchievement.
	/// </summary>
	private List<AchievementData> m_NewAchievement = new List<AchievementData>();

	/// <summary>
	/// Popup queue of achievement types; Contains checks before each Add keep each type in it only
	/// once.
	/// </summary>
	private List<AchievementList> m_AchievementNotificationToShow = new List<AchievementList>();
	#endregion
}
