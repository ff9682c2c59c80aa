/// <summary>
/// Returns a language's FullCode, read from its LanguageAttribute through GetAttributeExt.
/// </summary>
public static class ELanguageExtensions
{
    public static string ToFullCode(this ELanguage aValue)
    {
        LanguageAttribute attribute = aValue.GetAttributeExt<LanguageAttribute>();

        return attribute.FullCode;
    }
}
