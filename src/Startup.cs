/*
 * At startup, applies all Harmony patches in the assembly, then copies each vanilla gestator's
 * recipes onto the matching hemo gestator so both offer the same bills.
 */
using System;
using RimWorld;
using Verse;
using HarmonyLib;

namespace URBloodIsFuel
{
    [StaticConstructorOnStartup]
    public static class Startup
    {
        static Startup()
        {
            // PatchAll applies every class marked with HarmonyPatch in this assembly.
            var harmony = new Harmony("BloodIsFuel");
            harmony.PatchAll();
        }
    }

    [StaticConstructorOnStartup]
    public static class NonHarmonyStartup
    {
        static NonHarmonyStartup()
        {
            // The true flag reports any missing def as an error.
            var mechGestatorDef = DefDatabase<ThingDef>.GetNamed("MechGestator", true);
            var largeMechGestatorDef = DefDatabase<ThingDef>.GetNamed("LargeMechGestator", true);
            var hemoGestatorDef = DefDatabase<ThingDef>.GetNamed("HemoGestator", true);
            var largeHemoGestatorDef = DefDatabase<ThingDef>.GetNamed("LargeHemoGestator", true);
            foreach (var recipedef in mechGestatorDef.AllRecipes)
            {
                // Skips recipes already present, so running this again adds no duplicates.
                if (!hemoGestatorDef.AllRecipes.Contains(recipedef))
                    hemoGestatorDef.AllRecipes.Add(recipedef);
            }
            foreach (var recipedef in largeMechGestatorDef.AllRecipes)
            {
                if (!largeHemoGestatorDef.AllRecipes.Contains(recipedef))
                    largeHemoGestatorDef.AllRecipes.Add(recipedef);
            }
        }
    }
}
