/*
 * Runs the mod's two storyteller comps by hand through Fire, which calls MakeIntervalIncidents
 * once per interval without moving the game clock. The tests check how often traders come before
 * and after losses, and when threats fire and with what points. They also check that a saved game
 * keeps the trader boost and the research boost timer.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CustomStorytellerAdvanced;
using RimWorld;
using Verse;
using Xunit;

namespace Tests
{
    public class StorytellerTests
    {
        /// <summary>
        /// An incident target carrying only the World tag, which both comps are expected to ignore.
        /// </summary>
        private class Elsewhere : IIncidentTarget
        {
            public IEnumerable<IncidentTargetTagDef> IncidentTargetTags() { yield return new IncidentTargetTagDef { defName = "World" }; }
            public float PlayerWealthForStoryteller => 50000f;
        }

        /// <summary>
        /// Single throws unless the current storyteller has exactly one comp of the type.
        /// </summary>
        private static T Comp<T>() => Find.Storyteller.storytellerComps.OfType<T>().Single();

        /// <summary>
        /// Each call's incidents are turned into a list at once, so every interval is drawn exactly
        /// one time.
        /// </summary>
        private static List<FiringIncident> Fire(StorytellerComp comp, IIncidentTarget target, int intervals) =>
            Enumerable.Range(0, intervals).SelectMany(_ => comp.MakeIntervalIncidents(target).ToList()).ToList();

        [Fact]
        public void TradersComeEveryFourDaysOnAverageAndMoreOftenAfterLosses()
        {
            Colony.Start();
            var traders = Comp<StorytellerComp_AdaptiveTraders>();
            // 60 / 15 incidents per year = 4 days: 10000 intervals of 1000 ticks expect about 41.
            var fired = Fire(traders, Find.Maps[0], 10000);
            // The range allows wide chance variation around the expected 41.
            Assert.InRange(fired.Count, 25, 60);
            Assert.All(fired, f => Assert.Equal("TraderCaravanArrival", f.def.defName));
            Assert.Empty(Fire(traders, new Elsewhere(), 10000));

            Colony.FightRaid(colonistsLost: 2);
            // The clock does not move inside Fire, so the boost stays on throughout. With the 0.4
            // factor the mean gap is 1.6 days, so 1 − e^(−1000/96000) ≈ 0.0104 per interval, or
            // about 104 in 10000.
            Assert.InRange(Fire(traders, Find.Maps[0], 10000).Count, 80, 130);
        }

        [Fact]
        public void ThreatsWaitForTheirDayAndGapAndHonourTargetTags()
        {
            Colony.Start();
            var threats = Comp<StorytellerComp_ResearchScaledThreats>();
            Find.TickManager.TicksGame = 110000;
            // At tick 110000 nothing fires and at 110001 one raid does, so threats start only
            // strictly after tick 110000.
            Assert.Empty(Fire(threats, Find.Maps[0], 1000));
            Find.TickManager.TicksGame = 110001;
            var fired = Fire(threats, Find.Maps[0], 1000);
            // Only one raid in 1000 intervals at a fixed time shows that a fired threat blocks the
            // ones after it.
            Assert.Equal("RaidEnemy", fired.Single().def.defName);
            // Two days minus a tick after the raid, the gap still blocks new threats.
            Find.TickManager.TicksGame += 2 * GenDate.TicksPerDay - 1;
            Assert.Empty(Fire(threats, Find.Maps[0], 1000));
            Assert.Empty(Fire(threats, new Elsewhere(), 1000));

            var props = (StorytellerCompProperties_ResearchScaledThreats)threats.props;
            // A comp with the same category that disallows the map's own tags must fire nothing
            // there.
            var disallowing = new StorytellerComp_ResearchScaledThreats { props = new StorytellerCompProperties_ResearchScaledThreats
                { category = props.category, disallowedTargetTags = Find.Maps[0].IncidentTargetTags().ToList() } };
            Assert.Empty(Fire(disallowing, Find.Maps[0], 1000));
        }

        [Theory]
        [InlineData("Gunsmithing", 1.08f)]
        [InlineData("ComplexFurniture", 0.97f)]
        public void ThreatPointsAreScaledByTheResearchMix(string project, float factor)
        {
            Colony.Start();
            Find.ResearchManager.FinishProject(DefDatabase<ResearchProjectDef>.GetNamed(project));
            Find.TickManager.TicksGame = 110001;
            var fired = Fire(Comp<StorytellerComp_ResearchScaledThreats>(), Find.Maps[0], 1000).Single();
            // The expected points are the default points for the map times the factor for the
            // finished project, compared to two decimals.
            Assert.Equal(StorytellerUtility.DefaultParmsNow(null, Find.Maps[0]).points * factor, fired.parms.points, 2);
        }

        /// <summary>Ticks until the trader boost and the boost hediff of a colonist are both over;
        /// returns the ticks that each took.</summary>
        private static (int trader, int research) TicksUntilBoostsEnd(Pawn colonist)
        {
            var rewards = Current.Game.GetComponent<GameComponent_VictoryRewards>();
            var boost = DefDatabase<HediffDef>.GetNamed("VictoryResearchBoost");
            int trader = 0, research = 0;
            // Runs until both are over, recording the first tick at which each was seen ended.
            for (int tick = 1; trader == 0 || research == 0; tick++)
            {
                Colony.Tick(1);
                if (trader == 0 && !rewards.HasTraderBoost) trader = tick;
                if (research == 0 && colonist.health.hediffSet.GetFirstHediffOfDef(boost) == null) research = tick;
            }
            return (trader, research);
        }

        [Fact]
        public void SavedGameKeepsTheTraderBoostAndTheResearchBoostTicks()
        {
            Colony.Start();
            Colony.FightRaid(colonistsLost: 2);
            Map map = Find.Maps[0];
            var boost = DefDatabase<HediffDef>.GetNamed("VictoryResearchBoost");
            Pawn colonist = map.mapPawns.FreeColonistsSpawned[0];
            colonist.health.AddHediff(HediffMaker.MakeHediff(boost, colonist));
            map.GetComponent<MapComponent_ResearchBoost>().AddBoost(1000);
            Colony.Tick(400);
            string path = Path.Combine(Path.GetTempPath(), "storyteller-tests-save.xml");
            Current.Game.Save(path);
            var expected = TicksUntilBoostsEnd(colonist);
            Assert.Equal(600, expected.research);

            Game loaded = Game.Load(path);
            // A fresh colonist carries the hediff, so only the restored map timer decides when it
            // is removed, and both boosts must end after the same tick counts as in the saved
            // game.
            colonist = new Pawn { Faction = loaded.playerFaction };
            colonist.health.AddHediff(HediffMaker.MakeHediff(boost, colonist));
            GenSpawn.Spawn(colonist, loaded.Maps.Single().Center, loaded.Maps.Single());
            Assert.Equal(expected, TicksUntilBoostsEnd(colonist));
        }
    }
}
