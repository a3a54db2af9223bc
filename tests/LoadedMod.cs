// Loads the mod folder once through the stand-in, as the game does, for every test.
using System;
using System.IO;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public static class LoadedMod
    {
        public static readonly string Folder = FindModFolder(AppContext.BaseDirectory);
        private static Mod mod;

        public static Mod Mod
        {
            get
            {
                if (mod == null)
                {
                    NewConfigFolder();
                    mod = ModLoader.Load(Folder);
                }
                return mod;
            }
        }

        /// <summary>Starts the mod again on an empty config folder, so its settings are defaults.</summary>
        public static void ResetSettings()
        {
            NewConfigFolder();
            Activator.CreateInstance(Mod.GetType(), Mod.Content);
        }

        private static void NewConfigFolder() =>
            GenFilePaths.ConfigFolderPath = Path.Combine(Path.GetTempPath(), "storyteller-tests-" + Guid.NewGuid());

        private static string FindModFolder(string dir)
        {
            while (!File.Exists(Path.Combine(dir, "About", "About.xml"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }
}
