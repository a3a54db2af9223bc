/*
 * Times the victory research boost on one map, and when time runs out removes the boost hediff
 * from the map's spawned free colonists. AddBoost adds to any time remaining, and the remaining
 * count is saved with the map.
 */
using RimWorld;
using Verse;

namespace CustomStorytellerAdvanced
{
    public class MapComponent_ResearchBoost : MapComponent
    {
        private int boostTicksRemaining = 0;

        public MapComponent_ResearchBoost(Map map) : base(map) { }

        public void AddBoost(int ticks)
        {
            boostTicksRemaining += ticks;
        }

        public override void MapComponentTick()
        {
            base.MapComponentTick();

            // Removal runs once, on the tick the count goes from 1 to 0. Colonists not spawned on
            // the map at that moment keep their hediff.
            if (boostTicksRemaining > 0)
            {
                boostTicksRemaining--;
                
                if (boostTicksRemaining == 0)
                {
                    RemoveBoostHediffs();
                }
            }
        }

        private void RemoveBoostHediffs()
        {
            var hediffDef = DefDatabase<HediffDef>.GetNamed("VictoryResearchBoost");
            var pawns = map.mapPawns.FreeColonistsSpawned;
            
            for (int i = 0; i < pawns.Count; i++)
            {
                var pawn = pawns[i];
                var hediff = pawn.health.hediffSet.GetFirstHediffOfDef(hediffDef);
                if (hediff != null)
                {
                    pawn.health.RemoveHediff(hediff);
                }
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref boostTicksRemaining, "boostTicksRemaining", 0);
        }
    }
}
