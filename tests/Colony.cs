// Starts a colony game on the loaded mod and plays raids the way the start program does.
using System.Linq;
using RimWorld;
using Verse;

namespace Tests
{
    public static class Colony
    {
        public static Game Start(int seed = 1, string storyteller = "CustomStoryteller_Aggressive", int gold = 3000)
        {
            _ = LoadedMod.Mod;
            Rand.Seed = seed;
            var game = Game.NewColony(DefDatabase<StorytellerDef>.GetNamed(storyteller), 5);
            var thing = ThingMaker.MakeThing(ThingDefOf.Gold);
            thing.stackCount = gold;
            if (gold > 0) GenSpawn.Spawn(thing, game.Maps[0].Center, game.Maps[0]);
            return game;
        }

        public static void Tick(int ticks)
        {
            for (int i = 0; i < ticks; i++) Find.TickManager.DoSingleTick();
        }

        public static bool Raid(float points) =>
            DefDatabase<IncidentDef>.GetNamed("RaidEnemy").Worker.TryExecute(new IncidentParms { target = Find.Maps[0], points = points });

        /// <summary>Fires a raid, kills the raiders and the given number of colonists, and lets
        /// the raid be checked.</summary>
        public static void FightRaid(int colonistsLost = 0, int ticksBeforeWin = 300)
        {
            Map map = Find.Maps[0];
            Raid(300f);
            Tick(ticksBeforeWin);
            map.mapPawns.AllPawnsSpawned.Where(p => p.Faction.hostile).ToList().ForEach(p => p.Kill());
            map.mapPawns.FreeColonistsSpawned.Take(colonistsLost).ToList().ForEach(p => p.Kill());
            Tick(300);
        }
    }
}
