/*
 * Wraps GUILayout begin and end pairs in disposable scopes: Horizontal and Vertical begin a group
 * at once and return a Scope holding the matching end call, so each group closes when its using
 * block ends.
 */
using System;
using UnityEngine;

namespace Allalor.Igloo.CheatManager.GUI
{
    /// <summary>
    /// GUILayout groups as IDisposable scopes: `using (AllalorGUILayout.Horizontal()) { ... }`
    /// begins the group and ends it when the block closes.
    /// </summary>
    public static class AllalorGUILayout
    {
        public static IDisposable Horizontal()
        {
            GUILayout.BeginHorizontal();
            return new Scope(GUILayout.EndHorizontal);
        }

        public static IDisposable Vertical()
        {
            GUILayout.BeginVertical();
            return new Scope(GUILayout.EndVertical);
        }

        private sealed class Scope : IDisposable
        {
            private Action m_OnEnd;

            public Scope(Action aOnEnd)
            {
                m_OnEnd = aOnEnd;
            }

            public void Dispose()
            {
                if (m_OnEnd != null)
                {
                    m_OnEnd();
                    // Clearing the action makes a second Dispose do nothing, so a group is never
                    // ended twice.
                    m_OnEnd = null;
                }
            }
        }
    }
}
