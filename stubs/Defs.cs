// Stand-in for the game's defs: the base Def, the per-type def database and the DefOf classes
// that the loader fills by field name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
        public string LabelCap => string.IsNullOrEmpty(label) ? defName : char.ToUpper(label[0]) + label.Substring(1);
        public override string ToString() => defName;
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defs = new List<T>();
        public static List<T> AllDefsListForReading => defs;
        public static IEnumerable<T> AllDefs => defs;
        public static void Add(T def) => defs.Add(def);
        public static void Clear() => defs.Clear();

        public static T GetNamed(string defName)
        {
            // A name that is not found throws here, unlike the game's GetNamed, which logs an
            // error and returns null.
            return defs.FirstOrDefault(d => d.defName == defName)
                ?? throw new KeyNotFoundException("No " + typeof(T).Name + " named " + defName);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefOf : Attribute { }

    public class HediffDef : Def { }
    public class LetterDef : Def { }
    public class MessageTypeDef : Def { }

    [DefOf]
    public static class LetterDefOf
    {
        public static LetterDef PositiveEvent, NeutralEvent, ThreatBig;
    }
}

namespace RimWorld
{
    using Verse;

    [DefOf]
    public static class MessageTypeDefOf
    {
        public static MessageTypeDef NeutralEvent;
    }

    [DefOf]
    public static class ThingDefOf
    {
        public static ThingDef Steel, Plasteel, ComponentIndustrial, Gold;
    }
}
