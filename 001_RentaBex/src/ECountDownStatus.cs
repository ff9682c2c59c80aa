/// <summary>Steps of the countdown animation, as its animation events number them.</summary>
public enum ECountDownStatus
{
    GO = 0,
    ONE = 1,
    TWO = 2,
    THREE = 3,
}
