/*
 * Cheat commands that each build a text game state and save it as a new save game. GetInitialState
 * produces newline-terminated header lines: version, two color picks, game start and first turn.
 * Each cheat appends zero or more action lines before saving the result.
 */
using Allalor.Igloo.CheatManager;
using System.Collections.Generic;
using UnityEngine;

public class Cheats_SaveGame
{
    [Cheat("SaveGame", "Create SaveGame with missing data")]
    public static void MissingData()
    {
        string initialState = GetInitialState();

        // The state goes into whatever CurrentSaveGame holds after CreateSaveGame returns, so
        // these two calls keep this order.
        MonoSingleton<IglooSaveGameManager>.Instance.CreateSaveGame(2, "Cheat Game with missing data");
        MonoSingleton<IglooSaveGameManager>.Instance.SaveGame(MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame, initialState,true);
    }

    [Cheat("SaveGame", "Create SaveGame finished with PlaceTile")]
    public static void MissingPlaceTileData()
    {
        string initialState = GetInitialState();
        // The header already ends in a newline, so this action sits on its own line; with no
        // trailing newline it is the final entry.
        initialState += "PlaceTile(0,0,0,-1,0)";

        MonoSingleton<IglooSaveGameManager>.Instance.CreateSaveGame(2, "Cheat Game finished with PlaceTile");
        MonoSingleton<IglooSaveGameManager>.Instance.SaveGame(MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame, initialState,true);
    }

    [Cheat("SaveGame", "Create SaveGame finished with PlaceMeeple")]
    public static void MissingPlaceMeepleData()
    {
        string initialState = GetInitialState();
        initialState += "PlaceTile(0,0,0,-1,0)\n";
        initialState += "NextPlayer(1,0)\n";
        initialState += "PlaceTile(1,1,0,1,1)\n";
        // The last action has no newline, so the state ends on this meeple placement after two
        // tile placements and a turn change.
        initialState += "PlaceMeeple(1,1,1,0,1)";

        MonoSingleton<IglooSaveGameManager>.Instance.CreateSaveGame(2, "Cheat Game finished with PlaceMeeple");
        MonoSingleton<IglooSaveGameManager>.Instance.SaveGame(MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame, initialState, true);
    }

    private static string GetInitialState()
    {
        MaskFlag flags = new MaskFlag();
        flags.AddFlag(0);

        // Pipe-separated tile identifiers, placed between braces as the fourth StartGame argument.
        string deck = "1046|1005|1022|1062|1033|1049|1001|1008|1041|1029|1043|1023|1067|1048|1016|1058|1027|1047|1034|1007|1024|1044|1018|1061|1000|1055|1071|1017|1069|1020|1003|1054|1011|1019|1065|1035|1031|1059|1015|1014|1063|1021|1038|1036|1056|1004|1010|1002|1013|1068|1066|1070|1028|1037|1040|1039|1060|1009|1064|1032|1051|1045|1026|1012|1025|1030|1053|1050|1042|1006|1057|1052";
        int playerTurn = 1;
        int aiColor = 0;
        int aiGwId = 0;
        string playerName = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_LEADERBOARD_COLUMN_PLAYER_LABEL");
        string aiName = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_MATCHMAKING_LOBBY_AIEASYNEW");
        // Without an online account, the player keeps the localized label and aiGwId stays 0; with
        // one, the connected player's name and w_w_w_id replace them.
        if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != null)
        {
            playerName = MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.name;
            aiGwId = MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id;
        }
        // Doubled braces become literal braces, so with no account this yields Version(0),
        // PickColor(0,1), PickColor(1,0),
        // StartGame(0,1,2,{deck},{0|1},{0|1},{1|2},{0|1},{player|ai}) and NextPlayer(0,1), one per
        // line.
        string initialState = string.Format("Version({0})\nPickColor({1},{2})\nPickColor({3},{4})\n" +
            "StartGame({5},{6},{7},{{{8}}},{{0|1}},{{{9}|1}},{{1|{10}}},{{0|1}},{{{11}|{12}}})\n" +
            "NextPlayer({13},{14})\n",
            0,
            aiColor, 1, playerTurn, 0,
            0, 1, 2, deck, aiGwId, 2, playerName, aiName,
            aiColor, playerTurn);

        return initialState;
    }

    /// <summary>
    /// this is just a helper function to be able to easily print a list of an int array to the console
    /// it is not efficient at all
    /// </summary>
    private static string ListToString(List<int> aList)
    {
        // Puts a pipe between values and none at the end: [3,7] gives "3|7", and an empty list
        // gives an empty string.
        string result = string.Empty;

        for (int i = 0; i < aList.Count; i++)
        {
            result += aList[i].ToString();
            if (i < aList.Count - 1)
            {
                result += "|";
            }
        }

        return result;
    }
}
