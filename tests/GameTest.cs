using System;
using System.IO;
using RimWorld;
using URBloodIsFuel;
using Verse;
using Verse.AI;
using Xunit;

// The game's state and Harmony's patches are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game stand-in with the mod as the example does, then a new game on a fresh map.</summary>
public abstract class GameTest
{
    protected readonly Map map;

    protected GameTest()
    {
        GameStart.Run(Path.Combine(AppContext.BaseDirectory, "Defs"), typeof(Startup).Assembly);
        GameStart.NewGame();
        DebugSettings.ShowDevGizmos = false;
        map = new Map();
    }

    protected T Spawn<T>(string defName) where T : Thing =>
        (T)GenSpawn.Spawn(ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(defName)), new IntVec3(5, 0, 5), map);

    protected static Pawn Mech(string kind = "Mech_Medium", bool bloodFueled = true)
    {
        var mech = PawnGenerator.GeneratePawn(DefDatabase<PawnKindDef>.GetNamed(kind));
        if (bloodFueled) mech.health.AddHediff(URDefOf.URBloodFueled);
        return mech;
    }

    /// <summary>What the mech's charge job does at the charger.</summary>
    protected static void StartCharging(Building_MechCharger charger, Pawn mech)
    {
        mech.CurJob = new Job(JobDefOf.MechCharge, charger);
        charger.StartCharging(mech);
    }

    protected static void Tick(int ticks)
    {
        for (var i = 0; i < ticks; i++) Find.TickManager.DoSingleTick();
    }
}
