/*
 * Checks what loading the mod sets up: its settings object, its two storyteller comps on the
 * aggressive storyteller, Harmony patches on exactly ResearchPerformed and TryExecuteWorker, and
 * the victory boost part on ResearchSpeed.
 */
using System.Linq;
using CustomStorytellerAdvanced;
using HarmonyLib;
using RimWorld;
using Verse;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void LoadingTheModSetsSettingsDefsAndBothPatches()
        {
            Assert.IsType<StorytellerMod>(LoadedMod.Mod);
            Assert.NotNull(StorytellerMod.settings);
            var comps = DefDatabase<StorytellerDef>.GetNamed("CustomStoryteller_Aggressive").comps;
            Assert.Contains(comps, c => c is StorytellerCompProperties_ResearchScaledThreats);
            Assert.Contains(comps, c => c is StorytellerCompProperties_AdaptiveTraders);
            // Sorting the names makes the order of patching irrelevant, and equality rules out any
            // further patched method.
            Assert.Equal(new[] { "ResearchPerformed", "TryExecuteWorker" },
                Harmony.GetAllPatchedMethods().Select(m => m.Name).OrderBy(n => n));
            Assert.Contains(DefDatabase<StatDef>.GetNamed("ResearchSpeed").parts, p => p is StatPart_VictoryResearchBoost);
        }
    }
}
