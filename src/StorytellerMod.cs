/*
 * Builds the in-game settings page for the add-on. The constructor loads the saved settings into a
 * static field that other code can read. Each time the window is drawn, a vertical listing stacks
 * labels above sliders, and every slider's return value is written straight back into that
 * settings object.
 */
using HarmonyLib;
using Verse;
using UnityEngine;

namespace CustomStorytellerAdvanced
{
    public class StorytellerMod : Mod
    {
        /// <summary>
        /// Assigned once in the constructor, so it stays null until the mod has been constructed.
        /// </summary>
        public static StorytellerSettings settings;

        public StorytellerMod(ModContentPack content) : base(content)
        {
            settings = GetSettings<StorytellerSettings>();
        }

        public override string SettingsCategory() => "Rampage Storyteller";

        /// <summary>
        /// Runs on every GUI frame while the window is open, so a slider change takes effect in the
        /// settings object immediately.
        /// </summary>
        public override void DoSettingsWindowContents(Rect inRect)
        {
            var listing = new Listing_Standard();
            // Begin and End must be paired, and each GetRect moves the listing's cursor down, so
            // the order of calls is the order on screen.
            listing.Begin(inRect);
            listing.Gap(12f);

            // Resource Multiplier
            Widgets.Label(listing.GetRect(30f), "RESOURCE REWARDS");
            listing.Gap(4f);
            Widgets.Label(listing.GetRect(22f), "Resource multiplier: " + settings.resourceMultiplier.ToString("F1") + "x");
            settings.resourceMultiplier = Widgets.HorizontalSlider(listing.GetRect(22f),
                settings.resourceMultiplier, 0.1f, 5.0f, false, "Resource Multiplier");
            listing.Gap(12f);

            // Research Boost
            Widgets.Label(listing.GetRect(30f), "RESEARCH BOOST");
            listing.Gap(4f);
            // Shows the stored fraction as a percentage, for example 0.5 displays as "+50%".
            Widgets.Label(listing.GetRect(22f), "Boost strength: +" + (settings.researchBoostStrength * 100).ToString("F0") + "%");
            settings.researchBoostStrength = Widgets.HorizontalSlider(listing.GetRect(22f),
                settings.researchBoostStrength, 0.1f, 2.0f, false, "Boost Strength");
            Widgets.Label(listing.GetRect(22f), "Min duration (days): " + settings.researchBoostMinDays.ToString());
            // The int cast truncates the float slider value, so a drag to 3.9 stores 3.
            settings.researchBoostMinDays = (int)Widgets.HorizontalSlider(listing.GetRect(22f),
                settings.researchBoostMinDays, 1, 10, false);
            Widgets.Label(listing.GetRect(22f), "Max duration (days): " + settings.researchBoostMaxDays.ToString());
            // The lower end of this slider is the current minimum, so the maximum's range shifts
            // as the minimum changes.
            settings.researchBoostMaxDays = (int)Widgets.HorizontalSlider(listing.GetRect(22f),
                settings.researchBoostMaxDays, settings.researchBoostMinDays, 20, false);
            listing.Gap(12f);

            // Tech Level Thresholds
            Widgets.Label(listing.GetRect(30f), "TECH LEVEL THRESHOLDS");
            listing.Gap(4f);
            Widgets.Label(listing.GetRect(22f), "Neolithic wealth: " + settings.neolithicWealthThreshold);
            // Each stage's slider has its own range, growing from 0–10000 here to 0–1000000 for
            // the last stage, and is truncated to an int.
            settings.neolithicWealthThreshold = (int)Widgets.HorizontalSlider(listing.GetRect(22f),
                settings.neolithicWealthThreshold, 0, 10000, false);
            Widgets.Label(listing.GetRect(22f), "Medieval wealth: " + settings.medievalWealthThreshold);
            settings.medievalWealthThreshold = (int)Widgets.HorizontalSlider(listing.GetRect(22f),
                settings.medievalWealthThreshold, 0, 100000, false);
            Widgets.Label(listing.GetRect(22f), "Industrial wealth: " + settings.industrialWealthThreshold);
            settings.industrialWealthThreshold = (int)Widgets.HorizontalSlider(listing.GetRect(22f),
                settings.industrialWealthThreshold, 0, 200000, false);
            Widgets.Label(listing.GetRect(22f), "Spacer wealth: " + settings.spacerWealthThreshold);
            settings.spacerWealthThreshold = (int)Widgets.HorizontalSlider(listing.GetRect(22f),
                settings.spacerWealthThreshold, 0, 500000, false);
            Widgets.Label(listing.GetRect(22f), "Ultra wealth: " + settings.ultraWealthThreshold);
            settings.ultraWealthThreshold = (int)Widgets.HorizontalSlider(listing.GetRect(22f),
                settings.ultraWealthThreshold, 0, 1000000, false);

            listing.Gap(12f);
            listing.End();
            // Runs after End has closed the listing.
            base.DoSettingsWindowContents(inRect);
        }
    }
}
