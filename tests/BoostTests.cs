/*
 * Checks the victory research boost hediff in two ways. A boosted colonist's research counts half
 * again as much, and their ResearchSpeed value and explanation show the 150% factor, while
 * unboosted pawns are untouched. The map's boost timer removes the hediff once the ticks added to
 * it run out, but only from spawned free colonists.
 */
using System.Linq;
using CustomStorytellerAdvanced;
using RimWorld;
using Verse;
using Xunit;

namespace Tests
{
    public class BoostTests
    {
        private static HediffDef Boost => DefDatabase<HediffDef>.GetNamed("VictoryResearchBoost");

        private static Pawn Boosted(Pawn pawn)
        {
            pawn.health.AddHediff(HediffMaker.MakeHediff(Boost, pawn));
            return pawn;
        }

        [Fact]
        public void BoostedResearcherDoesMoreResearchAndHasAFasterStat()
        {
            Colony.Start();
            var colonists = Find.Maps[0].mapPawns.FreeColonistsSpawned;
            Pawn boosted = Boosted(colonists[0]);
            var research = Find.ResearchManager;
            var project = research.currentProj = DefDatabase<ResearchProjectDef>.GetNamed("Electricity");
            // Expected total 35: the boosted pawn's 10 counts as 15 (10 × 1.5), and the other
            // colonist's 10 and the null researcher's 10 count at face value.
            research.ResearchPerformed(10f, boosted);
            research.ResearchPerformed(10f, colonists[1]);
            research.ResearchPerformed(10f, null);
            // The progress reads 35 only while that stays below the project's baseCost, because
            // FinishProject would replace it with the cost.
            Assert.Equal(35f, research.progress[project], 3);

            var stat = DefDatabase<StatDef>.GetNamed("ResearchSpeed");
            Assert.Equal(1.5f, boosted.GetStatValue(stat), 3);
            Assert.Contains("Victory inspiration: x150%", boosted.GetStatExplanation(stat));
            Assert.Equal(1f, colonists[1].GetStatValue(stat));
            Assert.DoesNotContain("Victory", colonists[1].GetStatExplanation(stat));
        }

        [Fact]
        public void BoostEndsAfterItsTicksAddedUpOnlyForSpawnedFreeColonists()
        {
            // The map's boost timer is expected to run under ClassicStoryteller as well.
            Colony.Start(storyteller: "ClassicStoryteller");
            Map map = Find.Maps[0];
            var colonists = map.mapPawns.FreeColonistsSpawned.Select(Boosted).ToList();
            colonists[1].DeSpawn();
            Pawn raider = Boosted(new Pawn { Faction = Current.Game.enemyFaction });
            GenSpawn.Spawn(raider, map.Center, map);
            var timer = map.GetComponent<MapComponent_ResearchBoost>();
            // Boosts add up: 100 + 50 = 150 ticks, so all still have the hediff after 149 ticks
            // and lose it on the 150th.
            timer.AddBoost(100);
            timer.AddBoost(50);
            Colony.Tick(149);
            Assert.All(colonists, p => Assert.NotNull(p.health.hediffSet.GetFirstHediffOfDef(Boost)));
            Colony.Tick(1);
            Assert.Null(colonists[0].health.hediffSet.GetFirstHediffOfDef(Boost));
            Assert.NotNull(colonists[1].health.hediffSet.GetFirstHediffOfDef(Boost));
            Assert.NotNull(raider.health.hediffSet.GetFirstHediffOfDef(Boost));
        }
    }
}
