// Stand-in for the node-graph editor framework: the registry of node types found in the loaded assemblies.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace NodeEditorFramework
{
    public static class NodeTypes
    {
        private static Dictionary<string, Node> s_Prototypes;

        /// <summary>
        /// One instance of every concrete node type, by GetID.
        /// </summary>
        public static Dictionary<string, Node> Prototypes
        {
            get
            {
                if (s_Prototypes == null)
                {
                    FetchNodeTypes();
                }
                return s_Prototypes;
            }
        }

        public static Node GetPrototype(string nodeID)
        {
            Node lNode;
            if (nodeID != null && Prototypes.TryGetValue(nodeID, out lNode))
            {
                return lNode;
            }
            return null;
        }

        public static void FetchNodeTypes()
        {
            s_Prototypes = new Dictionary<string, Node>();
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
                    // NodeAttribute is not read, so node types marked hide are registered too; the
                    // framework leaves hidden types out.
                    if (lType.IsAbstract || !typeof(Node).IsAssignableFrom(lType) || lType.GetConstructor(Type.EmptyTypes) == null)
                    {
                        continue;
                    }
                    Node lPrototype = (Node)Activator.CreateInstance(lType);
                    string lID = lPrototype.GetID;
                    if (!s_Prototypes.ContainsKey(lID))
                    {
                        s_Prototypes.Add(lID, lPrototype);
                    }
                }
            }
        }
    }
}
