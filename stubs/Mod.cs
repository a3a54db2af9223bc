// Stand-in for the game's mod classes: the mod folder's content pack, the Mod base class with its
// settings file in the config folder, and the settings dialog that draws the page and writes the
// settings when it closes.
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

namespace Verse
{
    public class ModContentPack
    {
        public string RootDir, Name, PackageId;

        public ModContentPack(string rootDir)
        {
            RootDir = Path.GetFullPath(rootDir);
            var about = new XmlDocument();
            about.Load(Path.Combine(RootDir, "About", "About.xml"));
            Name = about.SelectSingleNode("ModMetaData/name")?.InnerText;
            PackageId = about.SelectSingleNode("ModMetaData/packageId")?.InnerText;
        }
    }

    public static class GenFilePaths
    {
        /// <summary>Where mod settings are kept; runs and tests point it at their own folder.</summary>
        public static string ConfigFolderPath = Path.Combine(Path.GetTempPath(), "StorytellerHost", "Config");
    }

    public abstract class Mod
    {
        private ModSettings modSettings;
        public ModContentPack Content { get; }

        protected Mod(ModContentPack content) { Content = content; }

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = new T { Mod = this };
                Scribe.LoadFromFile(SettingsFile(typeof(T).Name), modSettings);
            }
            return (T)modSettings;
        }

        public void WriteSettings()
        {
            if (modSettings != null)
                Scribe.SaveToFile(SettingsFile(modSettings.GetType().Name), "SettingsBlock", modSettings);
        }

        private string SettingsFile(string settingsClass) =>
            Path.Combine(GenFilePaths.ConfigFolderPath, "Mod_" + Content.PackageId + "_" + settingsClass + ".xml");

        public virtual string SettingsCategory() => "";
        public virtual void DoSettingsWindowContents(Rect inRect) { }
    }

    public abstract class ModSettings : IExposable
    {
        public Mod Mod;
        public virtual void ExposeData() { }
        public void Write() => Mod.WriteSettings();
    }

    /// <summary>The options page of one mod. Draw runs one frame: drags maps a slider's position on
    /// the page (0 for the first) to the value the player drags it to; it returns the page as text.</summary>
    public class Dialog_ModSettings
    {
        private readonly Mod mod;
        public Dialog_ModSettings(Mod mod) { this.mod = mod; }

        public List<string> Draw(Dictionary<int, float> drags = null)
        {
            Widgets.StartPage(drags);
            Widgets.page.Add("== " + mod.SettingsCategory() + " ==");
            mod.DoSettingsWindowContents(new Rect(0f, 0f, 860f, 640f));
            return new List<string>(Widgets.page);
        }

        public void Close() => mod.WriteSettings();
    }
}
