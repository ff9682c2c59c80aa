using allalor.screenmanager;

/// <summary>
/// Banner of the main menu that presents one expansion at a time.
/// </summary>
public class NewDLCScreen : BaseScreen
{
    public AutoLocalizationTMP m_ExpansionName;

    public EGameVersion SelectedExpansion { get; private set; }

    public void SelectExpansion(EGameVersion aExpansion)
    {
        SelectedExpansion = aExpansion;
        StoreItem vItem = MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItem(aExpansion);
        if (m_ExpansionName != null && vItem != null)
        {
            m_ExpansionName.SetNewKey(vItem.TitleKey, ELocalizationSections.ESections.UI_HUD);
        }
    }
}
