/*
 * Scores one candidate dragon route for the AI. CalculateNewRegionValue must run after
 * m_CalculatedPath is filled: it walks the route and records the steps where the dragon could
 * stop, the meeples it would eat, and, for each player, how the loss of those meeples changes
 * region ownership, storing the result in m_ScoreAjustement. CalculatePathValue then turns that
 * map into one number from the AI player's point of view, weighting each player through
 * GetRatioPathScore. The pooled lists and dictionaries taken from FastPoolUtil are handed back
 * before CalculateNewRegionValue returns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class DragonPath
{
    /// <summary>
    /// No method here writes this field; CalculatePathValue returns its sum instead of storing it.
    /// </summary>
    public float PathValue;
    // first one of the game             
    public int PathId = -1;

    // possible path calculated 
    public List<BoardPosition> m_CalculatedPath = new List<BoardPosition>();

    // meeple eated until end of path 
    public List<MeepleData> m_EatedMeeple = new List<MeepleData>();

    // position that can be final
    public Dictionary<int, BoardPosition> m_IntersectionByIndex = new Dictionary<int, BoardPosition>();


    // all player score ajustement 
    public Dictionary< CarcPlayer, float > m_ScoreAjustement = new Dictionary<CarcPlayer, float>();


    /// <summary>
    /// Weight of one player's adjustment from the AI's point of view. currentPlayer itself gets 1,
    /// and, as the comparisons stand, any other player gets -1, because the two score tests before
    /// the last return cover both orderings. A player missing from _PointByPlayer counts as 0.
    /// </summary>
    public float GetRatioPathScore(CarcPlayer currentPlayer, CarcPlayer player)
    {
        Board board = MonoSingleton<GameManager>.Instance.Game.Board;

        float leaderScore = board.DragonBoardData.LeaderScore ; 
        
        float currentPlayerScore = 0;
        if (board.DragonBoardData._PointByPlayer.ContainsKey(currentPlayer))
            currentPlayerScore = board.DragonBoardData._PointByPlayer[currentPlayer];

        float playerScore = 0;
        if (board.DragonBoardData._PointByPlayer.ContainsKey(player))
            playerScore = board.DragonBoardData._PointByPlayer[player];



        if (player == currentPlayer)
            return 1;
        if (playerScore == leaderScore)
            return -1;
        if (playerScore >= currentPlayerScore)
            return -1;
        if (playerScore < currentPlayerScore)
            return -1;
                
        return 0;
    }
   

    /// <summary>
    /// Sums each player's adjustment times its ratio, so the AI's own gains add and rivals' gains
    /// subtract. Example: AI +5 and rival -3 give 5*1 + (-3)*(-1) = 8. An empty m_ScoreAjustement
    /// gives 0.
    /// </summary>
    public float CalculatePathValue( CarcPlayer aiPlayer )
    {
        float value = 0;

        foreach (var player in m_ScoreAjustement.Keys )
        {
            value += m_ScoreAjustement[player] * GetRatioPathScore(aiPlayer , player );
        }

        return value;

    }


    /// <summary>
    /// Each call clears every derived collection first, so results never carry over from an earlier
    /// path.
    /// </summary>
    public void CalculateNewRegionValue(Board aBoard)
    {
        m_ScoreAjustement.Clear();

        // meeple that can be eaten 
        m_EatedMeeple.Clear();

        // position where we can pause 
        m_IntersectionByIndex.Clear();

        //----------------------------------------------
        // calculate meeple eated and each intersection
        int index = 0;

        // Holds the positions walked before the current step. A position is added only after its
        // own intersection test, so the current step is never in the list while its moves are
        // counted.
        List<BoardPosition> crossedPostion = FastPoolUtil.GetListBoardPositions( false );

        foreach (var dragonPositon in m_CalculatedPath)
        {            
            // A step with more than one available move is a branching point where the dragon may
            // stop. It is stored under its path index, which is 0 for the first position.
            if (aBoard.GetAvailableDragonMovesCount(dragonPositon, crossedPostion) > 1 )
            {
                m_IntersectionByIndex.Add(index, dragonPositon);
            }

            crossedPostion.Add( dragonPositon );

            if (aBoard.TileGrid.ContainsKey(dragonPositon))
            {
                List<MeepleSlot> meepleSlot = aBoard.TileGrid[dragonPositon].m_MeepleSlot;
                foreach (var slot in meepleSlot)
                {

                    // Dragons and fairies are never counted as eaten, and neither are meeples
                    // whose root region is already closed. A null region passes the test, because
                    // ?. yields null and null is not true.
                    if (slot != null && slot.MeepleData != null && slot.MeepleData.MeepleType != EMeepleType.Dragon
                        && slot.MeepleData.MeepleType != EMeepleType.Fairy
                        && aBoard.BoardState.GetRootRegionByMeepleSlot(slot)?.mRegionAlreadyClosed != true)
                    {
                            m_EatedMeeple.Add(slot.MeepleData);
                    }
                }
            }
            else
            {
                // The index still advances after a missing tile, so intersection keys stay aligned
                // with positions in m_CalculatedPath.
                Debug.LogError("none Valide pos " + dragonPositon);
            }

            index++;
            
        }
        FastPoolUtil.Put(crossedPostion, false);

        // group eated meeple by region
        Dictionary<Region, List<MeepleData>> regionEated = new Dictionary<Region, List<MeepleData>>();    
        foreach (var meepleData in m_EatedMeeple)
        {
            // Eaten meeples with no root region stay in m_EatedMeeple but take no part in the
            // region scoring below.
            Region region = aBoard.BoardState.GetRootRegionByMeepleSlot( meepleData.MeepleSlot );
            if( region == null )
            {
                continue ;
            }
            if (regionEated.ContainsKey(region))
            {
                regionEated[region].Add(meepleData);
            }
            else
            {
                regionEated.Add( region , new List<MeepleData>() { meepleData });
            }
        }

        // group meeple by region 
        if (regionEated.Count > 0)
        {
            // These pooled containers are shared by every region in the loop and cleared at the
            // start of each one.
            Dictionary<CarcPlayer, int> playerScore = FastPoolUtil.GetDictPlayerToInt(false);
            Dictionary<CarcPlayer, int> potentielPlayerScore = FastPoolUtil.GetDictPlayerToInt(false);
            List<MeepleData> aliveMeeple = FastPoolUtil.GetListMeepleData(false);
            List<CarcPlayer> winners = FastPoolUtil.GetListPlayer(false);


            foreach ( var region in regionEated.Keys )
            {
                if (region.mRegionAlreadyClosed)
                {
                    continue;
                }

                // count score 
                playerScore.Clear();
                potentielPlayerScore.Clear();
                aliveMeeple.Clear();
                winners.Clear();
                // Survivors are the region's meeples with the eaten ones taken out. Only they
                // decide who would hold the region after the dragon passes.
                aliveMeeple.AddRange(region._Meeples);
                aliveMeeple.RemoveRange(regionEated[region]);
                int maxScore = 0;


                foreach ( var meeple in aliveMeeple )
                {
                    if (meeple.Owner == null )
                    {
                        continue;
                    }

                    if( playerScore.ContainsKey(meeple.Owner) == false)
                    {
                        playerScore.Add(meeple.Owner, 0);
                        potentielPlayerScore.Add(meeple.Owner, 0);
                    }
                    // Only BigFollower (2) and Follower (1) add strength. Owners of other meeple
                    // types still get an entry worth 0.
                    int meepleScore = 0;
                    switch (meeple.MeepleType)
                    {
                        case EMeepleType.BigFollower: meepleScore = 2;
                            break;
                        case EMeepleType.Follower: meepleScore = 1;
                            break;                                                       
                    }
                    playerScore[meeple.Owner] += meepleScore;                    
                }

                // Winners are every player tied at the top strength. Because maxScore starts at 0,
                // players worth 0 tie in when nobody has more. Example: A=3 and B=1 give {A}; A=0
                // and B=0 give {A, B}.
                foreach(var player in playerScore.Keys )
                {
                    if (playerScore[player] > maxScore)
                    {
                        maxScore = playerScore[player];
                        winners.Clear();
                        winners.Add(player);
                    }
                    else if (playerScore[player] == maxScore)
                    {
                        winners.Add(player );
                    }
                }

                // Owners as the region stands now, before anything is eaten, to compare against
                // the winners after eating.
                List<CarcPlayer> regionOwner = region.GetRegionOwners();

                // region change potentiel score 
                List<CarcPlayer> regionPlayers = FastPoolUtil.GetListPlayer(false);
                region.GetRegionPlayers(regionPlayers);
                foreach (var player in regionPlayers )
                {
                    if (!m_ScoreAjustement.ContainsKey(player))
                    {
                        m_ScoreAjustement.Add(player, 0);
                    }

                    bool isOwner = false;
                    if (regionOwner.Contains(player))
                    {
                        isOwner = true;
                    }


                    float potentielScoreAjusted = 0;                    
                    if ( region.m_AttackPotentielScore.ContainsKey(player))
                    {
                        potentielScoreAjusted = region.m_AttackPotentielScore[player];
                    }

                    // The value at stake in the region. Example: ScoreOnboard 6, PotentielScore 4
                    // and an attack potential of 20 give 6 + 4 + 20/10 = 12.
                    float scoreRatio = region.ScoreOnboard + region.PotentielScore + ( potentielScoreAjusted /10 );
                    // An owner who stops winning loses the region's value, and a non-owner who
                    // becomes a winner gains it. Owners who keep winning and non-owners who keep
                    // losing are unchanged.
                    if (winners.Contains(player) == false)
                    {
                        if (isOwner)
                        {
                            m_ScoreAjustement[player] = m_ScoreAjustement[player] - scoreRatio;
                        }

                    }
                    else
                    {
                        if (!isOwner) 
                        {                            
                                m_ScoreAjustement[player] = m_ScoreAjustement[player] + scoreRatio;
                        }
                    }

                }
                FastPoolUtil.Put(regionPlayers, false);

                // Meeples missing from aliveMeeple are the eaten ones. Each costs its owner a
                // fixed amount: Builder 10, BigFollower 2, Abbot, Follower and Pig 1, any other
                // type 0.
                foreach ( var meeple in region._Meeples )
                {
                    if(aliveMeeple.Contains(meeple))
                    {
                        continue;
                    }
                    float value = 0;
                    switch (meeple.MeepleType)
                    {                            
                        case EMeepleType.Abbot: value = 1; break;
                        case EMeepleType.BigFollower: value = 2; break;
                        case EMeepleType.Builder: value = 10; break;
                        case EMeepleType.Follower: value = 1; break;
                        case EMeepleType.Pig: value = 1; break;                                                                                
                    }

                    m_ScoreAjustement[ meeple.Owner ] = m_ScoreAjustement[meeple.Owner ] - value ;
                }                              
            }
            // Pooled containers go back only after every region has been processed, because the
            // loop reuses them.
            FastPoolUtil.Put(aliveMeeple, false);
            FastPoolUtil.Put(playerScore, false);
            FastPoolUtil.Put(potentielPlayerScore, false);
            FastPoolUtil.Put(winners, false);
        }

        


    }
    
}
