// Stand-in for the game's research and stats: projects with costs and prerequisites, the research
// manager that adds points to the current project, and stat values run through their stat parts.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;

namespace Verse
{
    public class ResearchProjectDef : Def
    {
        public float baseCost;
        public List<ResearchProjectDef> prerequisites = new List<ResearchProjectDef>();

        public bool IsFinished => Find.ResearchManager.IsFinished(this);
        /// <summary>
        /// Only this project's own finished state and its prerequisites are checked here, while the
        /// game's CanStartNow also checks things such as a required research bench.
        /// </summary>
        public bool CanStartNow => !IsFinished && prerequisites.All(p => p.IsFinished);
    }
}

namespace RimWorld
{
    using Verse;

    public class ResearchManager
    {
        public ResearchProjectDef currentProj;
        public readonly Dictionary<ResearchProjectDef, float> progress = new Dictionary<ResearchProjectDef, float>();

        public bool IsFinished(ResearchProjectDef proj) => progress.TryGetValue(proj, out float done) && done >= proj.baseCost;

        /// <summary>Adds a researcher's points to the current project and finishes it at its cost.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResearchPerformed(float amount, Pawn researcher)
        {
            if (currentProj == null) return;
            progress.TryGetValue(currentProj, out float done);
            progress[currentProj] = done + amount;
            if (IsFinished(currentProj)) FinishProject(currentProj, doCompletionLetter: true);
        }

        public void FinishProject(ResearchProjectDef proj, bool doCompletionLetter = false)
        {
            progress[proj] = proj.baseCost;
            if (currentProj == proj) currentProj = null;
            if (doCompletionLetter)
                Find.LetterStack.ReceiveLetter("Research complete", proj.LabelCap + " is researched.", LetterDefOf.PositiveEvent);
        }
    }

    public class StatDef : Def
    {
        public float defaultBaseValue = 1f;
        public List<StatPart> parts = new List<StatPart>();
    }

    public abstract class StatPart
    {
        public abstract void TransformValue(StatRequest req, ref float val);
        public abstract string ExplanationPart(StatRequest req);
    }

    public struct StatRequest
    {
        public Thing Thing;
        public bool HasThing => Thing != null;
        public static StatRequest For(Thing thing) => new StatRequest { Thing = thing };
    }

    public static class StatExtension
    {
        public static float GetStatValue(this Thing thing, StatDef stat)
        {
            // Every thing starts from the stat's defaultBaseValue here, whereas the game's
            // StatWorker starts from the thing def's own stat base where one is set.
            float val = stat.defaultBaseValue;
            foreach (StatPart part in stat.parts) part.TransformValue(StatRequest.For(thing), ref val);
            return val;
        }

        /// <summary>The stat's breakdown: its base value, then a line from each part that has one.</summary>
        public static string GetStatExplanation(this Thing thing, StatDef stat)
        {
            var lines = new List<string> { "Base value: " + stat.defaultBaseValue.ToStringPercent() };
            lines.AddRange(stat.parts.Select(p => p.ExplanationPart(StatRequest.For(thing))).Where(l => l != null));
            lines.Add("Final value: " + thing.GetStatValue(stat).ToStringPercent());
            return string.Join("\n", lines);
        }
    }
}
