/*
 * Serializable game settings: expansion and option flag values, the private game creator id, and
 * the event list.
 */
using System.Collections.Generic;
using RentaBex.PlayReal.Plugin.Domain.GameState;

[System.Serializable]
[UnityEngine.Scripting.Preserve]
public class CarcGameConfigurationData : GameConfigurationData
{
    public int GameVersions;
    public int GameOptions;
    public int PrivateGameCreator;
    public List<IEvent> Events;
}
