// Stand-in for the game's incidents: defs with category, base chance and target tags, their
// workers, and the raid and trader arrival that the stand-in's data uses.
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public class IncidentCategoryDef : Def { }
    public class IncidentTargetTagDef : Def { }

    public interface IIncidentTarget
    {
        IEnumerable<IncidentTargetTagDef> IncidentTargetTags();
        float PlayerWealthForStoryteller { get; }
    }

    public class IncidentParms
    {
        public IIncidentTarget target;
        public float points;
    }

    public class IncidentDef : Def
    {
        public IncidentCategoryDef category;
        public Type workerClass = typeof(IncidentWorker);
        public float baseChance = 1f;
        public List<IncidentTargetTagDef> targetTags = new List<IncidentTargetTagDef>();
        private IncidentWorker worker;

        public IncidentWorker Worker => worker ?? (worker = MakeWorker());
        public bool TargetAllowed(IIncidentTarget target) => target.IncidentTargetTags().Any(targetTags.Contains);

        private IncidentWorker MakeWorker()
        {
            var made = (IncidentWorker)Activator.CreateInstance(workerClass);
            made.def = this;
            return made;
        }
    }

    public class IncidentWorker
    {
        public IncidentDef def;

        /// <summary>
        /// Only the target's tags are checked here. The game's CanFireNow also weighs refire delays
        /// and the worker's own conditions.
        /// </summary>
        public bool CanFireNow(IncidentParms parms) => def.TargetAllowed(parms.target);
        public bool TryExecute(IncidentParms parms) => TryExecuteWorker(parms);
        protected virtual bool TryExecuteWorker(IncidentParms parms) => false;
    }

    /// <summary>Raiders of the enemy faction arrive on the map, one for each 100 points; under 100
    /// points the raid fails.</summary>
    public class IncidentWorker_RaidEnemy : IncidentWorker
    {
        protected override bool TryExecuteWorker(IncidentParms parms)
        {
            var map = parms.target as Map;
            int count = (int)(parms.points / 100f);
            if (map == null || count < 1) return false;
            for (int i = 0; i < count; i++)
                GenSpawn.Spawn(new Pawn { Faction = Current.Game.enemyFaction, label = "Raider " + (i + 1) }, new IntVec3(0, 0, i), map);
            Find.LetterStack.ReceiveLetter(def.LabelCap, count + " raiders (" + (int)parms.points + " points) attack the colony.", LetterDefOf.ThreatBig, new TargetInfo(map.Center, map));
            return true;
        }
    }

    public class IncidentWorker_TraderCaravanArrival : IncidentWorker
    {
        protected override bool TryExecuteWorker(IncidentParms parms)
        {
            if (!(parms.target is Map map)) return false;
            Find.LetterStack.ReceiveLetter(def.LabelCap, "A trade caravan has arrived.", LetterDefOf.NeutralEvent, new TargetInfo(map.Center, map));
            return true;
        }
    }

    /// <summary>
    /// Points here skip the game's threat curves. For example, 10000 wealth gives 100 points, which
    /// in this stub's raid worker brings one raider.
    /// </summary>
    public static class StorytellerUtility
    {
        /// <summary>Points are a hundredth of the target's wealth.</summary>
        public static IncidentParms DefaultParmsNow(IncidentCategoryDef incCat, IIncidentTarget target) =>
            new IncidentParms { target = target, points = target.PlayerWealthForStoryteller / 100f };
    }
}
