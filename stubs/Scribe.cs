// Stand-in for the game's Scribe: saves and loads IExposable data as XML, one element per value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace Verse
{
    public interface IExposable
    {
        void ExposeData();
    }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars }

    public static class Scribe
    {
        public static LoadSaveMode mode;
        private static readonly Stack<XElement> nodes = new Stack<XElement>();
        public static XElement CurNode => nodes.Peek();

        public static void SaveToFile(string path, string rootName, IExposable obj)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var root = new XElement(rootName);
            Run(LoadSaveMode.Saving, root, obj);
            root.Save(path);
        }

        /// <summary>Reads obj back from path; a missing file leaves every value at its default.</summary>
        public static void LoadFromFile(string path, IExposable obj)
        {
            Run(LoadSaveMode.LoadingVars, File.Exists(path) ? XElement.Load(path) : new XElement("empty"), obj);
        }

        private static void Run(LoadSaveMode newMode, XElement root, IExposable obj)
        {
            mode = newMode;
            nodes.Clear();
            nodes.Push(root);
            try { obj.ExposeData(); }
            finally { mode = LoadSaveMode.Inactive; nodes.Clear(); }
        }

        public static void EnterNode(string name)
        {
            XElement node = CurNode.Element(name);
            // When loading finds no such node, a fresh empty node is pushed, so the values inside
            // load as their defaults; this EnterNode returns nothing, unlike the game's, which
            // returns false then.
            if (mode == LoadSaveMode.Saving || node == null)
            {
                node = new XElement(name);
                if (mode == LoadSaveMode.Saving) CurNode.Add(node);
            }
            nodes.Push(node);
        }

        public static void ExitNode() => nodes.Pop();
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            // Every value is written, even one equal to defaultValue, whereas the game's
            // Scribe_Values.Look skips such values unless forceSave is set.
            if (Scribe.mode == LoadSaveMode.Saving)
                Scribe.CurNode.Add(new XElement(label, Convert.ToString(value, CultureInfo.InvariantCulture)));
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement node = Scribe.CurNode.Element(label);
                value = node == null ? defaultValue : (T)ParseHelper.FromString(node.Value, typeof(T));
            }
        }
    }

    public static class ParseHelper
    {
        public static bool HandlesType(Type type) => type.IsPrimitive || type == typeof(string) || type.IsEnum || type == typeof(Type);

        public static object FromString(string text, Type type)
        {
            text = text.Trim();
            if (type == typeof(Type)) return GenTypes.GetTypeInAnyAssembly(text);
            if (type.IsEnum) return Enum.Parse(type, text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
