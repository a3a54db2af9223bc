/*
 * Fires the configured faction-interaction incident on a random schedule, which runs faster while
 * the victory component's trader boost is active. Each call works out a mean time, rolls for it,
 * and yields the incident only if it allows this target and its worker can fire.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace CustomStorytellerAdvanced
{
    public class StorytellerComp_AdaptiveTraders : StorytellerComp_FactionInteraction
    {
        protected float AdjustedMTBMultiplier()
        {
            var gameComp = Current.Game?.GetComponent<GameComponent_VictoryRewards>();
            if (gameComp != null && gameComp.HasTraderBoost)
                return gameComp.GetTraderMTBFactor();

            return 1f;
        }

        public override IEnumerable<FiringIncident> MakeIntervalIncidents(IIncidentTarget target)
        {
            var props = (StorytellerCompProperties_FactionInteraction)this.props;
            // With 4 incidents per year this gives 1/4 × 60 = 15 days, and the boost factor of 0.4
            // cuts it to 6 days.
            float mtb = 1f / props.baseIncidentsPerYear * 60f * AdjustedMTBMultiplier();

            // The mean is in days of 60000 ticks, and the roll is sized for calls made every 1000
            // ticks.
            if (!Rand.MTBEventOccurs(mtb, GenDate.TicksPerDay, 1000f))
                yield break;

            var incident = props.incident;
            if (incident == null || !incident.TargetAllowed(target))
                yield break;

            var parms = this.GenerateParms(incident.category, target);

            if (incident.Worker.CanFireNow(parms))
                yield return new FiringIncident(incident, this, parms);
        }
    }
}
