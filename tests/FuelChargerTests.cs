using System.Linq;
using RimWorld;
using URBloodIsFuel;
using Verse;
using Verse.Sound;
using Xunit;

public class FuelChargerTests : GameTest
{
    private readonly Building_FuelCharger charger;
    private readonly Pawn mech;

    public FuelChargerTests()
    {
        charger = Spawn<Building_FuelCharger>("URFuelCharger");
        // Five units reads as half full: the bar test expects a fill of 0.5 and the inspect text
        // expects 50%.
        charger.GetComp<CompRefuelable>().Refuel(5f);
        mech = Mech();
    }

    /// <summary>
    /// Casts every gizmo to Command_Action, so a gizmo of any other type would throw here instead
    /// of showing up in the labels.
    /// </summary>
    private string[] DevGizmoLabels() => charger.GetGizmos().Cast<Command_Action>().Select(c => c.defaultLabel).ToArray();

    /// <summary>
    /// Single throws if no gizmo or more than one gizmo carries the label, so a mistyped label
    /// fails the test loudly.
    /// </summary>
    private void Press(string label) => charger.GetGizmos().Cast<Command_Action>().Single(c => c.defaultLabel == label).action();

    [Fact]
    public void ChargesWhilePoweredAndBurnsFuelOnceTheCableIsAttached()
    {
        // Energy is expected to rise at 250 per day. A day is 60000 ticks, so 6000 ticks give 25.
        // Fuel burns at 10 per 60000 ticks, but only after the 70-tick cable attach, so 10 × 5930
        // / 60000 ≈ 0.99 leaves about 4.01.
        StartCharging(charger, mech);
        Tick(6000);
        Assert.Equal(25f, mech.needs.energy.CurLevel, 0.01f);
        Assert.Equal(5f - 10f * (6000 - 70) / 60000f, charger.GetComp<CompRefuelable>().Fuel, 0.01f);
        Assert.Equal(new[] { ThingDefOf.Mote_ChargingCablesPulse, ThingDefOf.Mote_MechCharging }, MoteMaker.Made.Select(m => m.def));
        Assert.Equal((SoundDefOf.MechChargerCharging, "Sustain"), Assert.Single(SoundStarter.Played));

        // With power cut, neither energy nor fuel may change, and the charging sustainer must
        // receive its End call.
        charger.Power.PowerOn = false;
        var fuel = charger.GetComp<CompRefuelable>().Fuel;
        Tick(100);
        Assert.Equal(25f, mech.needs.energy.CurLevel, 0.01f);
        Assert.Equal(fuel, charger.GetComp<CompRefuelable>().Fuel);
        Assert.Equal((SoundDefOf.MechChargerCharging, "End"), SoundStarter.Played.Last());

        // A further 60000 ticks at 250 per day is more than enough to reach MaxLevel, so the
        // assert is exact rather than approximate.
        charger.Power.PowerOn = true;
        Tick(60000);
        Assert.Equal(Need_MechEnergy.MaxLevel, mech.needs.energy.CurLevel);
    }

    [Fact]
    public void DetachesAMechThatLeftItsChargeJob()
    {
        StartCharging(charger, mech);
        // Clearing the job stands for a mech that walked away without stopping the charge. The
        // next tick must warn, detach the charger and add no energy.
        mech.CurJob = null;
        Tick(1);
        Assert.Equal("Mech did not clean up his charging job properly", Assert.Single(Log.Warnings));
        Assert.Null(mech.needs.energy.currentCharger);
        Assert.Equal(0f, mech.needs.energy.CurLevel);
    }

    [Fact]
    public void DrawsTheFuelBarOverTheBuilding()
    {
        // The bar sits 0.1 above the building's draw position. Its filled material is expected at
        // red 1 and its unfilled material at red 0.3.
        charger.Draw();
        Assert.Equal("URFuelCharger", Assert.Single(GenDraw.Drawn).graphic.path);
        var bar = Assert.Single(GenDraw.Bars);
        Assert.Equal(0.5f, bar.fillPercent);
        Assert.Equal(charger.DrawPos.y + 0.1f, bar.center.y);
        Assert.Equal(1f, bar.filledMat.color.r);
        Assert.Equal(0.3f, bar.unfilledMat.color.r);
    }

    [Fact]
    public void InspectTextShowsTheFuelLeft()
    {
        Assert.Equal("Fuel Level: 50%\n(5.0 packs of fuel left.)", charger.GetInspectString());
    }

    [Fact]
    public void DevGizmosSetWasteMakeAPackAndCharge()
    {
        // With dev gizmos off, the charger offers no gizmos at all, so the label list is empty.
        Assert.Empty(DevGizmoLabels());
        DebugSettings.ShowDevGizmos = true;
        Assert.Equal(new[] { "DEV: Waste 100%", "DEV: Waste +25%", "DEV: Waste 0%", "DEV: Generate waste" }, DevGizmoLabels());
        Press("DEV: Waste 100%");
        Assert.Equal(1f, charger.WasteProducedPercentFull);
        Press("DEV: Waste 0%");
        // Starting from 0%, five +25% steps would reach 125%. The expected 1 shows the waste level
        // is capped at full.
        for (var i = 0; i < 5; i++) Press("DEV: Waste +25%");
        Assert.Equal(1f, charger.WasteProducedPercentFull);

        // After it produces one wastepack into the container, the generate button is expected to
        // vanish from the gizmo list.
        Press("DEV: Generate waste");
        Assert.Equal(ThingDefOf.Wastepack, Assert.Single(charger.Container.innerContainer).def);
        Assert.DoesNotContain("DEV: Generate waste", DevGizmoLabels());

        StartCharging(charger, mech);
        Press("DEV: Charge 100%");
        Assert.Equal(Need_MechEnergy.MaxLevel, mech.needs.energy.CurLevel);
    }

    [Fact]
    public void DespawningMidChargeSendsTheMechBerserk()
    {
        StartCharging(charger, mech);
        // Despawning while a mech is attached sends one negative message and puts the mech into
        // the mechanoid berserk state.
        charger.DeSpawn();
        var (text, type) = Assert.Single(Messages.Sent);
        Assert.StartsWith("MessageMechChargerDestroyedMechGoesBerserk", text);
        Assert.Equal(MessageTypeDefOf.NegativeEvent, type);
        Assert.Equal(MentalStateDefOf.BerserkMechanoid, mech.mindState.mentalStateHandler.CurStateDef);

        // A second charger with no mech attached despawns silently, so the message count stays at
        // one.
        Spawn<Building_FuelCharger>("URFuelCharger").DeSpawn();
        Assert.Single(Messages.Sent);
    }

    [Fact]
    public void OnlyBloodFueledMechsChargeAtFueledFuelChargersAndOnlyThere()
    {
        // Covers the four pairings: each charger type accepts only its own kind of mech.
        var ordinary = Spawn<Building_MechCharger>("MechCharger");
        var normalMech = Mech(bloodFueled: false);
        Assert.True(charger.CanPawnChargeCurrently(mech));
        Assert.False(charger.CanPawnChargeCurrently(normalMech));
        Assert.False(ordinary.CanPawnChargeCurrently(mech));
        Assert.True(ordinary.CanPawnChargeCurrently(normalMech));

        charger.Power.PowerOn = false;
        Assert.False(charger.CanPawnChargeCurrently(mech));
        charger.Power.PowerOn = true;
        charger.GetComp<CompRefuelable>().ConsumeFuel(5f);
        Assert.False(charger.CanPawnChargeCurrently(mech));
    }

    [Fact]
    public void MechInspectTextShowsTheChargersDailyRate()
    {
        StartCharging(charger, mech);
        // The fuel charger's rate of 250 per day is the figure used in the tick arithmetic above.
        // The ordinary charger reports 50 per day.
        Assert.Equal("Charging: 250 energy per day", mech.GetInspectString());
        var normalMech = Mech(bloodFueled: false);
        StartCharging(Spawn<Building_MechCharger>("MechCharger"), normalMech);
        Assert.Equal("Charging: 50 energy per day", normalMech.GetInspectString());
    }
}
