// Stand-in for the Unity engine: Resources, read from the Resources folder beside the running program.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        /// <summary>Text and binary files load as TextAsset, ScriptableObjects from path.json, missing art as a blank placeholder.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            string file = FindFile(path);
            if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance) && !systemTypeInstance.IsAbstract)
            {
                string json = Path.Combine(Root, path + ".json");
                if (!File.Exists(json))
                {
                    return null;
                }
                ScriptableObject so = ScriptableObject.CreateInstance(systemTypeInstance);
                SerializedData.Populate(File.ReadAllText(json), so);
                so.name = Path.GetFileName(path);
                return so;
            }
            if (systemTypeInstance == typeof(TextAsset) || (systemTypeInstance == typeof(Object) && file != null))
            {
                if (file == null)
                {
                    return null;
                }
                TextAsset asset = new TextAsset(File.ReadAllBytes(file));
                asset.name = Path.GetFileName(path);
                return asset;
            }
            Object blank = null;
            if (systemTypeInstance == typeof(Sprite))
            {
                blank = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            }
            else if (systemTypeInstance == typeof(Texture) || systemTypeInstance == typeof(Texture2D))
            {
                blank = new Texture2D(4, 4);
            }
            else if (systemTypeInstance == typeof(Material))
            {
                blank = new Material(Shader.Find("Standard"));
            }
            else if (!systemTypeInstance.IsAbstract && typeof(Object).IsAssignableFrom(systemTypeInstance) && !typeof(Component).IsAssignableFrom(systemTypeInstance)
                && systemTypeInstance != typeof(GameObject) && systemTypeInstance != typeof(Object) && systemTypeInstance.GetConstructor(Type.EmptyTypes) != null)
            {
                blank = (Object)Activator.CreateInstance(systemTypeInstance);
            }
            if (blank != null)
            {
                blank.name = Path.GetFileName(path);
            }
            return blank;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> result = new List<T>();
            string dir = Path.Combine(Root, path);
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir))
                {
                    string rel = Path.Combine(path, Path.GetFileNameWithoutExtension(file)).Replace('\\', '/');
                    T item = Load<T>(rel);
                    if (item != null)
                    {
                        result.Add(item);
                    }
                }
            }
            return result.ToArray();
        }

        public static Object[] LoadAll(string path) { return LoadAll<Object>(path); }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest request = new ResourceRequest();
            request.m_Asset = Load(path, type);
            request.Complete();
            return request;
        }

        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        private static string FindFile(string path)
        {
            string full = Path.Combine(Root, path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            foreach (string file in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(file) == Path.GetFileName(full))
                {
                    return file;
                }
            }
            return null;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;

        public Object asset { get { return m_Asset; } }
    }
}
