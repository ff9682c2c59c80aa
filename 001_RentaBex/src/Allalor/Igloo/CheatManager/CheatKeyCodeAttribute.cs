/*
 * Cheat attribute that adds the final key of a shortcut. Its constructor sets the sort order
 * itself instead of through the Order property, and always leaves Validation false and
 * DefaultParams null.
 */
using System;
using UnityEngine;

namespace Allalor.Igloo.CheatManager
{
    /// <summary>
    /// A cheat also run by the shortcut CheatManager.m_FirstKey + m_SecondKey + Key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
    public class CheatKeyCodeAttribute : CheatAttribute
    {
        public CheatKeyCodeAttribute(string aCategory, string aTitle, KeyCode aKey, int aOrder = 0)
            : base(aCategory, aTitle)
        {
            key = aKey;
            order = aOrder;
        }

        public KeyCode Key
        {
            get { return key; }
        }

        protected KeyCode key;
    }
}
