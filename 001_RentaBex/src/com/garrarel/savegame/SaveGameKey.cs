/*
 * String constants that name stored values: settings, local boxset values, lifetime statistics and
 * local player choices. Each constant's value is the same text as its own name.
 */
using UnityEngine;




namespace com.garrarel.savegame
{
	/// <summary>
	/// Holds only public string constants and no instance state.
	/// </summary>
	public class SaveGameKey
	{
        // Settings
        public const string MUSIC_VOLUME = "MUSIC_VOLUME";
        public const string SFX_VOLUME = "SFX_VOLUME";
        public const string LANGUAGE = "LANGUAGE";
        public const string NOTIF = "NOTIF";

        // Local Boxset Value
        public const string SPEEDUPANIM = "SPEEDUPANIM";
        public const string GAMEWON = "GAMEWON";

        // Local Lifetime Stat.
        public const string LIFETIMEPTS = "LIFETIMEPTS";
        public const string TOTALROADS = "TOTALROADS";
        public const string TOTALCASTLE = "TOTALCASTLE";
        public const string TOTALABBEYS = "TOTALABBEYS";

        // Local Variable
        public const string FAVORITECOLOR = "FAVORITECOLOR";
        public const string OFFLINEPLAYERNAME = "OFFLINEPLAYERNAME";
    }
}
