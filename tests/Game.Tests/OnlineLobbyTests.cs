/*
 * Checks the program's online lobby against the test server: both players listed on each side,
 * chat going both ways, a lobby left for a local game no longer taking chat, and the online count
 * shown on the game list after logging in. The other player is either a raw ServerConnection,
 * pumped with Update in each ServerHost.Until poll, or a second running program. Each test starts
 * the server and makes two fresh accounts first.
 */
using System.Collections.Generic;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Network;
using Xunit;

public class OnlineLobbyTests
{
    [Fact]
    public void LogInListsBothPlayersInTheLobbyAndChatGoesBothWays()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vOther = ServerHost.NewAccount("secret2");
        using (GameHost vGame = GameHost.Start())
        {
            List<string> vOtherChat = new List<string>();
            Assert.True(ServerHost.EnterLobby(vGame, vMe, "secret1"));

            // The other side's chat handler records "sender: text", so the program's message is
            // expected as its account name, a colon and then the text.
            ServerConnection vClient = ServerHost.Connect(vOther, c => c.ClientChatEvent += r => vOtherChat.Add(r.sender.name + ": " + r.text));
            OnlineLobby vLobby = AsmodeeManager2.Instance.OnlineLobbyWorkflow.Lobby;
            // Chat is sent only once both accounts are listed in the lobby the program shows.
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vLobby.Players.Exists(p => p.Name == vOther) && vLobby.Players.Exists(p => p.Name == vMe); }));

            vClient.MultiCastChatRequest("hello from " + vOther);
            vLobby.SendChatMessage("hello from " + vMe);
            // Both messages must arrive: the raw client's in the program's lobby chat, and the
            // program's in the raw client's list.
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vLobby.Chat.Messages.Exists(m => m.text == "hello from " + vOther) && vOtherChat.Contains(vMe + ": hello from " + vMe); }));
            vClient.Disconnect(true);
        }
    }

    /// <summary>
    /// A local game leaves the lobby and the menu after it enters it again: the lobby left is done
    /// with, so a chat message reaches the lobby's chat once.
    /// </summary>
    [Fact]
    public void ALobbyLeftForALocalGameNoLongerTakesTheChat()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vOther = ServerHost.NewAccount("secret2");
        using (GameHost vGame = GameHost.Start())
        {
            Assert.True(ServerHost.EnterLobby(vGame, vMe, "secret1"));
            // A reference to the first lobby is kept so that the lobby entered after the local
            // game can be told apart from it.
            OnlineLobby vLeft = AsmodeeManager2.Instance.OnlineLobbyWorkflow.Lobby;
            // The program goes back to the main menu, starts a local game against the AI, then
            // leaves it from the pause menu and confirms the popup.
            vGame.Run("call GameListScreen.OnBackClick");
            PersonTurnTests.StartPersonAgainstAI(vGame);
            foreach (string vCommand in new[] { "call HUDScreen.GameMenu", "call PauseScreen.OnLeaveGameBtnPressed", "click GenericPopup/Btn_Confirm" })
            {
                vGame.Run(vCommand);
            }
            // The lobby must be replaced by a new object, not the old one coming back.
            Assert.True(ServerHost.Until(vGame, () => AsmodeeManager2.Instance.OnlineLobbyWorkflow.Lobby != null && AsmodeeManager2.Instance.OnlineLobbyWorkflow.Lobby != vLeft));

            int vReceived = 0;
            // Counts only "hi" messages raised through the global lobby chat event, so one message
            // delivered twice would show as 2.
            MonoSingleton<GenericEventManager>.Instance.AddListener<OnlineChat.OnGameChatMessageData>(EGlobalEvent.OnLobbyChatMessage, m => vReceived += m.entry.text == "hi" ? 1 : 0);
            ServerConnection vClient = ServerHost.Connect(vOther);
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return AsmodeeManager2.Instance.OnlineLobbyWorkflow.Lobby.Players.Exists(p => p.Name == vOther); }));
            vClient.MultiCastChatRequest("hi");
            // This poll can only succeed on a second delivery, so its result is ignored. Running
            // out is expected, and it gives a duplicate time to arrive.
            ServerHost.Until(vGame, () => { vClient.Update(); return vReceived > 1; }, 2);
            Assert.Equal(1, vReceived);
            vClient.Disconnect(true);
        }
    }

    /// <summary>
    /// The second program is logged in; the program logs in from the main menu's online button and
    /// the game list it opens starts without an error and shows how many players are online.
    /// </summary>
    [Fact]
    public void TheGameListOpenedByTheLogInStartsAndShowsThePlayersOnline()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vOther = ServerHost.NewAccount("secret2");
        using (GameHost vGame = GameHost.Start())
        using (SecondProgram vSecond = new SecondProgram())
        {
            // The second program logs in first, so the online count below includes at least both
            // accounts.
            Assert.True(vSecond.LogIn(vGame, vOther, "secret2"));
            // Error output is captured while the lobby is entered and during a half-second wait,
            // so an exception printed while the game list starts fails the test.
            System.IO.TextWriter vConsole = System.Console.Error;
            System.IO.StringWriter vPrinted = new System.IO.StringWriter();
            System.Console.SetError(vPrinted);
            try
            {
                Assert.True(ServerHost.EnterLobby(vGame, vMe, "secret1"));
                vGame.Run("wait 0.5");
            }
            finally
            {
                // Restoring the writer in finally sends later output back to the original writer,
                // even when an assertion above throws.
                System.Console.SetError(vConsole);
            }
            Assert.DoesNotContain("Exception", vPrinted.ToString());
            int vOnline = AsmodeeManager2.Instance.OnlineServerInfo.ConnectedPlayersCount;
            Assert.True(vOnline >= 2);
            // The label must show the server's exact count, in the "path: text" form that the show
            // command answers with.
            Assert.Equal("show GameListScreen/m_PlayerCount: " + vOnline, vGame.Run("show GameListScreen/m_PlayerCount"));
        }
    }
}
