/// <summary>
/// Neutral data shared with the online profile. Color indexes the six player colours
/// (GameManager.m_PlayerColor); RED is the default favourite colour of a new profile.
/// </summary>
public static class NeutralsDTO
{
    public enum Color
    {
        RED = 0,
        BLUE = 1,
        GREEN = 2,
        YELLOW = 3,
        BLACK = 4,
        GREY = 5,
    }
}
