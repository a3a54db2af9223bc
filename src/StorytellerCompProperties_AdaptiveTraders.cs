/*
 * Properties type whose only job is to point the storyteller at the adaptive trader comp.
 */
using RimWorld;
using Verse;

namespace CustomStorytellerAdvanced
{
    public class StorytellerCompProperties_AdaptiveTraders : StorytellerCompProperties_FactionInteraction
    {
        public StorytellerCompProperties_AdaptiveTraders()
        {
            compClass = typeof(StorytellerComp_AdaptiveTraders);
        }
    }
}
