/*
 * Extension methods for Action and its generic forms with up to four arguments, so an event or
 * callback field can be fired in one call with no separate null test. A null delegate makes each
 * overload a no-op. The delegate is copied into the parameter before the test, so clearing the
 * field after the test cannot cause a null call.
 */
using System;

/// <summary>
/// Invokes a delegate only when it is not null.
/// </summary>
public static class ActionExtensions
{
    public static void SafeInvoke(this Action aAction)
    {
        if (aAction != null)
        {
            aAction();
        }
    }

    public static void SafeInvoke<T>(this Action<T> aAction, T aArg)
    {
        if (aAction != null)
        {
            aAction(aArg);
        }
    }

    public static void SafeInvoke<T1, T2>(this Action<T1, T2> aAction, T1 aArg1, T2 aArg2)
    {
        if (aAction != null)
        {
            aAction(aArg1, aArg2);
        }
    }

    public static void SafeInvoke<T1, T2, T3>(this Action<T1, T2, T3> aAction, T1 aArg1, T2 aArg2, T3 aArg3)
    {
        if (aAction != null)
        {
            aAction(aArg1, aArg2, aArg3);
        }
    }

    public static void SafeInvoke<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> aAction, T1 aArg1, T2 aArg2, T3 aArg3, T4 aArg4)
    {
        if (aAction != null)
        {
            aAction(aArg1, aArg2, aArg3, aArg4);
        }
    }
}
