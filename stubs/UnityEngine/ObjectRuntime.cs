// Stand-in for the Unity engine: the object registry and the message calls behind GameObject and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ObjectRuntime
    {
        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_Methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        internal static void RegisterGameObject(GameObject go) { s_GameObjects.Add(go); }

        internal static GameObject[] AllGameObjects() { return s_GameObjects.ToArray(); }

        internal static int RootIndex(Transform t)
        {
            int index = 0;
            foreach (GameObject go in s_GameObjects)
            {
                if (go.transform == t)
                {
                    return index;
                }
                if (go.transform.parent == null)
                {
                    index++;
                }
            }
            return index;
        }

        internal static Component CreateComponent(GameObject go, Type type)
        {
            GameObject previous = Component.s_Constructing;
            Component.s_Constructing = go;
            try
            {
                return (Component)Activator.CreateInstance(type, true);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
                throw;
            }
            finally
            {
                Component.s_Constructing = previous;
            }
        }

        internal static Component AddComponent(GameObject go, Type type, bool prepare)
        {
            if (go.m_Destroyed)
            {
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return go.transform;
            }
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: '" + type.Name + "' can't be added to " + go.name);
                return null;
            }
            foreach (RequireComponent req in prepare ? type.GetCustomAttributes(typeof(RequireComponent), true) : new object[0])
            {
                foreach (Type t in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && !t.IsAbstract && go.GetComponent(t) == null)
                    {
                        AddComponent(go, t, prepare);
                    }
                }
            }
            Component c = CreateComponent(go, type);
            go.m_Components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                EngineLoop.Register(mb);
            }
            if (prepare)
            {
                SerializedData.Prepare(c, go);
                if (mb != null && go.activeInHierarchy)
                {
                    Awaken(mb);
                }
                if (c is Animator && go.activeInHierarchy)
                {
                    ((Animator)c).PlayStartClips();
                }
            }
            return c;
        }

        internal static void Awaken(MonoBehaviour mb)
        {
            if (mb.m_Awoken || mb.m_Destroyed)
            {
                return;
            }
            mb.m_Awoken = true;
            CallMessage(mb, "Awake");
            if (mb.isActiveAndEnabled && !mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = true;
                CallMessage(mb, "OnEnable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || !mb.m_Awoken || mb.m_Destroyed)
            {
                return;
            }
            if (mb.isActiveAndEnabled && !mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = true;
                CallMessage(mb, "OnEnable");
            }
            else if (!mb.isActiveAndEnabled && mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                CallMessage(mb, "OnDisable");
            }
        }

        internal static List<GameObject> Subtree(GameObject go)
        {
            List<GameObject> result = new List<GameObject>();
            AddSubtree(go.transform, result);
            return result;
        }

        private static void AddSubtree(Transform t, List<GameObject> result)
        {
            result.Add(t.gameObject);
            foreach (Transform child in t.m_Children.ToArray())
            {
                AddSubtree(child, result);
            }
        }

        internal static List<KeyValuePair<GameObject, bool>> CaptureActivation(GameObject go)
        {
            List<KeyValuePair<GameObject, bool>> result = new List<KeyValuePair<GameObject, bool>>();
            foreach (GameObject node in Subtree(go))
            {
                result.Add(new KeyValuePair<GameObject, bool>(node, node.activeInHierarchy));
            }
            return result;
        }

        internal static void ApplyActivation(List<KeyValuePair<GameObject, bool>> before)
        {
            foreach (KeyValuePair<GameObject, bool> entry in before)
            {
                GameObject node = entry.Key;
                bool now = node.activeInHierarchy;
                if (now == entry.Value || node.m_Destroyed)
                {
                    continue;
                }
                foreach (Component c in node.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.m_Destroyed || node.activeInHierarchy != now)
                    {
                        continue;
                    }
                    if (now)
                    {
                        if (!mb.m_Awoken)
                        {
                            Awaken(mb);
                        }
                        else if (mb.enabled && !mb.m_OnEnableCalled)
                        {
                            mb.m_OnEnableCalled = true;
                            CallMessage(mb, "OnEnable");
                        }
                    }
                    else
                    {
                        EngineLoop.StopCoroutines(mb, co => true);
                        if (mb.m_OnEnableCalled)
                        {
                            mb.m_OnEnableCalled = false;
                            CallMessage(mb, "OnDisable");
                        }
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DestroyGameObject(go);
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                if (c is Transform)
                {
                    Debug.LogError("Can't destroy Transform component of '" + c.name + "'.");
                    return;
                }
                DestroyComponents(new Component[] { c });
                c.gameObject.m_Components.Remove(c);
                return;
            }
            if (obj is ScriptableObject)
            {
                CallMessage(obj, "OnDisable");
                CallMessage(obj, "OnDestroy");
            }
            obj.m_Destroyed = true;
        }

        private static void DestroyGameObject(GameObject go)
        {
            List<GameObject> nodes = Subtree(go);
            List<Component> components = new List<Component>();
            foreach (GameObject node in nodes)
            {
                components.AddRange(node.m_Components);
            }
            DestroyComponents(components);
            Transform parent = go.transform.parent;
            if (parent != null)
            {
                parent.m_Children.Remove(go.transform);
            }
            foreach (GameObject node in nodes)
            {
                node.m_Destroyed = true;
                s_GameObjects.Remove(node);
            }
        }

        private static void DestroyComponents(IList<Component> components)
        {
            foreach (Component c in components)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.m_OnEnableCalled)
                {
                    mb.m_OnEnableCalled = false;
                    CallMessage(mb, "OnDisable");
                }
            }
            foreach (Component c in components)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_Destroyed)
                {
                    EngineLoop.StopCoroutines(mb, co => true);
                    EngineLoop.CancelInvoke(mb, null);
                    if (mb.m_Awoken)
                    {
                        CallMessage(mb, "OnDestroy");
                    }
                }
                c.m_Destroyed = true;
            }
        }

        internal static IEnumerable<Component> ComponentsInChildren(GameObject go, Type type, bool includeInactive)
        {
            foreach (GameObject node in Subtree(go))
            {
                if (!includeInactive && !node.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in node.m_Components.ToArray())
                {
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static IEnumerable<Component> ComponentsInParent(GameObject go, Type type, bool includeInactive)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in t.gameObject.m_Components.ToArray())
                {
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject go in AllGameObjects())
            {
                if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    // Once a GameObject matches, its components are skipped, so a search for
                    // Object yields GameObjects but none of their components; Unity returns both.
                    continue;
                }
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static MethodInfo FindMessage(Type type, string name) { return FindMessage(type, name, false); }

        /// <summary>The message method the engine would call: the most derived one, any access, without or with one argument.</summary>
        internal static MethodInfo FindMessage(Type type, string name, bool withArg)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, withArg ? name + "(1)" : name);
            MethodInfo found;
            if (s_Methods.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                MethodInfo fallback = null;
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    int count = m.GetParameters().Length;
                    if (count == (withArg ? 1 : 0))
                    {
                        found = m;
                        break;
                    }
                    if (withArg && count == 0)
                    {
                        fallback = m;
                    }
                }
                found = found ?? fallback;
            }
            s_Methods[key] = found;
            return found;
        }

        internal static object InvokeMessage(Object target, string name, object arg)
        {
            MethodInfo m = FindMessage(target.GetType(), name, arg != null);
            if (m == null)
            {
                return null;
            }
            ParameterInfo[] ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new object[] { arg };
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        internal static void CallMessage(Object target, string name) { CallMessage(target, name, null); }

        internal static void CallMessage(Object target, string name, object arg)
        {
            object result = InvokeMessage(target, name, arg);
            IEnumerator routine = result as IEnumerator;
            MonoBehaviour mb = target as MonoBehaviour;
            // Any message that returns IEnumerator, Awake included, is started as a coroutine in
            // this stub; Unity runs only some messages, such as Start, as coroutines.
            if (routine != null && mb != null && !mb.m_Destroyed)
            {
                EngineLoop.StartCoroutine(mb, routine, name);
            }
        }

        internal static bool SendMessageTo(Component c, string name, object value)
        {
            if (FindMessage(c.GetType(), name, value != null) == null)
            {
                return false;
            }
            CallMessage(c, name, value);
            return true;
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject go = original as GameObject;
            Component comp = original as Component;
            if (go == null && comp == null)
            {
                Object copy = SerializedData.CloneAsset(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject source = go ?? comp.gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneStructure(source, map);
            foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    SerializedData.CopyFields(pair.Key, pair.Value, map);
                }
            }
            clone.name = source.name + "(Clone)";
            Transform t = clone.transform;
            if (position.HasValue)
            {
                t.SetParent(parent, false);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent == null || worldPositionStays)
            {
                t.localPosition = source.transform.position;
                t.localRotation = source.transform.rotation;
                t.SetParent(parent, true);
            }
            else
            {
                t.SetParent(parent, false);
            }
            // A clone of a prefab asset is made active even when the prefab's root is inactive;
            // Unity keeps the original's activeSelf.
            clone.SetActive(source.activeSelf || source.m_IsPrefabAsset);
            return go != null ? (Object)clone : map[comp];
        }

        private static GameObject CloneStructure(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(source.name);
            clone.SetActive(false);
            clone.tag = source.tag;
            clone.layer = source.layer;
            map[source] = clone;
            map[source.transform] = clone.transform;
            CopyTransform(source.transform, clone.transform);
            foreach (Component c in source.m_Components.ToArray())
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                Component copy = AddComponent(clone, c.GetType(), false);
                map[c] = copy;
                Behaviour b = c as Behaviour;
                if (b != null)
                {
                    ((Behaviour)copy).enabled = b.enabled;
                }
            }
            foreach (Transform child in source.transform.m_Children.ToArray())
            {
                GameObject childClone = CloneStructure(child.gameObject, map);
                childClone.transform.SetParent(clone.transform, false);
                childClone.SetActive(child.gameObject.activeSelf);
            }
            return clone;
        }

        private static void CopyTransform(Transform source, Transform target)
        {
            target.localPosition = source.localPosition;
            target.localRotation = source.localRotation;
            target.localScale = source.localScale;
            RectTransform rs = source as RectTransform;
            RectTransform rt = target as RectTransform;
            if (rs != null && rt != null)
            {
                rt.anchorMin = rs.anchorMin;
                rt.anchorMax = rs.anchorMax;
                rt.sizeDelta = rs.sizeDelta;
                rt.pivot = rs.pivot;
            }
        }
    }
}
