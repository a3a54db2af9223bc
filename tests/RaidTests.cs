/*
 * Plays whole raids through Colony and checks the victory reward letters. It covers which raids
 * count, what each reward (research boost, instant research, resources, equipment) does, the
 * trader boost after losses, and that raids under another storyteller or won after a day give
 * nothing. WinUntil starts new seeded colonies until the wanted reward comes up, since the reward
 * picked varies with the seed.
 */
using System.Linq;
using CustomStorytellerAdvanced;
using RimWorld;
using Verse;
using Xunit;

namespace Tests
{
    public class RaidTests
    {
        /// <summary>
        /// The latest letter whose label starts with "Victory Reward", or null when there is none.
        /// </summary>
        private static Letter Reward() => Find.LetterStack.letters.LastOrDefault(l => l.label.StartsWith("Victory Reward"));

        /// <summary>Wins raids on new colonies, seed after seed, until one gives the reward.</summary>
        private static Letter WinUntil(string reward, int gold = 3000, bool finishResearch = false)
        {
            // Each pass starts a fresh game seeded with the loop's number, from 1 to 199.
            for (int seed = 1; seed < 200; seed++)
            {
                Colony.Start(seed, gold: gold);
                if (finishResearch)
                    DefDatabase<ResearchProjectDef>.AllDefs.ToList().ForEach(p => Find.ResearchManager.FinishProject(p));
                Colony.FightRaid();
                if (Reward().label == "Victory Reward: " + reward) return Reward();
            }
            throw new Xunit.Sdk.XunitException("No seed gave " + reward);
        }

        /// <summary>
        /// Spawning appends to the map's list, so the reward drop is its last thing.
        /// </summary>
        private static Thing Dropped() => Find.Maps[0].things.Last();

        [Fact]
        public void FiredRaidIsTrackedAndFailedRaidIsNot()
        {
            Colony.Start();
            // A 50-point raid fails to fire; exactly one reward letter after the full raid shows
            // that the failed one was not tracked.
            Assert.False(Colony.Raid(50f));
            Colony.FightRaid();
            Assert.Single(Find.LetterStack.letters, l => l.label.StartsWith("Victory Reward"));
        }

        [Fact]
        public void ResearchBoostGivesEveryColonistTheHediff()
        {
            var letter = WinUntil("Research Boost");
            var boost = DefDatabase<HediffDef>.GetNamed("VictoryResearchBoost");
            Assert.All(Find.Maps[0].mapPawns.FreeColonistsSpawned, p => Assert.Single(p.health.hediffSet.hediffs, h => h.def == boost));
            Assert.Contains("increased by 50%", letter.text);
        }

        [Fact]
        public void InstantResearchFinishesACheapStartableProjectElseGivesMaterials()
        {
            var letter = WinUntil("Instant Research");
            // In a fresh game, exactly one project may be finished after the reward, and it must
            // have a cost of at most 3000 and no prerequisites.
            var project = DefDatabase<ResearchProjectDef>.AllDefs.Single(p => p.IsFinished);
            Assert.True(project.baseCost <= 3000f && project.prerequisites.Count == 0);
            Assert.EndsWith(project.LabelCap, letter.text);

            WinUntil("Resources", finishResearch: true);
            Assert.Equal(10, Dropped().stackCount);
        }

        [Fact]
        public void MaterialsAreScaledByWealthAndMultiplierAndDropped()
        {
            var letter = WinUntil("Resources");
            Thing thing = Dropped();
            Assert.Contains(thing.def, new[] { ThingDefOf.Steel, ThingDefOf.Plasteel, ThingDefOf.ComponentIndustrial, ThingDefOf.Gold });
            Assert.True(thing.stackCount > 30, thing.ToString());
            Assert.Contains(thing.stackCount + "x " + thing.def.LabelCap, letter.text);
            Assert.Equal(Find.Maps[0].Center, thing.Position);
        }

        [Fact]
        public void EquipmentFitsTheWealthTechLevelElseGivesMaterials()
        {
            var letter = WinUntil("Equipment");
            Thing thing = Dropped();
            Assert.Equal(TechLevel.Medieval, thing.def.techLevel);
            Assert.NotNull(thing.Stuff);
            // GenerateQualityBaseGen can give Poor to Excellent, but only Normal or Good is
            // accepted here.
            Assert.InRange(thing.TryGetComp<CompQuality>().Quality, QualityCategory.Normal, QualityCategory.Good);
            Assert.Contains(thing.def.LabelCap, letter.text);

            // With only 1000 gold, none of seeds 1 to 20 may give equipment.
            for (int seed = 1; seed <= 20; seed++)
            {
                Colony.Start(seed, gold: 1000);
                Colony.FightRaid();
                Assert.NotEqual("Victory Reward: Equipment", Reward().label);
            }
        }

        [Fact]
        public void TwoColonistsLostStartTheTraderBoostForThreeDays()
        {
            Colony.Start();
            var rewards = Current.Game.GetComponent<GameComponent_VictoryRewards>();
            Colony.FightRaid(colonistsLost: 2);
            Assert.Null(Reward());
            Assert.Contains("suffered losses", Messages.log.Single());
            Assert.Equal(0.4f, rewards.GetTraderMTBFactor());
            // Timing in days D: the second raid's kills fall near tick D + 900 and the check runs
            // at 4D + 500 and 4D + 1200. The boost from the first kills near tick 300 would be
            // long over by then, so the second loss restarts the three days rather than adding to
            // them.
            Colony.Tick(GenDate.TicksPerDay);
            Colony.FightRaid(colonistsLost: 2);
            Colony.Tick(3 * GenDate.TicksPerDay - 700);
            Assert.True(rewards.HasTraderBoost);
            Colony.Tick(700);
            Assert.False(rewards.HasTraderBoost);
        }

        [Fact]
        public void RaidsAreNotResolvedUnderAnotherStorytellerOrAfterADay()
        {
            // The reward depends on the aggressive storyteller, so under ClassicStoryteller no
            // letter comes.
            Colony.Start(storyteller: "ClassicStoryteller");
            Colony.FightRaid();
            Assert.Null(Reward());

            Colony.Start();
            // The raiders die a day and 300 ticks after the raid, too late for a reward.
            Colony.FightRaid(ticksBeforeWin: GenDate.TicksPerDay + 300);
            Assert.Null(Reward());
        }
    }
}
