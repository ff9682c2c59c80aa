/*
 * Classifies game versions: every version other than Classic and Gingerbread is a store item, and
 * only Classic is the base game.
 */
using UnityEngine;

public static class GameVersionHelper
{
    public static bool IsStoreItem( EGameVersion gameVersion)
    {
        return gameVersion != EGameVersion.Classic && gameVersion != EGameVersion.Gingerbread;
    }

    public static bool IsBaseGame( EGameVersion gameVersion )
    {
        return gameVersion == EGameVersion.Classic;
    }
}
