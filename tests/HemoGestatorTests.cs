using System.Linq;
using RimWorld;
using URBloodIsFuel;
using Verse;
using Verse.Sound;
using Xunit;

public class HemoGestatorTests : GameTest
{
    private readonly Building_HemoGestator gestator;
    private readonly Bill_Mech bill;

    public HemoGestatorTests()
    {
        gestator = Spawn<Building_HemoGestator>("HemoGestator");
        bill = new Bill_Mech(DefDatabase<RecipeDef>.GetNamed("Make_Mech_Medium"));
        gestator.ActiveBill = bill;
        gestator.innerContainer.TryAdd(ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("Steel")));
    }

    [Fact]
    public void FormsOnlyWhilePoweredWithFuelForTwiceTheBandwidth()
    {
        // Idle with no fuel, the gestator draws 50.
        Tick(250);
        Assert.Equal(-50f, gestator.Power.PowerOutput);
        // With 3.9 fuel a cycle starts and draw rises to 300 with the ambience playing, yet
        // formingTicks stays at 1800, so no progress is made.
        gestator.Refuelable.Refuel(3.9f);
        bill.StartFormingCycle(null);
        Tick(250);
        Assert.Equal(1800f, bill.formingTicks);
        Assert.Equal(-300f, gestator.Power.PowerOutput);
        Assert.Equal((SoundDefOf.MechGestator_Ambience, "Sustain"), SoundStarter.Played.Last());

        // Topping up to 4 lets forming run: after 250 ticks, 1800 drops to 1550.
        gestator.Refuelable.Refuel(0.1f);
        Tick(250);
        Assert.Equal(1550f, bill.formingTicks);
        // Cutting power freezes formingTicks and ends the ambience sustainer.
        gestator.Power.PowerOn = false;
        Tick(250);
        Assert.Equal(1550f, bill.formingTicks);
        Assert.Equal((SoundDefOf.MechGestator_Ambience, "End"), SoundStarter.Played.Last());
    }

    [Fact]
    public void FormedMechIsBloodFueledAndPaidForInFuel()
    {
        // Two cycles of 1800 ticks each finish the bill. The mech inside must carry the
        // blood-fueled hediff. Of the 5 fuel, 1 is expected to remain.
        gestator.Refuelable.Refuel(5f);
        bill.StartFormingCycle(null);
        Tick(1800);
        bill.StartFormingCycle(null);
        Tick(1800);
        var mech = (Pawn)Assert.Single(gestator.innerContainer);
        Assert.NotNull(mech.health.hediffSet.GetFirstHediffOfDef(URDefOf.URBloodFueled));
        Assert.Equal(("GestationComplete: Medium mech", MessageTypeDefOf.PositiveEvent), Assert.Single(Messages.Sent));
        Assert.Equal(1f, gestator.Refuelable.Fuel);
        Assert.Contains((SoundDefOf.MechGestatorBill_Completed, "OneShot"), SoundStarter.Played);
        Assert.Equal(new[] { "Mote_MechFormingNorth", "Mote_MechCycleComplete", "Mote_MechFormingNorth", "Mote_MechFormed" },
            MoteMaker.Made.Select(m => m.def.defName));
    }

    [Fact]
    public void InspectTextShowsGestatingTimeOnlyWhileForming()
    {
        // Text is empty while not forming. At speed 1.5, the 1800 ticks take 1200 ticks, which is
        // 20 seconds at 60 ticks per second.
        Assert.Equal("", gestator.GetInspectString());
        bill.StartFormingCycle(null);
        bill.WorkSpeedMultiplier = 1.5f;
        Assert.Equal("GestatingInspect: 20 seconds", gestator.GetInspectString());
    }

    [Fact]
    public void DrawsTheFormingMechBarCylinderAndTop()
    {
        // Each Draw records four graphics: base, forming mech, cylinder and top. The cylinder and
        // top each sit on their own altitude layer.
        bill.StartFormingCycle(null);
        gestator.Draw();
        Assert.Equal(new[] { ("HemoGestator", 0), ("MechForming", 0), ("HemoGestatorCylinder", 0), ("HemoGestatorTop", 0) },
            GenDraw.Drawn.Select(d => (d.graphic.path, d.rot.AsInt)));
        Assert.Equal(AltitudeLayer.BuildingBelowTop.AltitudeFor(), GenDraw.Drawn[2].loc.y);
        Assert.Equal(AltitudeLayer.LayingMech.AltitudeFor(), GenDraw.Drawn[3].loc.y);
        Assert.Equal(0f, Assert.Single(GenDraw.Bars).fillPercent);

        // The second Draw fills indexes 4–7. The mech inside replaces the forming graphic at index
        // 5, facing south, and the top at index 7 reuses the same graphic object as index 3.
        gestator.innerContainer.TryAdd(Mech());
        gestator.Draw();
        Assert.Equal(("Mech_Medium", Rot4.South.AsInt), (GenDraw.Drawn[5].graphic.path, GenDraw.Drawn[5].rot.AsInt));
        Assert.Same(GenDraw.Drawn[3].graphic, GenDraw.Drawn[7].graphic);

        gestator.innerContainer.Clear();
        // In the third Draw (indexes 8–11), a heavy mech still shows the forming graphic at index
        // 9.
        gestator.innerContainer.TryAdd(Mech("Mech_Heavy"));
        gestator.Draw();
        Assert.Equal("MechForming", GenDraw.Drawn[9].graphic.path);
    }

    [Fact]
    public void EjectDestroysPawnsInsideAndDropsTheRest()
    {
        // Pawns inside are destroyed, while other contents such as the steel are dropped onto the
        // map.
        var mech = Mech();
        gestator.innerContainer.TryAdd(mech);
        gestator.EjectContents();
        Assert.True(mech.Destroyed);
        Assert.Empty(gestator.innerContainer);
        Assert.Contains(map.things, t => t.def.defName == "Steel");
    }

    [Fact]
    public void LoadingAResurrectBillWithNoMechResetsIt()
    {
        // A resurrect bill that is forming with no mech, once put through a post-load ExposeData,
        // must log an error and fall back to Gathering.
        var resurrect = new Bill_ResurrectMech(bill.recipe);
        gestator.ActiveBill = resurrect;
        resurrect.StartFormingCycle(null);
        Scribe.mode = LoadSaveMode.PostLoadInit;
        gestator.ExposeData();
        Scribe.mode = LoadSaveMode.Inactive;
        Assert.Contains("loaded with no mech to resurrect", Assert.Single(Log.Errors));
        Assert.Equal(FormingState.Gathering, resurrect.State);
    }

    [Fact]
    public void DevGizmoCompletesAllCyclesMidBill()
    {
        // The dev gizmo exists only while a bill is mid-cycle. After it is used, the bill is
        // Formed, 0.01 fuel is expected to remain, and the gizmo disappears.
        DebugSettings.ShowDevGizmos = true;
        Assert.Empty(gestator.GetGizmos());
        gestator.Refuelable.Refuel(4f);
        bill.StartFormingCycle(null);
        ((Command_Action)Assert.Single(gestator.GetGizmos())).action();
        Assert.Equal(FormingState.Formed, bill.State);
        Assert.Equal(0.01f, gestator.Refuelable.Fuel);
        Assert.Empty(gestator.GetGizmos());
    }

    [Fact]
    public void StartingACycleAndHaulingInPlaySounds()
    {
        // Starting a cycle and then hauling material in must each play a one-shot sound, in that
        // order.
        bill.StartFormingCycle(null);
        gestator.Notify_HauledTo(null, null, 1);
        Assert.Equal(new[] { (SoundDefOf.MechGestatorCycle_Started, "OneShot"), (SoundDefOf.MechGestator_MaterialInserted, "OneShot") },
            SoundStarter.Played);
    }
}
