using allalor.localization.driver;
using UnityEngine;

namespace allalor.localization
{
    /// <summary>
    /// Base of the components that show the text of one localisation key and set it again when
    /// the language changes.
    /// </summary>
    public abstract class LocalizationComponentBase : MonoBehaviour
    {
        protected abstract string Text { get; }

        protected abstract string SectionName { get; }

        protected abstract void SetText(string text);

        protected ILocalizationDriver Driver
        {
            get { return LorvaTor.Localization.LocalizationInterface.Driver; }
        }

        protected virtual void OnEnable()
        {
            LorvaTor.Localization.LocalizationInterface.LanguageChanged += Refresh;
            Refresh();
        }

        protected virtual void OnDisable()
        {
            LorvaTor.Localization.LocalizationInterface.LanguageChanged -= Refresh;
        }

        public void Refresh()
        {
            SetText(Text);
        }
    }
}
