/*
 * Drives invitations to private games between the program and accounts on the test server, using
 * either a raw ServerConnection that acts as the friend or a second running copy of the program.
 * Each test starts the server, makes fresh accounts and enters the lobby. It then alternates
 * program commands with ServerHost.Until polls. Every poll also pumps each raw connection with
 * Update, or runs a short wait on the second program, so both sides keep going while the program
 * is polled. Event handlers collect what the other side hears into local lists or counters, which
 * the assertions read afterwards.
 */
using System.Collections.Generic;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Network;
using RentaBex.PlayReal.Plugin.Domain.GameState;
using Xunit;

public class OnlineInvitationTests
{
    /// <summary>A friend invites the players to a private game of them all, the way the program's own invitation workflow does.</summary>
    private static void Invite(ServerConnection aFriend, params int[] aInvitedIds)
    {
        // The configuration data names one game version and no events, and it is serialized into
        // the configuration's data bytes on the next line.
        CarcGameConfigurationData vData = new CarcGameConfigurationData { GameVersions = 1, Events = new List<IEvent>() };
        // The seat count is the inviter plus every invitee, used for both the minimum and the
        // maximum: one invitee gives min_players = max_players = 2, and two invitees give 3.
        GameConfiguration vConfiguration = new GameConfiguration { name = "invitation", min_players = aInvitedIds.Length + 1, max_players = aInvitedIds.Length + 1, first_player = 1, @private = true, data = ByteConverter.ObjectToByteArray(vData) };
        // The invited ids are account ids from ServerHost.Account, copied into a new list for the
        // call.
        aFriend.CreateInvitationGame(vConfiguration, new List<int>(aInvitedIds));
    }

    [Fact]
    public void AFriendsInvitationIsDeclinedThenTheNextIsAccepted()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vFriend = ServerHost.NewAccount("secret2");
        using (GameHost vGame = GameHost.Start())
        {
            Assert.True(ServerHost.EnterLobby(vGame, vMe, "secret1"));
            List<string> vAnswers = new List<string>();
            // The handler stores each answer's accept flag as text, so a decline is recorded as
            // "False" and an acceptance as "True". The list's count tells how many answers have
            // arrived so far.
            ServerConnection vClient = ServerHost.Connect(vFriend, c => c.InvitationAnsweredEvent += r => vAnswers.Add(r.accept + ""));
            // The invitation is sent only once the friend shows up in the program's lobby list.
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return AsmodeeManager2.Instance.OnlineLobbyWorkflow.Lobby.Players.Exists(p => p.Name == vFriend); }));

            Invite(vClient, ServerHost.Account(vMe).Id);
            // Receiving the invitation must open InvitePopup on the program.
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vGame.Run("screens").StartsWith("screens: InvitePopup"); }));
            // Cancel declines. The friend must then see exactly one answer, and that answer must
            // be false.
            vGame.Run("call InvitePopup.OnCancelClick");
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vAnswers.Count == 1; }));
            Assert.Equal("False", vAnswers[0]);
            // After declining, the program is back on the game list and no other screen is open.
            Assert.Equal("screens: GameListScreen, BackGround", vGame.Run("screens"));

            // A second invitation to the same account must open the popup again, even though the
            // first one was declined.
            Invite(vClient, ServerHost.Account(vMe).Id);
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vGame.Run("screens").StartsWith("screens: InvitePopup"); }));
            vGame.Run("call InvitePopup.OnOkClick");
            // Accepting both answers the friend and puts the program into a private room, and the
            // poll waits for both to happen.
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vAnswers.Count == 2 && AsmodeeManager2.Instance.IsInPrivateRoom; }));
            Assert.Equal("True", vAnswers[1]);
            vClient.Disconnect(true);
        }
    }

    /// <summary>
    /// Invited with another player to a game of three, the player accepts; the room of the
    /// invitation is replaced by the room joined, so the other's accept fills the room once.
    /// </summary>
    [Fact]
    public void AnInvitationOfThreeIsFullOnceTheOtherAcceptsToo()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vFriend = ServerHost.NewAccount("secret2"), vThird = ServerHost.NewAccount("secret3");
        using (GameHost vGame = GameHost.Start())
        {
            Assert.True(ServerHost.EnterLobby(vGame, vMe, "secret1"));
            ServerConnection vClient = ServerHost.Connect(vFriend), vThirdClient = ServerHost.Connect(vThird);
            // Both raw connections are pumped in every poll. The invitation waits until both
            // accounts are listed in the program's lobby.
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); vThirdClient.Update(); return AsmodeeManager2.Instance.OnlineLobbyWorkflow.Lobby.Players.FindAll(p => p.Name == vFriend || p.Name == vThird).Count == 2; }));
            int vFull = 0;
            // Counts each OnMatchMakingLobbyFull event the program raises, so a room reported full
            // twice would show up as 2.
            MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnMatchMakingLobbyFull, () => vFull++);

            // With two invitees the game has three seats: the friend, the program's account and
            // the third account.
            Invite(vClient, ServerHost.Account(vMe).Id, ServerHost.Account(vThird).Id);
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); vThirdClient.Update(); return vGame.Run("screens").StartsWith("screens: InvitePopup"); }));
            vGame.Run("call InvitePopup.OnOkClick");
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); vThirdClient.Update(); return AsmodeeManager2.Instance.IsInPrivateRoom; }));
            // The third account accepts the game whose id the program's invitation workflow holds
            // after the program's own accept.
            vThirdClient.AcceptInvitation(AsmodeeManager2.Instance.OnlineInvitationWorkflow.GameRoom.GameDetails.game_id);
            // This poll can only succeed on a second full event, so its result is left unchecked.
            // Running out is the expected outcome, and it gives any duplicate event time to
            // arrive.
            ServerHost.Until(vGame, () => { vClient.Update(); vThirdClient.Update(); return vFull > 1; }, 3);
            Assert.Equal(1, vFull);
            vClient.Disconnect(true);
            vThirdClient.Disconnect(true);
        }
    }

    /// <summary>
    /// The program invites a friend, who runs the program too, to a private game of two: the friend
    /// is chosen for the second seat, accepts in the invitation popup and goes into the game, where
    /// the host's turn begins. The friend's turn then reaches the host's board. A first invitation,
    /// declined, is shown to the host as called off by that friend.
    /// </summary>
    [Fact]
    public void AFriendInvitedFromTheProgramAcceptsAndTheFriendsTurnReachesTheCreator()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vFriend = ServerHost.NewAccount("secret2");
        using (GameHost vGame = GameHost.Start())
        using (SecondProgram vSecond = new SecondProgram())
        {
            Assert.True(ServerHost.EnterLobby(vGame, vMe, "secret1"));
            Assert.True(vSecond.LogIn(vGame, vFriend, "secret2"));
            // The friend is added by account id. Game creation waits until the directory lists
            // exactly that one friend, because the player selection below picks friend 0.
            AsmodeeManager2.Instance.OnlineFriendDirectory.AddFriend(ServerHost.Account(vFriend).Id);
            Assert.True(ServerHost.Until(vGame, () => AsmodeeManager2.Instance.OnlineFriendDirectory.Friends.Count == 1));

            // Creates a private game from the game list: seat 1 is switched to a friend, friend 0
            // is chosen, and the remaining screens are passed with Next up to Go.
            string[] vCreate = { "call GameListScreen.OnCreateGameClick", "call CreateGamePopup.OnPrivateClick", "call PlayerSelectionScreen/m_PlayerSelection/m_PlayerScriptActive/1.OnChangePlayerClick", "call CreateGameTypeOfPlayerPopup.OnFriendClick 0", "call PlayerSelectionScreen.OnNextClick", "call ExpansionSelectionScreen.OnNextClick", "call GameplayOptionsScreen.OnNextClick", "call GameOverviewScreen.OnGoClick" };
            foreach (string vCommand in vCreate)
            {
                // The commands run in order, each on the screen the previous one opened.
                vGame.Run(vCommand);
            }
            // Declined first: the creator is told who declined, and OK leads back to the game list.
            Assert.True(ServerHost.Until(vGame, () => { vSecond.Run("wait 0.1"); return vSecond.Screens.StartsWith("screens: InvitePopup"); }));
            // The second program declines in its own popup.
            vSecond.Run("call InvitePopup.OnCancelClick");
            // The program then shows its own InvitePopup, whose title must name the friend who
            // declined.
            Assert.True(ServerHost.Until(vGame, () => vGame.Screens().StartsWith("screens: InvitePopup")));
            Assert.Contains(vFriend, vGame.Run("show InvitePopup/m_TitleText"));
            vGame.Run("call InvitePopup.OnOkClick");
            // Confirming that popup returns the program to the game list with no other screen
            // open.
            Assert.Equal("screens: GameListScreen, BackGround", vGame.Screens());

            // The same commands, run again from the game list, send a second invitation.
            foreach (string vCommand in vCreate)
            {
                vGame.Run(vCommand);
            }
            Assert.True(ServerHost.Until(vGame, () => { vSecond.Run("wait 0.1"); return vSecond.Screens.StartsWith("screens: InvitePopup"); }));
            vSecond.Run("call InvitePopup.OnOkClick");
            // Both programs must reach the board. The second program gets a short wait on every
            // poll so that it keeps running.
            Assert.True(ServerHost.Until(vGame, () => { vSecond.Run("wait 0.1"); return vGame.Screens().StartsWith("screens: HUDScreen") && vSecond.Screens.StartsWith("screens: HUDScreen"); }));
            // Game can still be null while the match is being set up, so it is checked before
            // GameStarted and MyTurn are read.
            Assert.True(ServerHost.Until(vGame, () => MonoSingleton<GameManager>.Instance.Game != null && MonoSingleton<GameManager>.Instance.Game.GameStarted && MonoSingleton<GameManager>.Instance.GameInfo.MyTurn));
            CarcGameInfo vInfo = MonoSingleton<GameManager>.Instance.GameInfo;
            Assert.Equal(2, vInfo.PlayersBySlotIndex.Count);

            // The host's turn is played only once the game flow is in the tile placement state.
            Assert.True(ServerHost.Until(vGame, () => MonoSingleton<GameManager>.Instance.Game.GameFlow.GetGameState() == GAMEFLOW_STATE.PLACETILE));
            OnlineMatchTests.PlayTurn(vGame);
            Assert.True(ServerHost.Until(vGame, () => !vInfo.MyTurn && vInfo.CurrentPlayer.Name == vFriend));
            // The board is taken before the friend plays, so the poll below reads the host's live
            // board.
            Board vBoard = MonoSingleton<GameManager>.Instance.Game.Board;
            BoardPosition vSpot = OnlineMatchTests.SecondPlaysATurn(vGame, vSecond);
            // SecondPlaysATurn returns the spot it tapped. The host then waits until its turn is
            // back and that spot holds a tile.
            Assert.True(ServerHost.Until(vGame, () => { vSecond.Run("wait 0.1"); return vInfo.MyTurn && vBoard.TileGrid.ContainsKey(vSpot); }));
            // Three tiles are expected: one on the board before any turn, plus one per player.
            // This matches the 1 + 2 per round count the match tests use.
            Assert.Equal(3, vBoard.PlayedTiles.Count);
        }
    }
}
