// Stand-in for the game's storyteller: its def holds comp properties, each naming its comp class;
// every 1000 ticks each comp is asked for incidents on each map and they are executed.
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public class StorytellerDef : Def
    {
        public List<StorytellerCompProperties> comps = new List<StorytellerCompProperties>();
    }

    public class StorytellerCompProperties
    {
        public Type compClass;
    }

    public class StorytellerCompProperties_FactionInteraction : StorytellerCompProperties
    {
        public IncidentDef incident;
        public float baseIncidentsPerYear;
    }

    public class StorytellerComp
    {
        public StorytellerCompProperties props;
        public virtual IEnumerable<FiringIncident> MakeIntervalIncidents(IIncidentTarget target) => Enumerable.Empty<FiringIncident>();
        public IncidentParms GenerateParms(IncidentCategoryDef incCat, IIncidentTarget target) => StorytellerUtility.DefaultParmsNow(incCat, target);
    }

    public class StorytellerComp_FactionInteraction : StorytellerComp { }

    public class FiringIncident
    {
        public IncidentDef def;
        public StorytellerComp source;
        public IncidentParms parms;
        public FiringIncident(IncidentDef def, StorytellerComp source, IncidentParms parms) { this.def = def; this.source = source; this.parms = parms; }
    }

    public class Storyteller
    {
        public const int TickInterval = 1000;
        public StorytellerDef def;
        public List<StorytellerComp> storytellerComps;

        public Storyteller(StorytellerDef def)
        {
            this.def = def;
            storytellerComps = def.comps.Select(p =>
            {
                var comp = (StorytellerComp)Activator.CreateInstance(p.compClass);
                comp.props = p;
                return comp;
            }).ToList();
        }

        public void StorytellerTick()
        {
            if (Find.TickManager.TicksGame % TickInterval != 0) return;
            // Only maps are asked, not every incident target, and incidents go straight to
            // TryExecute, without the CanFireNow check the game's Storyteller makes before firing.
            foreach (StorytellerComp comp in storytellerComps)
                foreach (Map map in Find.Maps.ToList())
                    foreach (FiringIncident fi in comp.MakeIntervalIncidents(map).ToList())
                        fi.def.Worker.TryExecute(fi.parms);
        }
    }
}
