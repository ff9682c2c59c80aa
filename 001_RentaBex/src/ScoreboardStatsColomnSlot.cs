/*
 * Maps one scoreboard stats column to its score type, text id and icons.
 */
using UnityEngine;

[System.Serializable]
public class ScoreboardStatsColomnSlot
{
    public EScoreType m_ScroreType;
    public string m_TextId;
	public Sprite m_ClassicIcon;
	public Sprite m_WinterIcon;
}
