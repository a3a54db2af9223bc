/*
 * Options set in XML for the research-scaled threat comp: incident category, earliest day, allowed
 * and disallowed target tags, and mean days between threats, which defaults to 5.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace CustomStorytellerAdvanced
{
    public class StorytellerCompProperties_ResearchScaledThreats : StorytellerCompProperties
    {
        public IncidentCategoryDef category;
        public float minDaysPassed;
        public List<IncidentTargetTagDef> allowedTargetTags;
        public List<IncidentTargetTagDef> disallowedTargetTags;
        public float mtbDays = 5f;

        public StorytellerCompProperties_ResearchScaledThreats()
        {
            compClass = typeof(StorytellerComp_ResearchScaledThreats);
        }
    }
}
