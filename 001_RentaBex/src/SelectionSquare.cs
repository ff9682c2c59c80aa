using UnityEngine;

/// <summary>
/// A clickable square on the board that marks a position where the current tile can go. It is
/// named after that position ("Spot x,y").
/// </summary>
public class SelectionSquare : MonoBehaviour
{
    private BoardPosition m_Position;

    public BoardPosition Position
    {
        get { return m_Position; }
        set
        {
            m_Position = value;
            if (value != null)
            {
                name = "Spot " + value.x + "," + value.y;
            }
        }
    }
}
