/*
 * Abstract serializable base type with no members, for game configuration data.
 */
using System;

[Serializable]
public abstract class GameConfigurationData
{
}
