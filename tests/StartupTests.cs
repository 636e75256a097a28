/*
 * Checks what the mod's startup does to the game. It confirms Harmony patches land on three
 * targets, gestator recipes are copied once, the mod's hediff defs are bound, and the charger
 * request group matches the fuel charger by exact class. One test re-runs the static constructor
 * directly to test repeat runs and a missing def.
 */
using System;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using URBloodIsFuel;
using Verse;
using Xunit;

public class StartupTests : GameTest
{
    /// <summary>
    /// A subclass that only exists to show the group check compares exact classes rather than
    /// accepting subclasses.
    /// </summary>
    private class DerivedFuelCharger : Building_FuelCharger { }

    /// <summary>Runs NonHarmonyStartup's static constructor once more; reflection would skip a type already initialised.</summary>
    private static unsafe void RunNonHarmonyStartupAgain() =>
        ((delegate*<void>)typeof(NonHarmonyStartup).TypeInitializer.MethodHandle.GetFunctionPointer())();

    [Fact]
    public void StartAppliesThePatchesToTheirTargets()
    {
        // Each target should carry exactly one patch of the expected kind: postfixes on two
        // targets and a transpiler on the inspect string.
        Patches Info(MethodBase method) => Harmony.GetPatchInfo(method);
        Assert.Single(Info(AccessTools.Method(typeof(ThingListGroupHelper), "Includes")).Postfixes);
        Assert.Single(Info(AccessTools.Method(typeof(Building_MechCharger), "CanPawnChargeCurrently")).Postfixes);
        Assert.Single(Info(AccessTools.Method(typeof(Pawn), "GetInspectString")).Transpilers);
    }

    [Fact]
    public void StartCopiesGestatorRecipesOnceAndReportsAMissingDef()
    {
        // The hemo gestators must end up with the same recipes as the game's matching gestators.
        var hemo = DefDatabase<ThingDef>.GetNamed("HemoGestator");
        var largeHemo = DefDatabase<ThingDef>.GetNamed("LargeHemoGestator");
        Assert.Equal(DefDatabase<ThingDef>.GetNamed("MechGestator").AllRecipes, hemo.AllRecipes);
        Assert.Equal(DefDatabase<ThingDef>.GetNamed("LargeMechGestator").AllRecipes, largeHemo.AllRecipes);

        // Running startup again must not add duplicates: the counts stay at two and one.
        RunNonHarmonyStartupAgain();
        Assert.Equal(2, hemo.AllRecipes.Count);
        Assert.Single(largeHemo.AllRecipes);

        // Without the HemoGestator def, startup throws and logs an error naming it. The finally
        // block puts the def back, because def state is shared across the process.
        GameStart.defs.Remove(hemo);
        try
        {
            Assert.Throws<NullReferenceException>(RunNonHarmonyStartupAgain);
        }
        finally
        {
            GameStart.defs.Add(hemo);
        }
        Assert.Contains(Log.Errors, e => e.Contains("HemoGestator"));
    }

    [Fact]
    public void HediffsAreBoundToTheModsDefs()
    {
        Assert.Same(DefDatabase<HediffDef>.GetNamed("URBloodFueled"), URDefOf.URBloodFueled);
        Assert.Same(DefDatabase<HediffDef>.GetNamed("URReformatting"), URDefOf.URReformatting);
    }

    [Fact]
    public void MechChargerGroupIncludesExactlyTheFuelChargerClass()
    {
        // The ordinary charger and the fuel charger both belong to the MechCharger group. A
        // subclass does not, and the Undefined group does not match.
        var fuelCharger = DefDatabase<ThingDef>.GetNamed("URFuelCharger");
        Assert.True(ThingListGroupHelper.Includes(ThingRequestGroup.MechCharger, fuelCharger));
        Assert.True(ThingListGroupHelper.Includes(ThingRequestGroup.MechCharger, DefDatabase<ThingDef>.GetNamed("MechCharger")));
        Assert.False(ThingListGroupHelper.Includes(ThingRequestGroup.MechCharger, new ThingDef { thingClass = typeof(DerivedFuelCharger) }));
        Assert.False(ThingListGroupHelper.Includes(ThingRequestGroup.Undefined, fuelCharger));
    }
}
