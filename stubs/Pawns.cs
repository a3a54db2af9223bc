// Stand-in for the game's pawns: faction, race, dead and downed, health with hediffs, hostility.
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    public class RaceProperties
    {
        public bool Humanlike = true;
        public bool IsMechanoid;
    }

    public class Pawn : Thing
    {
        public Faction Faction;
        public RaceProperties RaceProps = new RaceProperties();
        public bool Downed;
        public bool Dead { get; private set; }
        public readonly Pawn_HealthTracker health = new Pawn_HealthTracker();

        /// <summary>
        /// Pawns are worth nothing here, whereas in the game a pawn has a market value.
        /// </summary>
        public override float MarketValue => 0f;

        /// <summary>A killed pawn leaves the map, as its corpse is no pawn.</summary>
        public void Kill()
        {
            Dead = true;
            DeSpawn();
        }

        public override string ToString() => label;
    }

    public class Pawn_HealthTracker
    {
        public readonly HediffSet hediffSet = new HediffSet();
        public void AddHediff(Hediff hediff) => hediffSet.hediffs.Add(hediff);
        public void RemoveHediff(Hediff hediff) => hediffSet.hediffs.Remove(hediff);
    }

    public class HediffSet
    {
        public readonly List<Hediff> hediffs = new List<Hediff>();
        public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);
    }

    public class Hediff
    {
        public HediffDef def;
        public Pawn pawn;
        public float Severity;
    }

    public static class HediffMaker
    {
        public static Hediff MakeHediff(HediffDef def, Pawn pawn) => new Hediff { def = def, pawn = pawn };
    }

    public static class GenHostility
    {
        public static bool HostileTo(Thing t, Faction fac) => t is Pawn pawn && pawn.Faction != null && pawn.Faction.HostileTo(fac);
    }
}

namespace RimWorld
{
    using Verse;

    public class Faction
    {
        public string name;
        /// <summary>A hostile faction is at war with every other.</summary>
        public bool hostile;

        public static Faction OfPlayer => Current.Game.playerFaction;
        /// <summary>
        /// Hostility here comes only from the hostile flag of either side, whereas the game reads
        /// it from faction relations.
        /// </summary>
        public bool HostileTo(Faction other) => other != null && other != this && (hostile || other.hostile);
    }
}
