// Stand-in for the game's mod loading: loads the mod folder's assemblies, constructs its Mod
// subclass, reads the stand-in's base defs and the mod's Defs/ as XML, applies the mod's
// Patches/ (PatchOperationAdd), fills the DefOf classes and runs [StaticConstructorOnStartup].
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute { }

    public static class GenTypes
    {
        public static readonly List<Assembly> assemblies = new List<Assembly> { typeof(GenTypes).Assembly };

        public static IEnumerable<Type> AllTypes => assemblies.SelectMany(a => a.GetTypes());

        public static IEnumerable<Type> AllSubclassesNonAbstract(Type baseType) =>
            AllTypes.Where(t => baseType.IsAssignableFrom(t) && t != baseType && !t.IsAbstract);

        /// <summary>
        /// A name found in no assembly throws here, whereas the game's GetTypeInAnyAssembly returns
        /// null.
        /// </summary>
        public static Type GetTypeInAnyAssembly(string name) =>
            AllTypes.FirstOrDefault(t => t.FullName == name) ?? AllTypes.FirstOrDefault(t => t.Name == name)
            ?? throw new TypeLoadException("No type named " + name);
    }

    public static class ModLoader
    {
        /// <summary>Loads the mod in modFolder as the game starts up and returns its Mod instance.</summary>
        public static Mod Load(string modFolder)
        {
            var content = new ModContentPack(modFolder);
            var modAssemblies = new List<Assembly>();
            string assemblyDir = Path.Combine(content.RootDir, "Assemblies");
            foreach (string file in Directory.GetFiles(assemblyDir, "*.dll"))
            {
                string name = AssemblyName.GetAssemblyName(file).Name;
                var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name)
                    ?? Assembly.LoadFrom(file);
                modAssemblies.Add(assembly);
                if (!GenTypes.assemblies.Contains(assembly)) GenTypes.assemblies.Add(assembly);
            }

            Type modType = modAssemblies.SelectMany(a => a.GetTypes()).First(t => t.IsSubclassOf(typeof(Mod)));
            var mod = (Mod)Activator.CreateInstance(modType, content);

            LoadDefs(content.RootDir);

            foreach (Type type in GenTypes.AllTypes.Where(t => t.IsDefined(typeof(StaticConstructorOnStartup))))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            return mod;
        }

        private static void LoadDefs(string rootDir)
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("Defs"));
            Assembly host = typeof(ModLoader).Assembly;
            foreach (string resource in host.GetManifestResourceNames().Where(r => r.StartsWith("Data.")))
                using (Stream stream = host.GetManifestResourceStream(resource))
                    AppendDefs(doc, stream);
            foreach (string file in XmlFiles(rootDir, "Defs"))
                using (Stream stream = File.OpenRead(file))
                    AppendDefs(doc, stream);
            foreach (string file in XmlFiles(rootDir, "Patches"))
            {
                var patch = new XmlDocument();
                patch.Load(file);
                foreach (XmlElement op in patch.SelectNodes("Patch/Operation"))
                    ApplyPatch(doc, op);
            }

            foreach (Type defType in GenTypes.AllSubclassesNonAbstract(typeof(Def)).Append(typeof(Def)))
                CallDefDatabase(defType, "Clear");
            var resolvers = new List<Action>();
            // Every element becomes a def here. The game also resolves ParentName inheritance and
            // skips Abstract entries.
            foreach (XmlElement element in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                Type defType = GenTypes.GetTypeInAnyAssembly(element.Name);
                var def = (Def)Activator.CreateInstance(defType);
                Populate(element, def, resolvers);
                CallDefDatabase(defType, "Add", def);
            }
            resolvers.ForEach(resolve => resolve());

            foreach (Type defOf in GenTypes.AllTypes.Where(t => t.IsDefined(typeof(DefOf))))
                foreach (FieldInfo field in defOf.GetFields(BindingFlags.Public | BindingFlags.Static))
                    field.SetValue(null, DefNamed(field.FieldType, field.Name));
        }

        private static IEnumerable<string> XmlFiles(string rootDir, string folder)
        {
            string dir = Path.Combine(rootDir, folder);
            return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories).OrderBy(f => f) : Enumerable.Empty<string>();
        }

        private static void AppendDefs(XmlDocument doc, Stream stream)
        {
            var file = new XmlDocument();
            file.Load(stream);
            foreach (XmlNode node in file.DocumentElement.ChildNodes.OfType<XmlElement>())
                doc.DocumentElement.AppendChild(doc.ImportNode(node, true));
        }

        private static void ApplyPatch(XmlDocument doc, XmlElement op)
        {
            // Only PatchOperationAdd is supported, and any other class throws. The game has many
            // operation classes, and a failed operation there is logged as an error instead of
            // stopping the load.
            if (op.GetAttribute("Class") != "PatchOperationAdd")
                throw new NotSupportedException("Patch operation " + op.GetAttribute("Class"));
            XmlNodeList targets = doc.SelectNodes(op["xpath"].InnerText);
            if (targets.Count == 0)
                throw new InvalidOperationException("Patch matched nothing: " + op["xpath"].InnerText);
            foreach (XmlNode target in targets)
                foreach (XmlNode value in op["value"].ChildNodes.OfType<XmlElement>())
                    target.AppendChild(doc.ImportNode(value, true));
        }

        private static Def DefNamed(Type defType, string defName) => (Def)CallDefDatabase(defType, "GetNamed", defName);

        private static object CallDefDatabase(Type defType, string method, params object[] args) =>
            typeof(DefDatabase<>).MakeGenericType(defType).GetMethod(method).Invoke(null, args);

        /// <summary>Sets obj's fields from the child elements of element, by field name.</summary>
        private static void Populate(XmlElement element, object obj, List<Action> resolvers)
        {
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                // An element that names no field throws here, while the game's XML loader logs an
                // error and goes on.
                FieldInfo field = obj.GetType().GetField(child.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    ?? throw new MissingFieldException(obj.GetType().Name, child.Name);
                Read(child, field.FieldType, value => field.SetValue(obj, value), resolvers);
            }
        }

        /// <summary>Reads one value: a def reference by defName (set once every def is loaded), a
        /// plain value, a list of li items, or an object whose Class attribute may name a subclass.</summary>
        private static void Read(XmlElement element, Type type, Action<object> set, List<Action> resolvers)
        {
            if (typeof(Def).IsAssignableFrom(type))
            {
                string defName = element.InnerText.Trim();
                resolvers.Add(() => set(DefNamed(type, defName)));
                return;
            }
            if (ParseHelper.HandlesType(type))
            {
                set(ParseHelper.FromString(element.InnerText, type));
                return;
            }
            string className = element.GetAttribute("Class");
            object obj = Activator.CreateInstance(className == "" ? type : GenTypes.GetTypeInAnyAssembly(className));
            set(obj);
            if (obj is IList list)
            {
                Type itemType = type.GetGenericArguments()[0];
                foreach (XmlElement li in element.ChildNodes.OfType<XmlElement>())
                {
                    int index = list.Add(itemType.IsValueType ? Activator.CreateInstance(itemType) : null);
                    Read(li, itemType, value => list[index] = value, resolvers);
                }
            }
            else
                Populate(element, obj, resolvers);
        }
    }
}
