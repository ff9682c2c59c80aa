namespace RentaBex.Common.Plugin.Utils
{
    /// <summary>Events shared by state machines built on StateMachineLite.</summary>
    public enum TRANSITION_GENERIC
    {
        SUCCEED,
        FAIL,
        CANCEL,
        PROCEED,
        SKIP,
        FINISH,
        GO_NEXT,
    }
}
