// The start program: does the game's part. It loads the mod folder through the stand-in of the
// game, shows the settings page, starts a colony under CustomStoryteller_Aggressive, runs it for
// some in-game days and prints every letter and message. Where the game's combat would decide a
// raid, raiders are downed or killed a while after they arrive; the second raid also kills two
// colonists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;

// Drives the mod through one scripted colony run. After the mod loads and its patched methods and
// settings page are printed, one raid is forced and a five-colonist game is ticked for 20 in-game
// days. Each tick prints only the letters and messages added since the last tick, and counts
// ThreatBig letters as raids. Every 1000 ticks a colonist researches, and every 500 ticks Fight
// resolves raiders; Fight shares the arrivals map and the raid count with the loop.
string modFolder = args.Length > 0 ? args[0] : FindModFolder(AppContext.BaseDirectory);
// Points the settings file at a temp folder, so the file that dialog.Close writes lands there.
GenFilePaths.ConfigFolderPath = Path.Combine(Path.GetTempPath(), "storyteller-start", "Config");
Rand.Seed = 8;

Mod mod = ModLoader.Load(modFolder);
Console.WriteLine("Loaded " + mod.Content.Name + " from " + mod.Content.RootDir);
foreach (var method in Harmony.GetAllPatchedMethods())
    Console.WriteLine("Patched: " + method.DeclaringType.Name + "." + method.Name);

var dialog = new Dialog_ModSettings(mod);
dialog.Draw().ForEach(Console.WriteLine);
dialog.Close();

var storyteller = DefDatabase<StorytellerDef>.GetNamed("CustomStoryteller_Aggressive");
var game = Game.NewColony(storyteller, 5);
Map map = game.Maps[0];
Console.WriteLine("\nGame started under " + storyteller.LabelCap + " with comps: " +
    string.Join(", ", game.storyteller.storytellerComps.Select(c => c.GetType().Name)));
var gold = ThingMaker.MakeThing(ThingDefOf.Gold);
gold.stackCount = 3000;
// The gold adds to the map's item wealth, which raises the points of every raid built from
// DefaultParmsNow.
GenSpawn.Spawn(gold, map.Center, map);

var researchSpeed = DefDatabase<StatDef>.GetNamed("ResearchSpeed");
var boost = DefDatabase<HediffDef>.GetNamed("VictoryResearchBoost");
var arrivals = new Dictionary<Pawn, int>();
int letters = 0, messages = 0, raids = 0;
const int Days = 20;

// One raid is forced before the first tick. Its points are a hundredth of the storyteller wealth.
// Five colonists alone give 25000 wealth, so 250 points, so two raiders; the gold adds to that.
DefDatabase<IncidentDef>.GetNamed("RaidEnemy").Worker.TryExecute(StorytellerUtility.DefaultParmsNow(null, map));
for (int tick = 1; tick <= Days * GenDate.TicksPerDay; tick++)
{
    game.tickManager.DoSingleTick();
    string when = "Day " + (tick / (float)GenDate.TicksPerDay).ToString("F2") + ": ";
    // letters and messages hold the index of the first entry not yet printed, so each pass prints
    // only what arrived during this tick.
    for (; letters < game.letterStack.letters.Count; letters++)
    {
        Letter letter = game.letterStack.letters[letters];
        Console.WriteLine(when + letter);
        if (letter.def == LetterDefOf.ThreatBig) raids++;
        if (letter.label.Contains("Research Boost"))
            Console.WriteLine("  " + map.mapPawns.FreeColonistsSpawned[0].GetStatExplanation(researchSpeed).Replace("\n", "\n  "));
    }
    for (; messages < Messages.log.Count; messages++)
        Console.WriteLine(when + "Message " + Messages.log[messages]);

    // A project is chosen only when none is current: the first one that CanStartNow.
    if (tick % 1000 == 0 && map.mapPawns.FreeColonistsSpawned.FirstOrDefault() is Pawn researcher)
    {
        var research = game.researchManager;
        research.currentProj ??= DefDatabase<ResearchProjectDef>.AllDefs.FirstOrDefault(p => p.CanStartNow);
        research.ResearchPerformed(10f, researcher);
    }
    if (tick % 500 == 0)
        Fight(map, tick);
}

var boosted = map.mapPawns.FreeColonistsSpawned.Count(p => p.health.hediffSet.GetFirstHediffOfDef(boost) != null);
Console.WriteLine($"\nAfter {Days} days: {raids} raids, {map.mapPawns.FreeColonistsSpawnedCount} colonists, {boosted} boosted, wealth {map.wealthWatcher.WealthTotal:F0}");
Console.WriteLine("Things on the map: " + string.Join(", ", map.things.Where(t => !(t is Pawn))));

string save = Path.Combine(Path.GetTempPath(), "storyteller-start", "game.xml");
game.Save(save);
// Game.Load builds a new Game, whose constructor makes it Current.Game and clears Messages.log.
var loaded = Game.Load(save);
Console.WriteLine("Saved and loaded the game at tick " + loaded.tickManager.TicksGame + ":");
Console.WriteLine(File.ReadAllText(save));

// Handles each hostile pawn that is still standing. The first call that sees it records that tick
// in arrivals. Once 1500 ticks have passed, it is killed or downed at random, so downed ones drop
// out of later queries. Raiders from the forced raid are first seen at tick 500 and resolved at
// tick 2000.
void Fight(Map map, int tick)
{
    foreach (Pawn raider in map.mapPawns.AllPawnsSpawned.Where(p => GenHostility.HostileTo(p, Faction.OfPlayer) && !p.Downed))
    {
        if (!arrivals.TryGetValue(raider, out int arrived))
            arrivals[raider] = tick;
        else if (tick - arrived >= 1500)
        {
            // Once exactly two raids have been counted, resolving a raider kills two colonists.
            // With five colonists that leaves three, so the check fails afterwards.
            if (raids == 2 && map.mapPawns.FreeColonistsSpawnedCount > 3)
                map.mapPawns.FreeColonistsSpawned.Take(2).ToList().ForEach(p => p.Kill());
            if (Rand.Bool) raider.Kill(); else raider.Downed = true;
        }
    }
}

// Walks up from dir to the first folder holding About/About.xml, and falls back to the working
// directory.
static string FindModFolder(string dir)
{
    for (; dir != null; dir = Path.GetDirectoryName(dir))
        if (File.Exists(Path.Combine(dir, "About", "About.xml"))) return dir;
    return Directory.GetCurrentDirectory();
}
