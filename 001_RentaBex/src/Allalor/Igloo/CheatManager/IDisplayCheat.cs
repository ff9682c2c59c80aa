using System.Collections.Generic;

namespace Allalor.Igloo.CheatManager
{
    /// <summary>
    /// The component of the cheat screen that lists the cheats CheatManager found.
    /// </summary>
    public interface IDisplayCheat
    {
        void SetCategories(List<CheatManager.CategoryCheat> aCategories);

        void SetContent(List<CheatManager.MethodCheat> aMethods);

        void ShowContent();

        void HideContent();
    }
}
