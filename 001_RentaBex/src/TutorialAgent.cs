/// <summary>
/// The scripted opponent of the tutorials: it plays the moves the tutorial prescribes for its
/// turns instead of choosing them.
/// </summary>
public class TutorialAgent : CarcAgent
{
    public TutorialAgent() : base(EPlayerType.Tutorial)
    {
    }

    public override void EnterPlaceTile()
    {
        base.EnterPlaceTile();
        throw new System.NotImplementedException();
    }
}
