using System.Text.RegularExpressions;

/// <summary>What the register form accepts before sending an account to the account service.</summary>
public static class StringUtil
{
    private static readonly Regex s_Login = new Regex(@"^[A-Za-z0-9_\-\.]{4,20}$");
    private static readonly Regex s_Mail = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    /// <summary>4 to 20 letters, digits, '_', '-' or '.'.</summary>
    public static bool IsValidLogin(string aLogin)
    {
        return !string.IsNullOrEmpty(aLogin) && s_Login.IsMatch(aLogin);
    }

    public static bool IsValidMail(string aMail)
    {
        return !string.IsNullOrEmpty(aMail) && s_Mail.IsMatch(aMail);
    }

    /// <summary>At least 6 characters, none of them white space.</summary>
    public static bool IsValidPassword(string aPassword)
    {
        if (string.IsNullOrEmpty(aPassword) || aPassword.Length < 6)
        {
            return false;
        }
        foreach (char c in aPassword)
        {
            if (char.IsWhiteSpace(c))
            {
                return false;
            }
        }
        return true;
    }
}
