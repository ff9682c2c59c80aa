using UnityEngine;

/// <summary>
/// Places a tile effect just above its tile: higher in bird view, where the camera looks straight
/// down, so the effect is not hidden in the tile.
/// </summary>
public class TileFXPositionHelper : MonoBehaviour
{
    public float m_HeightInBirdView = 0.5f;
    public float m_Height = 0.1f;

    public void UpdateTileFXPosition(bool aIsBirdView)
    {
        transform.localPosition = Vector3.up * (aIsBirdView ? m_HeightInBirdView : m_Height);
    }
}
