/*
 * Drives the game's account screens against a server started by ServerHost, using text commands
 * given to GameHost.Run (call a method, set a field, click a button, show a text) and the list of
 * screens shown. Each test starts the server, creates its accounts there, then starts a game and
 * waits on it with ServerHost.Until. One test registers a taken name and then a free one. The
 * other logs in with a wrong and then the right password, then logs out, checking the tokens
 * RestAPI holds and the one PlayerPrefs keeps.
 */
using RentaBex.Common.Plugin.Network;
using UnityEngine;
using Xunit;

public class AccountTests
{
    private const string PASSWORD = "Secret123";

    [Fact]
    public void RegisterCreatesTheAccountAndATakenNameIsRefused()
    {
        ServerHost.Start();
        string vTaken = ServerHost.NewAccount(PASSWORD);
        // The trailing n makes this name differ from the account NewAccount just created, and the
        // test expects the server to accept it as new.
        string vNew = ServerHost.NewAccount(PASSWORD) + "n";
        using (GameHost vGame = GameHost.Start())
        {
            // The result is not asserted here; the test goes on whether or not connectivity was
            // seen.
            ServerHost.Until(vGame, () => MonoSingleton<ConnectivityManager>.Instance.HasConnectivity);
            vGame.Run("call MainMenuScreen.OnProfileClick");
            vGame.Run("call LoginPopup.OnRegisterClick");

            Register(vGame, vTaken);
            // The taken name is refused with a GenericPopup over the still open RegisterPopup. The
            // confirm click below dismisses it, so Register can fill the same form again.
            Assert.True(ServerHost.Until(vGame, () => vGame.Screens().StartsWith("screens: GenericPopup, RegisterPopup")));
            Assert.Equal("show GenericPopup/m_ContentText: This user name is already taken.", vGame.Run("show GenericPopup/m_ContentText"));
            vGame.Run("click GenericPopup/Btn_Confirm");

            Register(vGame, vNew);
            Assert.True(ServerHost.Until(vGame, () => vGame.Run("show GenericPopup/m_ContentText").EndsWith("Your account is ready. Welcome!")));
            // The server stored the e-mail Register typed, which is the login followed by
            // @example.org.
            Assert.Equal(vNew + "@example.org", ServerHost.Account(vNew).Email);

            // Logged in, the profile shows; the new account's first cloud answer may come before its data is uploaded.
            string vException = null;
            // Keeps the text of the last message logged as an exception; messages of other log
            // types leave it unchanged.
            Application.LogCallback vOnLog = (aText, aStack, aType) => vException = aType == LogType.Exception ? aText : vException;
            Application.logMessageReceived += vOnLog;
            vGame.Run("click GenericPopup/Btn_Confirm");
            Assert.True(ServerHost.Until(vGame, () => vGame.Screens().StartsWith("screens: ProfileScreen")));
            // Not asserted: this only gives a late exception a short time to be logged, with the
            // third argument bounding the wait, and a false result is the expected case.
            ServerHost.Until(vGame, () => vException != null, 2);
            // The handler is removed before the assertion, so a failing assertion does not leave
            // it attached to the static event.
            Application.logMessageReceived -= vOnLog;
            Assert.Null(vException);
            Assert.Equal("show ProfileScreen/m_TotalGameText: 0", vGame.Run("show ProfileScreen/m_TotalGameText"));
        }
    }

    [Fact]
    public void LogInKeepsTheTokensAWrongPasswordIsRefusedAndLogOutDropsThem()
    {
        ServerHost.Start();
        string vLogin = ServerHost.NewAccount(PASSWORD);
        using (GameHost vGame = GameHost.Start())
        {
            // The wrong password is refused while the LoginPopup stays open, so the right password
            // can be set in it once the error popup is dismissed.
            ServerHost.LogIn(vGame, vLogin, "Wrong123");
            Assert.True(ServerHost.Until(vGame, () => vGame.Run("show GenericPopup/m_ContentText").EndsWith("Wrong user name or password.")));
            Assert.False(RestAPIManager.RestAPI.HasPrivateAccessToken);
            vGame.Run("click GenericPopup/Btn_Confirm");

            vGame.Run("set LoginPopup/Input_Password " + PASSWORD);
            vGame.Run("call LoginPopup.OnOkClick");
            Assert.True(ServerHost.Until(vGame, () => vGame.Screens().StartsWith("screens: ProfileScreen")));
            Assert.Equal(vLogin, RestAPIManager.RestAPI.AuthenticatedUserName);
            Assert.True(RestAPIManager.RestAPI.CheckHasValidAuthTokenForUserName(vLogin));

            vGame.Run("call ProfileScreen.OnLoginLogoutClick");
            vGame.Run("click GenericPopup/Btn_Confirm");
            Assert.True(ServerHost.Until(vGame, () => vGame.Screens().StartsWith("screens: MainMenuScreen")));
            Assert.False(RestAPIManager.RestAPI.HasPrivateAccessToken);
            // Logging out clears the saved token from PlayerPrefs as well, not only from RestAPI.
            Assert.False(PlayerPrefs.HasKey(RestAPI.AUTH_TOKEN_USER_PLAYER_PREFS));
        }
    }

    /// <summary>
    /// Fills RegisterPopup and checks that the confirm button is blocked while the two passwords
    /// differ. It then makes them match and clicks the button.
    /// </summary>
    private static void Register(GameHost aGame, string aLogin)
    {
        aGame.Run("set RegisterPopup/m_InputName " + aLogin);
        aGame.Run("set RegisterPopup/m_InputMail " + aLogin + "@example.org");
        aGame.Run("set RegisterPopup/m_InputPassword " + PASSWORD);
        aGame.Run("set RegisterPopup/m_InputConfirmPassword " + PASSWORD + "x");
        // With the confirmation differing by a trailing x, the button is inactive or not
        // interactable, so the click is refused with this message.
        Assert.Equal("not active or not interactable: RegisterPopup/Btn_Confirm", aGame.Run("click RegisterPopup/Btn_Confirm"));
        aGame.Run("set RegisterPopup/m_InputConfirmPassword " + PASSWORD);
        Assert.Equal("clicked RegisterPopup/Btn_Confirm", aGame.Run("click RegisterPopup/Btn_Confirm"));
    }
}
