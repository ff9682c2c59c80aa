namespace Allalor.Igloo.CheatManager.Unity
{
    /// <summary>
    /// Component menu paths of the cheat tools.
    /// </summary>
    public static class MenuTree
    {
        public const string ADD_COMPONENT_MENU_IGLOO = "Igloo/";
        public const string ADD_COMPONENT_MENU_IGLOOCHEAT = ADD_COMPONENT_MENU_IGLOO + "Cheat/";
    }
}
