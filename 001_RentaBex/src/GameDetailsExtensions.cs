/// <summary>
/// Extension methods on a game details object that find players by either of two ids and derive the
/// owner, the free slot count and the rated flag from the player list and configuration. Both
/// lookup methods share one private search. The id-mapping methods build on those lookups and
/// return -1 when no player matches.
/// </summary>
public static class GameDetailsExtensions
{
	public static com.zenmerix.Player GetPlayerByWWWId(this com.zenmerix.IGameDetails gameDetails, int wwwId)
	{
		return GetPlayer(gameDetails, wwwId, isLocalId: false);
	}

	public static com.zenmerix.Player GetPlayerByLocalId(this com.zenmerix.IGameDetails gameDetails, int localId)
	{
		return GetPlayer(gameDetails, localId, isLocalId: true);
	}

	private static com.zenmerix.Player GetPlayer(this com.zenmerix.IGameDetails gameDetails, int id, bool isLocalId)
	{
		if (gameDetails.players == null)
		{
			return null;
		}
		// isLocalId picks the compared field: true matches x.id, false matches x.w_w_w_id; Find
		// returns the first match or null.
		com.zenmerix.Player player = gameDetails.players.Find((com.zenmerix.Player x) => id == ((!isLocalId) ? x.w_w_w_id : x.id));
		if (player == null)
		{
			UnityEngine.Debug.LogWarning("Player Not Found!");
		}
		return player;
	}

	public static int GetWWWIdForLocalId(this com.zenmerix.IGameDetails gameDetails, int localId)
	{
		com.zenmerix.Player playerByLocalId = gameDetails.GetPlayerByLocalId(localId);
		if (playerByLocalId == null)
		{
			// -1 means no player had this local id (or the list was null), so callers must check
			// for it.
			return -1;
		}
		return playerByLocalId.w_w_w_id;
	}

	public static int GetLocalIdForWWWId(this com.zenmerix.IGameDetails gameDetails, int wwwId)
	{
		com.zenmerix.Player playerByWWWId = gameDetails.GetPlayerByWWWId(wwwId);
		if (playerByWWWId == null)
		{
			return -1;
		}
		return playerByWWWId.id;
	}

	public static bool IsRanked(this com.zenmerix.IGameDetails gameDetails)
	{
		return gameDetails.configuration.rated;
	}

	public static int GetGameAvailabeSlot(this com.zenmerix.IGameDetails gameDetails)
	{
		// Example: max_players 4 with 3 players gives 1; more players than max_players gives a
		// negative count.
		return gameDetails.configuration.max_players - gameDetails.players.Count;
	}

	public static com.zenmerix.Player GetOwner(this com.zenmerix.IGameDetails gameDetails)
	{
		if (gameDetails.players == null || gameDetails.players.Count <= 0)
		{
			return null;
		}
		// The first list entry is treated as the owner.
		return gameDetails.players[0];
	}
}
