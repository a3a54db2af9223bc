/*
 * Tracks each raid that fires on a player map and, once its hostiles are gone, either grants a
 * random victory reward or starts a trader boost. The raid patch calls RegisterRaid, which stores
 * a tracker holding the free colonist count at raid start. While the aggressive storyteller is
 * active, GameComponentTick counts the boost down and checks every tracker once per 250 ticks. A
 * finished raid with two or more colonists lost sets the boost countdown, which the trader comp
 * reads through GetTraderMTBFactor; otherwise a 1–100 roll picks one of four rewards. Only
 * nextRaidId and the boost countdown are saved, so raids still being tracked are lost on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace CustomStorytellerAdvanced
{
    public class GameComponent_VictoryRewards : GameComponent
    {
        /// <summary>
        /// Raids are checked once every 250 ticks, so hostile counts are samples and not read on
        /// every tick.
        /// </summary>
        private const int CheckInterval = 250;
        private const int TraderBoostDuration = 180000; // 3 days

        private int ticksSinceLastCheck = 0;
        /// <summary>
        /// The map from each tracker is read on every check, and a tracker is removed when its raid
        /// resolves, its map is gone or a day has passed.
        /// </summary>
        private Dictionary<int, RaidTracker> activeRaids = new Dictionary<int, RaidTracker>();
        private int nextRaidId = 0;
        /// <summary>
        /// A loss sets this back to the full duration, so a second loss restarts the boost and does
        /// not add to it.
        /// </summary>
        private int traderBoostTicksRemaining = 0;

        public GameComponent_VictoryRewards(Game game) { }

        public bool HasTraderBoost => traderBoostTicksRemaining > 0;

        /// <summary>
        /// The factor multiplies the trader mean time between events, so 0.4 makes trader events
        /// about 2.5 times as frequent while the boost lasts.
        /// </summary>
        public float GetTraderMTBFactor()
        {
            return HasTraderBoost ? 0.4f : 1f;
        }

        public override void GameComponentTick()
        {
            base.GameComponentTick();

            // This returns before the countdown and the raid checks. Under another storyteller the
            // boost never expires and tracked raids stay unresolved.
            if (!IsCustomStorytellerActive())
                return;

            if (traderBoostTicksRemaining > 0)
                traderBoostTicksRemaining--;

            ticksSinceLastCheck++;
            if (ticksSinceLastCheck >= CheckInterval)
            {
                ticksSinceLastCheck = 0;
                CheckForRaidVictories();
            }
        }

        private bool IsCustomStorytellerActive()
        {
            return Find.Storyteller?.def?.defName == "CustomStoryteller_Aggressive";
        }

        /// <summary>
        /// Colonist losses are later measured against the count taken here, so anyone who joins or
        /// leaves during the raid changes the result.
        /// </summary>
        public void RegisterRaid(IncidentParms parms, Map map)
        {
            if (map == null || parms == null)
                return;

            var tracker = new RaidTracker
            {
                id = nextRaidId++,
                map = map,
                startTick = Find.TickManager.TicksGame,
                raidPoints = parms.points,
                initialColonistCount = GetFreeColonistCount(map),
                hasSeenEnemies = false,
                lastEnemyCount = 0
            };

            // Ids come from nextRaidId++, so a new tracker never overwrites an existing one.
            activeRaids[tracker.id] = tracker;
        }

        private void CheckForRaidVictories()
        {
            // Removals are collected and applied after the loop because removing from a Dictionary
            // while enumerating it throws.
            List<int> toRemove = new List<int>();

            foreach (var kvp in activeRaids)
            {
                var tracker = kvp.Value;
                var map = tracker.map;

                // A tracker whose map no longer exists is dropped with no reward and no boost.
                if (map == null || !Find.Maps.Contains(map))
                {
                    toRemove.Add(kvp.Key);
                    continue;
                }

                int hostileCount = GetHostilePawnCount(map);
                int colonistCount = GetFreeColonistCount(map);
                int ticksSinceStart = Find.TickManager.TicksGame - tracker.startTick;

                if (hostileCount > 0)
                {
                    tracker.hasSeenEnemies = true;
                    tracker.lastEnemyCount = hostileCount;
                }

                // The hostile count covers the whole map, so any remaining raider keeps every
                // tracker on that map open. One clear check then resolves all of them together.
                // hasSeenEnemies stops a check made before any hostile was counted from scoring as
                // a win.
                if (hostileCount == 0 && tracker.hasSeenEnemies && ticksSinceStart > 60)
                {
                    // For example, 5 colonists at start and 3 now means 2 lost, which takes the
                    // loss branch; 1 lost, or a gain, takes the reward branch. Only spawned
                    // colonists count, so colonists away from the map also count as lost.
                    int colonistsLost = tracker.initialColonistCount - colonistCount;

                    if (colonistsLost >= 2)
                    {
                        HandleRaidLoss(map, colonistsLost);
                    }
                    else
                    {
                        GiveVictoryReward(map, tracker.raidPoints);
                    }

                    toRemove.Add(kvp.Key);
                }
                else if (ticksSinceStart > GenDate.TicksPerDay)
                {
                    toRemove.Add(kvp.Key);
                }
            }

            foreach (int id in toRemove)
            {
                activeRaids.Remove(id);
            }
        }

        private int GetHostilePawnCount(Map map)
        {
            int count = 0;
            var pawns = map.mapPawns.AllPawnsSpawned;
            for (int i = 0; i < pawns.Count; i++)
            {
                var pawn = pawns[i];
                // Downed or dead raiders and hostile animals do not keep a raid open. Raiders who
                // leave the map stop counting once they despawn.
                if (GenHostility.HostileTo(pawn, Faction.OfPlayer) && 
                    !pawn.Dead && 
                    !pawn.Downed &&
                    (pawn.RaceProps.Humanlike || pawn.RaceProps.IsMechanoid))
                {
                    count++;
                }
            }
            return count;
        }

        private int GetFreeColonistCount(Map map)
        {
            return map.mapPawns.FreeColonistsSpawnedCount;
        }

        private void HandleRaidLoss(Map map, int colonistsLost)
        {
            traderBoostTicksRemaining = TraderBoostDuration;

            Messages.Message(
                "Your colony has suffered losses. Word spreads, and traders are more likely to visit in the coming days.",
                MessageTypeDefOf.NeutralEvent,
                historical: true
            );
        }

        private void GiveVictoryReward(Map map, float raidPoints)
        {
            float wealth = map.wealthWatcher.WealthTotal;
            // Roll 1–30 gives the speed boost (30%), 31–50 instant research (20%), 51–75 materials
            // (25%) and 76–100 equipment (25%).
            int rewardRoll = Rand.RangeInclusive(1, 100);

            if (rewardRoll <= 30)
            {
                GiveResearchSpeedBoost(map);
            }
            else if (rewardRoll <= 50)
            {
                GiveInstantResearch(map);
            }
            else if (rewardRoll <= 75)
            {
                GiveMaterialReward(map, wealth);
            }
            else
            {
                GiveWeaponOrArmorReward(map, wealth, raidPoints);
            }
        }

        /// <summary>
        /// Each spawned free colonist's boost hediff is replaced with a fresh one, so no colonist
        /// holds two. The map component times the boost and strips the hediffs at the end. The
        /// speedup itself comes from the research prefix and the stat part, which check for the
        /// hediff. For example, a roll of 3 days gives 180000 ticks.
        /// </summary>
        private void GiveResearchSpeedBoost(Map map)
        {
            var settings = StorytellerMod.settings;
            int durationDays = Rand.RangeInclusive(settings.researchBoostMinDays, settings.researchBoostMaxDays);
            int boostTicks = GenDate.TicksPerDay * durationDays;

            var pawns = map.mapPawns.FreeColonistsSpawned;
            var hediffDef = DefDatabase<HediffDef>.GetNamed("VictoryResearchBoost");
            
            for (int i = 0; i < pawns.Count; i++)
            {
                var pawn = pawns[i];
                var existingHediff = pawn.health.hediffSet.GetFirstHediffOfDef(hediffDef);
                if (existingHediff != null)
                {
                    pawn.health.RemoveHediff(existingHediff);
                }
                
                Hediff hediff = HediffMaker.MakeHediff(hediffDef, pawn);
                hediff.Severity = 1f;
                pawn.health.AddHediff(hediff);
            }

            var boostComp = map.GetComponent<MapComponent_ResearchBoost>();
            if (boostComp == null)
            {
                boostComp = new MapComponent_ResearchBoost(map);
                map.components.Add(boostComp);
            }
            // AddBoost adds to any time left, so 2 days left plus a new 3-day boost removes the
            // hediffs after 5 days, while the letter says 3.
            boostComp.AddBoost(boostTicks);

            // A strength of 0.5 is shown as 50%.
            int boostPercent = Mathf.RoundToInt(settings.researchBoostStrength * 100);
            Find.LetterStack.ReceiveLetter(
                "Victory Reward: Research Boost",
                "Your victory has inspired your researchers! Research speed increased by " + boostPercent + "% for the next " + durationDays + " days.",
                LetterDefOf.PositiveEvent,
                new TargetInfo(map.Center, map)
            );
        }

        /// <summary>
        /// Each eligible project replaces the current pick with 50% chance, so later projects in
        /// the def list are favoured. With three candidates the last is picked half the time and
        /// the other two a quarter each.
        /// </summary>
        private void GiveInstantResearch(Map map)
        {
            var availableProjects = DefDatabase<ResearchProjectDef>.AllDefsListForReading;
            ResearchProjectDef selectedResearch = null;

            for (int i = 0; i < availableProjects.Count; i++)
            {
                var project = availableProjects[i];
                if (project.CanStartNow && project.baseCost <= 3000f)
                {
                    if (selectedResearch == null || Rand.Value < 0.5f)
                    {
                        selectedResearch = project;
                    }
                }
            }

            if (selectedResearch == null)
            {
                // A wealth of 1 gives a scale factor of about 0.032. Steel's 150–250 shrinks to
                // about 5–8, so at a multiplier of 1 the floor of 10 decides the amount.
                GiveMaterialReward(map, 1f);
                return;
            }

            // The built-in completion letter is turned off because the custom letter below
            // replaces it.
            Find.ResearchManager.FinishProject(selectedResearch, doCompletionLetter: false);

            Find.LetterStack.ReceiveLetter(
                "Victory Reward: Instant Research",
                "Your victory has yielded technical insights! Your researchers have completed: " + selectedResearch.LabelCap,
                LetterDefOf.PositiveEvent,
                new TargetInfo(map.Center, map)
            );
        }

        private void GiveMaterialReward(Map map, float wealth)
        {
            var settings = StorytellerMod.settings;
            float mult = settings.resourceMultiplier;
            // Rewards grow with the square root of wealth. At 40000 wealth the factor is about
            // 6.32, so a steel roll of 200 with multiplier 1 gives about 1265; at 0 wealth every
            // amount is 0 before the floor.
            float scaleFactor = Mathf.Sqrt(wealth / 1000f);

            // All four amounts are rolled, but only the randomly chosen entry is dropped.
            var materials = new List<(ThingDef, int)>
            {
                (ThingDefOf.Steel, Mathf.RoundToInt(Rand.Range(150, 250) * scaleFactor * mult)),
                (ThingDefOf.Plasteel, Mathf.RoundToInt(Rand.Range(30, 70) * scaleFactor * mult)),
                (ThingDefOf.ComponentIndustrial, Mathf.RoundToInt(Rand.Range(8, 15) * scaleFactor * mult)),
                (ThingDefOf.Gold, Mathf.RoundToInt(Rand.Range(15, 35) * scaleFactor * mult))
            };

            var material = materials.RandomElement();
            // The floor of 10 is applied only to the chosen entry, and the raised amount is used
            // for both the stack and the letter.
            material.Item2 = Mathf.Max(material.Item2, 10);

            IntVec3 dropSpot = DropCellFinder.TradeDropSpot(map);
            Thing thing = ThingMaker.MakeThing(material.Item1);
            thing.stackCount = material.Item2;
            DropPodUtility.DropThingsNear(dropSpot, map, new List<Thing> { thing }, 110, false, false, false, allowFogged: true);

            Find.LetterStack.ReceiveLetter(
                "Victory Reward: Resources",
                $"Supplies have arrived! {material.Item2}x {material.Item1.LabelCap} dropped near your base as a reward for your victory.",
                LetterDefOf.PositiveEvent,
                new TargetInfo(dropSpot, map)
            );
        }

        /// <summary>
        /// Thresholds are checked in ascending order, and the first one the wealth is below sets
        /// the cap. With the defaults, 40000 wealth fails the 15000 check, passes the 50000 check
        /// and gives Medieval.
        /// </summary>
        private TechLevel GetTechLevelForWealth(float wealth)
        {
            var settings = StorytellerMod.settings;
            if (wealth < settings.medievalWealthThreshold) return TechLevel.Neolithic;
            if (wealth < settings.industrialWealthThreshold) return TechLevel.Medieval;
            if (wealth < settings.spacerWealthThreshold) return TechLevel.Industrial;
            if (wealth < settings.ultraWealthThreshold) return TechLevel.Spacer;
            return TechLevel.Ultra;
        }

        /// <summary>
        /// The pool holds weapons or apparel at or below the wealth tech cap that are worth more
        /// than 100. An empty pool falls back to materials scaled by the real wealth.
        /// </summary>
        private void GiveWeaponOrArmorReward(Map map, float wealth, float raidPoints)
        {
            TechLevel maxTechLevel = GetTechLevelForWealth(wealth);

            var allDefs = DefDatabase<ThingDef>.AllDefsListForReading;
            var weaponPool = new List<ThingDef>();

            for (int i = 0; i < allDefs.Count; i++)
            {
                var def = allDefs[i];
                if ((def.IsWeapon || def.IsApparel) && 
                    def.techLevel <= maxTechLevel && 
                    def.BaseMarketValue > 100f &&
                    !def.IsCorpse)
                {
                    weaponPool.Add(def);
                }
            }

            if (weaponPool.Count == 0)
            {
                GiveMaterialReward(map, wealth);
                return;
            }

            var reward = weaponPool.RandomElement();
            // A weapon reward gives 1–2 copies of the same def and apparel gives 1. Each copy
            // rolls its own stuff and quality.
            int count = reward.IsWeapon ? Rand.RangeInclusive(1, 2) : 1;

            IntVec3 dropSpot = DropCellFinder.TradeDropSpot(map);
            List<Thing> things = new List<Thing>();

            for (int i = 0; i < count; i++)
            {
                Thing thing = ThingMaker.MakeThing(reward, GenStuff.RandomStuffFor(reward));
                var quality = thing.TryGetComp<CompQuality>();
                if (quality != null)
                {
                    QualityCategory setQuality = DetermineQuality(wealth);
                    quality.SetQuality(setQuality, ArtGenerationContext.Outsider);
                }
                things.Add(thing);
            }

            DropPodUtility.DropThingsNear(dropSpot, map, things, 110, false, false, false, allowFogged: true);

            Find.LetterStack.ReceiveLetter(
                "Victory Reward: Equipment",
                $"Equipment crates have arrived! {count}x {reward.LabelCap} dropped near your base.",
                LetterDefOf.PositiveEvent,
                new TargetInfo(dropSpot, map)
            );
        }

        /// <summary>
        /// Quality tiers rise with wealth, and below 10000 the game's base generator decides. In
        /// the top tier the roll has 101 values and 10 of them are Legendary, so about 9.9% are
        /// Legendary and the rest Masterwork.
        /// </summary>
        private QualityCategory DetermineQuality(float wealth)
        {
            if (wealth < 10000f)
                return QualityUtility.GenerateQualityBaseGen();

            if (wealth < 30000f)
                return Rand.Bool ? QualityCategory.Normal : QualityCategory.Good;

            if (wealth < 60000f)
                return Rand.Bool ? QualityCategory.Good : QualityCategory.Excellent;

            if (wealth < 100000f)
                return Rand.Bool ? QualityCategory.Excellent : QualityCategory.Masterwork;

            return Rand.RangeInclusive(0, 100) < 10 ? QualityCategory.Legendary : QualityCategory.Masterwork;
        }

        /// <summary>
        /// activeRaids and ticksSinceLastCheck are not written here, so raids in progress at save
        /// time get no outcome after loading.
        /// </summary>
        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref nextRaidId, "nextRaidId", 0);
            Scribe_Values.Look(ref traderBoostTicksRemaining, "traderBoostTicksRemaining", 0);
        }

        /// <summary>
        /// Snapshot of one raid at registration, updated in place by each check until the raid is
        /// resolved or dropped.
        /// </summary>
        private class RaidTracker
        {
            public int id;
            public Map map;
            public int startTick;
            public float raidPoints;
            public int initialColonistCount;
            public bool hasSeenEnemies;
            public int lastEnemyCount;
        }
    }
}
