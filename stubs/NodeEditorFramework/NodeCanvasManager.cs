// Stand-in for the node-graph editor framework: the list of canvas types offered by the editor.
using System;
using System.Reflection;
using NodeEditorFramework.Utilities;
using UnityEngine;

namespace NodeEditorFramework
{
    public static class NodeCanvasManager
    {
        /// <summary>
        /// Adds one item per canvas type marked with NodeCanvasType; choosing it calls
        /// newNodeCanvas with that type.
        /// </summary>
        public static void FillCanvasTypeMenu(ref GenericMenu menu, Action<Type> newNodeCanvas, string path = "")
        {
            foreach (Assembly lAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] lTypes;
                try
                {
                    lTypes = lAssembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    lTypes = Array.FindAll(e.Types, t => t != null);
                }
                foreach (Type lType in lTypes)
                {
                    if (lType.IsAbstract || !typeof(NodeCanvas).IsAssignableFrom(lType))
                    {
                        continue;
                    }
                    NodeCanvasTypeAttribute lAttribute = lType.GetCustomAttribute<NodeCanvasTypeAttribute>();
                    if (lAttribute == null)
                    {
                        continue;
                    }
                    menu.AddItem(new GUIContent(path + lAttribute.Name), false, userData => newNodeCanvas((Type)userData), lType);
                }
            }
        }
    }
}
