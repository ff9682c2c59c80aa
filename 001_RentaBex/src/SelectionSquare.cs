using UnityEngine;

/// <summary>
/// A clickable square on the board that marks a position where the current tile can go.
/// </summary>
public class SelectionSquare : MonoBehaviour
{
    public BoardPosition Position { get; set; }
}
