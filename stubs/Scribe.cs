/*
 * Stand-in for the game, not the game: Scribe writes what ExposeData looks at to an XML file
 * and reads it back. A value equal to its default is not written, and an absent one reads as the
 * default; lists and dictionaries hold their items in <li> nodes, Deep items as nested nodes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Verse
{
    public interface IExposable
    {
        void ExposeData();
    }

    public enum LoadSaveMode
    {
        Inactive,
        Saving,
        LoadingVars
    }

    public enum LookMode
    {
        Value,
        Deep
    }

    public static class Scribe
    {
        public static LoadSaveMode mode = LoadSaveMode.Inactive;
        private static XElement curParent;

        internal static void Write(string path, Action expose)
        {
            XElement root = new XElement("root");
            Run(LoadSaveMode.Saving, root, expose);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            root.Save(path);
        }

        internal static void Read(string path, Action expose)
        {
            Run(LoadSaveMode.LoadingVars, XElement.Load(path), expose);
        }

        /// <summary>
        /// Runs expose inside the child node of that label; when loading, an absent node is skipped.
        /// </summary>
        internal static void EnterNode(string label, Action expose)
        {
            XElement node = Node(label);
            if (node != null)
            {
                Run(mode, node, expose);
            }
        }

        /// <summary>
        /// Saving adds a new child node of that label; loading finds it, or gives null.
        /// </summary>
        internal static XElement Node(string label)
        {
            if (mode != LoadSaveMode.Saving)
            {
                return curParent.Element(label);
            }

            XElement node = new XElement(label);
            curParent.Add(node);
            return node;
        }

        internal static void WriteItem(XElement node, object item, LookMode lookMode)
        {
            if (lookMode == LookMode.Deep)
            {
                Run(LoadSaveMode.Saving, node, ((IExposable)item).ExposeData);
            }
            else
            {
                node.Value = Convert.ToString(item, CultureInfo.InvariantCulture);
            }
        }

        internal static T ReadItem<T>(XElement node, LookMode lookMode)
        {
            if (lookMode == LookMode.Deep)
            {
                T item = Activator.CreateInstance<T>();
                Run(LoadSaveMode.LoadingVars, node, ((IExposable)item).ExposeData);
                return item;
            }

            if (typeof(T) == typeof(IntVec3))
            {
                return (T)(object)IntVec3.FromString(node.Value);
            }

            return (T)Convert.ChangeType(node.Value, typeof(T), CultureInfo.InvariantCulture);
        }

        private static void Run(LoadSaveMode runMode, XElement node, Action expose)
        {
            LoadSaveMode previousMode = mode;
            XElement previousParent = curParent;
            mode = runMode;
            curParent = node;
            try
            {
                expose();
            }
            finally
            {
                mode = previousMode;
                curParent = previousParent;
            }
        }
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default(T))
        {
            if (Scribe.mode == LoadSaveMode.Saving && !EqualityComparer<T>.Default.Equals(value, defaultValue))
            {
                Scribe.WriteItem(Scribe.Node(label), value, LookMode.Value);
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement node = Scribe.Node(label);
                value = node == null ? defaultValue : Scribe.ReadItem<T>(node, LookMode.Value);
            }
        }
    }

    public static class Scribe_Collections
    {
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                XElement node = Scribe.Node(label);
                foreach (T item in list)
                {
                    XElement li = new XElement("li");
                    node.Add(li);
                    Scribe.WriteItem(li, item, lookMode);
                }
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                list = Scribe.Node(label)?.Elements("li").Select(li => Scribe.ReadItem<T>(li, lookMode)).ToList();
            }
        }

        public static void Look<K, V>(ref Dictionary<K, V> dict, string label, LookMode keyLookMode, LookMode valueLookMode)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                XElement node = Scribe.Node(label);
                foreach (KeyValuePair<K, V> pair in dict)
                {
                    XElement li = new XElement("li", new XElement("key"), new XElement("value"));
                    node.Add(li);
                    Scribe.WriteItem(li.Element("key"), pair.Key, keyLookMode);
                    Scribe.WriteItem(li.Element("value"), pair.Value, valueLookMode);
                }
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                dict = Scribe.Node(label)?.Elements("li").ToDictionary(li => Scribe.ReadItem<K>(li.Element("key"), keyLookMode), li => Scribe.ReadItem<V>(li.Element("value"), valueLookMode));
            }
        }
    }
}
