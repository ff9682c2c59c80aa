using System;
using UnityEngine;

/// <summary>
/// Gives a language value its culture code (e.g. "de-DE") and the matching system language.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class LanguageAttribute : Attribute
{
    public string FullCode { get; private set; }
    public SystemLanguage SystemLanguage { get; private set; }

    public LanguageAttribute(string aFullCode, SystemLanguage aSystemLanguage)
    {
        FullCode = aFullCode;
        SystemLanguage = aSystemLanguage;
    }
}
