/*
 * Stores the player-tunable numbers used by the reward code: resource multiplier, research boost
 * strength, boost day range, and the wealth thresholds that cap the tech level of equipment
 * rewards. ExposeData saves and loads each value with the same default as its field initializer,
 * so a missing entry loads as that default.
 */
using UnityEngine;
using Verse;

namespace CustomStorytellerAdvanced
{
    public class StorytellerSettings : ModSettings
    {
        public float resourceMultiplier = 1f;
        public float researchBoostStrength = 0.5f;
        public int researchBoostMinDays = 2;
        public int researchBoostMaxDays = 5;

        /// <summary>
        /// Tech-level lookups test these in ascending order from medieval up, so they act as tiers
        /// only while each value is larger than the one before.
        /// </summary>
        public int neolithicWealthThreshold = 0;
        public int medievalWealthThreshold = 15000;
        public int industrialWealthThreshold = 50000;
        public int spacerWealthThreshold = 150000;
        public int ultraWealthThreshold = 500000;

        public override void ExposeData()
        {
            base.ExposeData();

            Scribe_Values.Look(ref resourceMultiplier, "resourceMultiplier", 1f);
            Scribe_Values.Look(ref researchBoostStrength, "researchBoostStrength", 0.5f);
            Scribe_Values.Look(ref researchBoostMinDays, "researchBoostMinDays", 2);
            Scribe_Values.Look(ref researchBoostMaxDays, "researchBoostMaxDays", 5);
            
            Scribe_Values.Look(ref neolithicWealthThreshold, "neolithicWealthThreshold", 0);
            Scribe_Values.Look(ref medievalWealthThreshold, "medievalWealthThreshold", 15000);
            Scribe_Values.Look(ref industrialWealthThreshold, "industrialWealthThreshold", 50000);
            Scribe_Values.Look(ref spacerWealthThreshold, "spacerWealthThreshold", 150000);
            Scribe_Values.Look(ref ultraWealthThreshold, "ultraWealthThreshold", 500000);
        }
    }
}
