// Stand-in for the game's running game: the game and its components, the maps with their
// components, pawns and things, the tick loop, Find and Current, and saving and loading a game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RimWorld;

namespace Verse
{
    /// <summary>
    /// Ticking here runs only map components, game components and the storyteller. Saving writes
    /// only the storyteller, map count, tick count and component data, while the game also ticks
    /// and saves things, pawns and much more.
    /// </summary>
    public abstract class GameComponent : IExposable
    {
        public virtual void GameComponentTick() { }
        public virtual void ExposeData() { }
    }

    public abstract class MapComponent : IExposable
    {
        public Map map;
        protected MapComponent(Map map) { this.map = map; }
        public virtual void MapComponentTick() { }
        public virtual void ExposeData() { }
    }

    public class TickManager
    {
        public int TicksGame;

        public void DoSingleTick()
        {
            TicksGame++;
            Game game = Current.Game;
            foreach (Map map in game.Maps.ToList()) map.MapPostTick();
            foreach (GameComponent component in game.components) component.GameComponentTick();
            game.storyteller.StorytellerTick();
        }
    }

    public class Game : IExposable
    {
        public readonly List<GameComponent> components;
        public readonly List<Map> Maps = new List<Map>();
        public readonly TickManager tickManager = new TickManager();
        public readonly ResearchManager researchManager = new ResearchManager();
        public readonly LetterStack letterStack = new LetterStack();
        public readonly Faction playerFaction = new Faction { name = "Colony" };
        public readonly Faction enemyFaction = new Faction { name = "Raiders", hostile = true };
        public Storyteller storyteller;

        public Game(StorytellerDef storytellerDef)
        {
            Current.Game = this;
            Messages.log.Clear();
            storyteller = new Storyteller(storytellerDef);
            components = GenTypes.AllSubclassesNonAbstract(typeof(GameComponent))
                .Select(t => (GameComponent)Activator.CreateInstance(t, this)).ToList();
        }

        /// <summary>Starts a new game with one colony map holding the given number of colonists.</summary>
        public static Game NewColony(StorytellerDef storytellerDef, int colonists)
        {
            var game = new Game(storytellerDef);
            var map = new Map();
            game.Maps.Add(map);
            for (int i = 0; i < colonists; i++)
                GenSpawn.Spawn(new Pawn { Faction = game.playerFaction, label = "Colonist " + (i + 1) }, map.Center, map);
            return game;
        }

        public T GetComponent<T>() where T : GameComponent => components.OfType<T>().FirstOrDefault();

        public void ExposeData()
        {
            string storytellerName = storyteller.def.defName;
            int mapCount = Maps.Count;
            Scribe_Values.Look(ref storytellerName, "storyteller");
            Scribe_Values.Look(ref mapCount, "maps");
            Scribe_Values.Look(ref tickManager.TicksGame, "ticksGame");
            foreach (GameComponent component in components)
                ExposeNode(component.GetType().FullName, component);
            for (int i = 0; i < Maps.Count; i++)
                foreach (MapComponent component in Maps[i].components)
                    ExposeNode("map" + i + "." + component.GetType().FullName, component);
        }

        private static void ExposeNode(string name, IExposable obj)
        {
            Scribe.EnterNode(name);
            obj.ExposeData();
            Scribe.ExitNode();
        }

        public void Save(string path) => Scribe.SaveToFile(path, "savegame", this);

        /// <summary>Loads a saved game: a new game under its storyteller with as many maps, whose
        /// game and map components read their data back.</summary>
        public static Game Load(string path)
        {
            XElement root = XElement.Load(path);
            var game = new Game(DefDatabase<StorytellerDef>.GetNamed((string)root.Element("storyteller")));
            for (int i = 0; i < (int)root.Element("maps"); i++) game.Maps.Add(new Map());
            Scribe.LoadFromFile(path, game);
            return game;
        }
    }

    public static class Current
    {
        public static Game Game;
    }

    public static class Find
    {
        public static Storyteller Storyteller => Current.Game?.storyteller;
        public static TickManager TickManager => Current.Game.tickManager;
        public static List<Map> Maps => Current.Game.Maps;
        public static LetterStack LetterStack => Current.Game.letterStack;
        public static ResearchManager ResearchManager => Current.Game.researchManager;
    }

    public class Map : IIncidentTarget
    {
        public IntVec3 Size = new IntVec3(250, 1, 250);
        public readonly List<Thing> things = new List<Thing>();
        public readonly List<MapComponent> components;
        public readonly MapPawns mapPawns;
        public readonly WealthWatcher wealthWatcher;

        public Map()
        {
            mapPawns = new MapPawns(this);
            wealthWatcher = new WealthWatcher(this);
            components = GenTypes.AllSubclassesNonAbstract(typeof(MapComponent))
                .Select(t => (MapComponent)Activator.CreateInstance(t, this)).ToList();
        }

        public IntVec3 Center => new IntVec3(Size.x / 2, 0, Size.z / 2);
        public T GetComponent<T>() where T : MapComponent => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Wealth here is item value plus a fixed 5000 for each free colonist. The game derives it
        /// instead from its wealth watcher's item, building and pawn wealth.
        /// </summary>
        public float PlayerWealthForStoryteller => wealthWatcher.WealthTotal + 5000f * mapPawns.FreeColonistsSpawnedCount;

        public IEnumerable<IncidentTargetTagDef> IncidentTargetTags()
        {
            yield return DefDatabase<IncidentTargetTagDef>.GetNamed("Map_PlayerHome");
        }

        public void MapPostTick()
        {
            foreach (MapComponent component in components.ToList()) component.MapComponentTick();
        }
    }

    public class MapPawns
    {
        private readonly Map map;
        public MapPawns(Map map) { this.map = map; }

        public List<Pawn> AllPawnsSpawned => map.things.OfType<Pawn>().ToList();
        public List<Pawn> FreeColonistsSpawned =>
            map.things.OfType<Pawn>().Where(p => p.Faction == Faction.OfPlayer && p.RaceProps.Humanlike).ToList();
        public int FreeColonistsSpawnedCount => FreeColonistsSpawned.Count;
    }

    public class WealthWatcher
    {
        private readonly Map map;
        public WealthWatcher(Map map) { this.map = map; }

        /// <summary>The market value of every item on the map.</summary>
        public float WealthTotal => map.things.Where(t => !(t is Pawn)).Sum(t => t.MarketValue * t.stackCount);
    }
}
