/*
 * Checks the mod's settings page. Slider values from a drawn page are written back truncated and
 * clamped. The settings saved when the page closes are read again when the mod starts, with
 * defaults for entries that are missing.
 */
using System.Collections.Generic;
using System.IO;
using CustomStorytellerAdvanced;
using Verse;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        [Fact]
        public void DraggedSlidersAreWrittenBackTruncatedAndClampedToTheirRange()
        {
            var dialog = new Dialog_ModSettings(LoadedMod.Mod);
            Assert.Equal("== Rampage Storyteller ==", dialog.Draw()[0]);
            // Slider 0 is the resource multiplier and slider 8 the ultra wealth threshold. Slider
            // 2 (min days) truncates 3.9 to 3, and slider 3 (max days) raises 1 to its lower bound
            // 3. Slider 8 cuts 2e6 to 1000000, and the strength is left at 0.5.
            var page = dialog.Draw(new Dictionary<int, float> { [0] = 2.5f, [2] = 3.9f, [3] = 1f, [8] = 2e6f });
            var settings = StorytellerMod.settings;
            Assert.Equal(2.5f, settings.resourceMultiplier);
            Assert.Equal(3, settings.researchBoostMinDays);
            Assert.Equal(3, settings.researchBoostMaxDays);
            Assert.Equal(1000000, settings.ultraWealthThreshold);
            Assert.Contains("  slider 3: 3 [3 .. 20]", page);
            Assert.Equal(0.5f, settings.researchBoostStrength);
            // The settings are static and shared, so each test restores the defaults for the
            // others.
            LoadedMod.ResetSettings();
        }

        [Fact]
        public void ClosedPageIsLoadedOnTheNextStartAndMissingEntriesGiveDefaults()
        {
            var mod = LoadedMod.Mod;
            StorytellerMod.settings.resourceMultiplier = 3f;
            StorytellerMod.settings.spacerWealthThreshold = 7;
            // Closing the page saves the settings, and constructing StorytellerMod again reads
            // them back.
            new Dialog_ModSettings(mod).Close();
            new StorytellerMod(mod.Content);
            Assert.Equal(3f, StorytellerMod.settings.resourceMultiplier);
            Assert.Equal(7, StorytellerMod.settings.spacerWealthThreshold);

            string file = Directory.GetFiles(GenFilePaths.ConfigFolderPath)[0];
            // With only resourceMultiplier in the file, spacerWealthThreshold must fall back to
            // its default of 150000.
            File.WriteAllText(file, "<SettingsBlock><resourceMultiplier>3</resourceMultiplier></SettingsBlock>");
            new StorytellerMod(mod.Content);
            Assert.Equal(3f, StorytellerMod.settings.resourceMultiplier);
            Assert.Equal(150000, StorytellerMod.settings.spacerWealthThreshold);

            LoadedMod.ResetSettings();
            Assert.Equal(1f, StorytellerMod.settings.resourceMultiplier);
            Assert.Equal(500000, StorytellerMod.settings.ultraWealthThreshold);
        }
    }
}
