/*
 * Generates threats whose points scale with the colony's finished research: weapon-related
 * projects push points up and leisure ones pull them down. MakeIntervalIncidents filters by day
 * passed, target tags and a minimum gap since the last fire, then rolls the mean time. It builds
 * parms with the scaled points and picks an incident of the category by base chance, and
 * lastFireTick is updated only when an incident is yielded.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace CustomStorytellerAdvanced
{
    public class StorytellerComp_ResearchScaledThreats : StorytellerComp
    {
        /// <summary>
        /// Starting at -9999 means that, with 5 mtb days, the gap check passes only once TicksGame
        /// reaches 290001.
        /// </summary>
        private float lastFireTick = -9999f;

        private StorytellerCompProperties_ResearchScaledThreats Props => (StorytellerCompProperties_ResearchScaledThreats)props;

        public override IEnumerable<FiringIncident> MakeIntervalIncidents(IIncidentTarget target)
        {
            if (GenDate.DaysPassed < Props.minDaysPassed)
                yield break;

            if (Props.allowedTargetTags != null && !Props.allowedTargetTags.Any(t => target.IncidentTargetTags().Contains(t)))
                yield break;

            if (Props.disallowedTargetTags != null && Props.disallowedTargetTags.Any(t => target.IncidentTargetTags().Contains(t)))
                yield break;

            float mtb = Props.mtbDays;
            // This hard gap comes before the random roll, so on average threats come about twice
            // mtbDays apart, not once.
            if (Find.TickManager.TicksGame - lastFireTick < mtb * GenDate.TicksPerDay)
                yield break;

            if (!Rand.MTBEventOccurs(mtb, GenDate.TicksPerDay, 1000f))
                yield break;

            IncidentParms parms = GenerateParms(Props.category, target);
            if (parms == null)
                yield break;

            // Candidates are the category's incidents whose workers can fire with these
            // already-scaled parms, weighted by baseChance.
            IncidentDef incident = IncidentWithResearchScaling(Props.category, parms);
            if (incident == null)
                yield break;

            lastFireTick = Find.TickManager.TicksGame;
            yield return new FiringIncident(incident, this, parms);
        }

        private IncidentParms GenerateParms(IncidentCategoryDef category, IIncidentTarget target)
        {
            IncidentParms parms = StorytellerUtility.DefaultParmsNow(category, target);
            parms.points *= GetResearchDifficultyMultiplier();
            return parms;
        }

        private IncidentDef IncidentWithResearchScaling(IncidentCategoryDef category, IncidentParms parms)
        {
            return (from d in DefDatabase<IncidentDef>.AllDefs
                    where d.category == category && d.Worker.CanFireNow(parms)
                    select d).TryRandomElementByWeight(d => d.baseChance, out IncidentDef result) ? result : null;
        }

        /// <summary>
        /// Finished projects are sorted into weapon, cosmetic and other, and each group's
        /// multiplier is weighted by its share. For example, 10 weapon, 5 cosmetic and 25 other
        /// give 1.8×0.25 + 0.85×0.125 + 1.02×0.625 ≈ 1.19, or ≈ 1.16 when other rolls 0.98.
        /// </summary>
        private float GetResearchDifficultyMultiplier()
        {
            int weaponResearch = 0;
            int cosmeticResearch = 0;
            int otherResearch = 0;

            var allDefs = DefDatabase<ResearchProjectDef>.AllDefsListForReading;
            for (int i = 0; i < allDefs.Count; i++)
            {
                var project = allDefs[i];
                if (!project.IsFinished)
                    continue;

                var (isWeapon, isCosmetic) = GetResearchTags(project);
                if (isWeapon)
                    weaponResearch++;
                else if (isCosmetic)
                    cosmeticResearch++;
                else
                    otherResearch++;
            }

            int totalResearch = weaponResearch + cosmeticResearch + otherResearch;
            if (totalResearch == 0)
                return 1f;

            float weaponMult = 1f + (weaponResearch * 0.08f);
            float cosmeticMult = 1f - (cosmeticResearch * 0.03f);
            // This multiplier is rolled again on every call, so the same research can give
            // slightly different points.
            float otherMult = Rand.Bool ? 1.02f : 0.98f;

            float weightedAvg = (weaponMult * (weaponResearch / (float)totalResearch)) +
                               (cosmeticMult * (cosmeticResearch / (float)totalResearch)) +
                               (otherMult * (otherResearch / (float)totalResearch));

            // The clamp keeps the result between 0.7 and 2.5 however many projects fall into a
            // group.
            return UnityEngine.Mathf.Clamp(weightedAvg, 0.7f, 2.5f);
        }

        /// <summary>
        /// Tags come from substring matches in the lowercased defName and label, so a keyword found
        /// anywhere in a name counts.
        /// </summary>
        private (bool isWeapon, bool isCosmetic) GetResearchTags(ResearchProjectDef research)
        {
            string defName = research.defName.ToLower();
            string label = research.label.ToLower();

            bool isWeapon = defName.Contains("weapon") || defName.Contains("armor") || 
                           defName.Contains("gun") || defName.Contains("rifle") || 
                           defName.Contains("blade") || defName.Contains("sword") || 
                           defName.Contains("shield") || defName.Contains("turret") || 
                           defName.Contains("ied") || defName.Contains("mortar") || 
                           defName.Contains("explosive") || defName.Contains("charge") ||
                           label.Contains("weapon") || label.Contains("armor") || 
                           label.Contains("gun") || label.Contains("rifle") || 
                           label.Contains("blade") || label.Contains("turret");

            bool isCosmetic = defName.Contains("art") || defName.Contains("furniture") || 
                             defName.Contains("bed") || defName.Contains("floor") || 
                             defName.Contains("recreation") || defName.Contains("joy") || 
                             defName.Contains("brewing") || defName.Contains("sculpture") ||
                             defName.Contains("carpet") || label.Contains("art") || 
                             label.Contains("furniture") || label.Contains("recreation");

            // A project that matches both lists counts as weapon research only.
            if (isWeapon && isCosmetic)
                isCosmetic = false;

            return (isWeapon, isCosmetic);
        }
    }
}
