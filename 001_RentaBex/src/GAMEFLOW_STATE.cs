
/// <summary>
/// The steps of a turn. GameFlow.StepDone moves to the next value, so PLACETILE to CHECKENDGAME
/// must stay consecutive and in this order; the states after them are only entered by SetState.
/// </summary>
public enum GAMEFLOW_STATE
{
    PLACETILE,
    ROTATETILE,
    PLACEMEEPLE,
    CONFIRMTURN,
    GIVEPOINT,
    CHECKSTARTDRAGONPHASE,
    CHECKENDGAME,
    WAITINGFOROTHERPLAYERS,
    GAMEOVER,
    AUTOPLACEDRAGON,
    MOVEDRAGON,
    GINGER_PLACEMENT,
}
