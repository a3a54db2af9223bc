/*
 * Applies the Harmony patches at startup and links the game's raid and research code to the reward
 * system. The raid postfix passes each raid that fires on a map to the game component for
 * tracking. The research prefix and the stat part both scale by 1 plus the configured boost
 * strength for any pawn carrying the boost hediff.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace CustomStorytellerAdvanced
{
    [StaticConstructorOnStartup]
    public static class HarmonyPatches
    {
        static HarmonyPatches()
        {
            var harmony = new Harmony("CustomStorytellerAdvanced");
            // PatchAll applies every HarmonyPatch-marked class in this assembly, including the two
            // below.
            harmony.PatchAll();
        }
    }

    [HarmonyPatch(typeof(IncidentWorker_RaidEnemy), "TryExecuteWorker")]
    public static class Patch_RaidEnemy_TryExecute
    {
        /// <summary>
        /// __result is the raid worker's return value. Only raids that fired and target a Map are
        /// registered; other targets, such as world objects, fail the cast.
        /// </summary>
        public static void Postfix(bool __result, IncidentParms parms)
        {
            if (!__result || parms.target == null)
                return;

            Map map = parms.target as Map;
            if (map == null)
                return;

            var gameComp = Current.Game.GetComponent<GameComponent_VictoryRewards>();
            gameComp?.RegisterRaid(parms, map);
        }
    }

    [HarmonyPatch(typeof(ResearchManager), "ResearchPerformed")]
    public static class Patch_ResearchPerformed
    {
        /// <summary>
        /// Because amount is passed by ref, the prefix scales the points before the manager applies
        /// them. With strength 0.5, 10 points become 15. Research without a researcher pawn is left
        /// unchanged.
        /// </summary>
        public static void Prefix(ref float amount, Pawn researcher)
        {
            if (researcher?.health == null)
                return;

            var hediffDef = DefDatabase<HediffDef>.GetNamed("VictoryResearchBoost");
            if (researcher.health.hediffSet.GetFirstHediffOfDef(hediffDef) != null)
            {
                float boostStrength = StorytellerMod.settings.researchBoostStrength;
                amount *= (1f + boostStrength);
            }
        }
    }

    /// <summary>
    /// Multiplies the stat for pawns carrying the boost hediff. For other pawns ExplanationPart
    /// returns null, so the stat breakdown shows no extra line.
    /// </summary>
    public class StatPart_VictoryResearchBoost : StatPart
    {
        public override void TransformValue(StatRequest req, ref float val)
        {
            if (req.HasThing && req.Thing is Pawn pawn)
            {
                var hediffDef = DefDatabase<HediffDef>.GetNamed("VictoryResearchBoost");
                if (pawn.health?.hediffSet?.GetFirstHediffOfDef(hediffDef) != null)
                {
                    float boostStrength = StorytellerMod.settings.researchBoostStrength;
                    val *= (1f + boostStrength);
                }
            }
        }

        public override string ExplanationPart(StatRequest req)
        {
            if (req.HasThing && req.Thing is Pawn pawn)
            {
                var hediffDef = DefDatabase<HediffDef>.GetNamed("VictoryResearchBoost");
                if (pawn.health?.hediffSet?.GetFirstHediffOfDef(hediffDef) != null)
                {
                    float boostStrength = StorytellerMod.settings.researchBoostStrength;
                    // With strength 0.5 this reads "x150%".
                    return "Victory inspiration: x" + (1f + boostStrength).ToStringPercent();
                }
            }
            return null;
        }
    }
}
