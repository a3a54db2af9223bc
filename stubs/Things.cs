// Stand-in for the game's things: thing defs with tech level, market value, stuff and quality,
// making things, spawning them and dropping them by pod onto a map.
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    public enum ThingKind { Item, Weapon, Apparel, Corpse }

    public class ThingDef : Def
    {
        public ThingKind kind;
        public TechLevel techLevel;
        public float marketValue;
        public bool hasQuality;
        /// <summary>The stuffs this thing can be made from; empty when it is not made from stuff.</summary>
        public List<ThingDef> stuffOptions = new List<ThingDef>();

        public bool IsWeapon => kind == ThingKind.Weapon;
        public bool IsApparel => kind == ThingKind.Apparel;
        public bool IsCorpse => kind == ThingKind.Corpse;
        public float BaseMarketValue => marketValue;
    }

    public struct IntVec3
    {
        public int x, y, z;
        public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
    }

    public class Thing
    {
        public ThingDef def;
        public ThingDef Stuff;
        public string label;
        public int stackCount = 1;
        public IntVec3 Position;
        public Map Map;
        public readonly List<ThingComp> comps = new List<ThingComp>();

        public bool Spawned => Map != null;
        public virtual float MarketValue => def == null ? 0f : def.BaseMarketValue + (Stuff?.BaseMarketValue ?? 0f);
        public string LabelCap => label ?? def.LabelCap;
        public T TryGetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();

        public void DeSpawn()
        {
            Map?.things.Remove(this);
            Map = null;
        }

        public override string ToString()
        {
            var quality = TryGetComp<CompQuality>();
            return stackCount + "x " + (Stuff == null ? "" : Stuff.label + " ") + LabelCap + (quality == null ? "" : " (" + quality.Quality + ")");
        }
    }

    public abstract class ThingComp { }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def, ThingDef stuff = null)
        {
            var thing = new Thing { def = def, Stuff = stuff };
            if (def.hasQuality) thing.comps.Add(new CompQuality());
            return thing;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing thing, IntVec3 cell, Map map)
        {
            thing.Map = map;
            thing.Position = cell;
            map.things.Add(thing);
            return thing;
        }
    }

    public static class GenStuff
    {
        public static ThingDef RandomStuffFor(ThingDef def) => def.stuffOptions.Count == 0 ? null : def.stuffOptions.RandomElement();
    }
}

namespace RimWorld
{
    using Verse;

    public enum TechLevel { Undefined, Animal, Neolithic, Medieval, Industrial, Spacer, Ultra, Archotech }
    public enum QualityCategory { Awful, Poor, Normal, Good, Excellent, Masterwork, Legendary }
    public enum ArtGenerationContext { Outsider, Colony }

    public class CompQuality : ThingComp
    {
        public QualityCategory Quality = QualityCategory.Normal;
        /// <summary>
        /// The source is ignored here, while the game's CompQuality also passes it on to start art
        /// on things that have an art comp.
        /// </summary>
        public void SetQuality(QualityCategory q, ArtGenerationContext source) => Quality = q;
    }

    public static class QualityUtility
    {
        /// <summary>Poor to Excellent, Normal and Good the likeliest.</summary>
        public static QualityCategory GenerateQualityBaseGen() =>
            (QualityCategory)((Rand.RangeInclusive(1, 4) + Rand.RangeInclusive(1, 4)) / 2);
    }

    public static class DropCellFinder
    {
        /// <summary>
        /// Always the map's center here, while the game searches the map for a suitable drop spot.
        /// </summary>
        public static IntVec3 TradeDropSpot(Map map) => map.Center;
    }

    public static class DropPodUtility
    {
        /// <summary>The pods land at once: the things are spawned at the drop spot.</summary>
        public static void DropThingsNear(IntVec3 dropCenter, Map map, IEnumerable<Thing> things, int openDelay = 110,
            bool canInstaDropDuringInit = false, bool leaveSlag = false, bool canRoofPunch = true, bool forbid = true, bool allowFogged = true)
        {
            // The openDelay and every flag are ignored, and all things share the one cell
            // dropCenter, whereas the game spreads its pods over cells near it.
            foreach (Thing thing in things)
                GenSpawn.Spawn(thing, dropCenter, map);
        }
    }
}
