// Stand-in for the game's letters and messages, kept in lists that the start program and tests
// read, and for the date and text helpers that the mod calls.
using System.Collections.Generic;

namespace Verse
{
    public struct TargetInfo
    {
        public IntVec3 Cell;
        public Map Map;
        public TargetInfo(IntVec3 cell, Map map) { Cell = cell; Map = map; }
    }

    public class Letter
    {
        public string label, text;
        public LetterDef def;
        public TargetInfo lookTargets;
        public override string ToString() => "[" + def.defName + "] " + label + ": " + text;
    }

    public class LetterStack
    {
        public readonly List<Letter> letters = new List<Letter>();

        public void ReceiveLetter(string label, string text, LetterDef textLetterDef, TargetInfo lookTargets = default)
        {
            letters.Add(new Letter { label = label, text = text, def = textLetterDef, lookTargets = lookTargets });
        }
    }

    public static class Messages
    {
        /// <summary>The messages of the current game, oldest first.</summary>
        public static readonly List<string> log = new List<string>();

        public static void Message(string text, MessageTypeDef def, bool historical = true) => log.Add("[" + def.defName + "] " + text);
    }

    public static class GenDate
    {
        public const int TicksPerDay = 60000;
        public static int DaysPassed => Find.TickManager.TicksGame / TicksPerDay;
    }

    public static class GenText
    {
        public static string ToStringPercent(this float f) => (f * 100f).ToString("F0") + "%";
    }
}
