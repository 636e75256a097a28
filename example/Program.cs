// The host's part, through the game's stand-in: start the game with the mod, then run each of its
// buildings and its ability for a while and print what came of it.
using System;
using System.IO;
using System.Linq;
using RimWorld;
using URBloodIsFuel;
using Verse;
using Verse.AI;

// Run starts only once: it loads the GameDefs folder beside the program and this Defs folder,
// binds the DefOf fields, then runs the startup classes, so the DefOf reads below come after it.
GameStart.Run(Path.Combine(AppContext.BaseDirectory, "Defs"), typeof(Startup).Assembly);
foreach (var name in new[] { "HemoGestator", "LargeHemoGestator" })
    Console.WriteLine($"{name} recipes: {string.Join(", ", DefDatabase<ThingDef>.GetNamed(name).AllRecipes)}");
Console.WriteLine($"Bound hediffs: {URDefOf.URBloodFueled}, {URDefOf.URReformatting}");

// NewGame drops the maps, resets the tick count to 0 and empties the recorded logs, messages,
// sounds, motes and draws, so each run reports only its own.
GameStart.NewGame();
var map = new Map();
var charger = (Building_FuelCharger)GenSpawn.Spawn(ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("URFuelCharger")), new IntVec3(5, 0, 5), map);
charger.GetComp<CompRefuelable>().Refuel(10f);
var mech = (Pawn)GenSpawn.Spawn(PawnGenerator.GeneratePawn(DefDatabase<PawnKindDef>.GetNamed("Mech_Medium")), charger.InteractionCell, map);
mech.health.AddHediff(URDefOf.URBloodFueled);
mech.CurJob = new Job(JobDefOf.MechCharge, charger);
Console.WriteLine($"Mech may charge: {charger.CanPawnChargeCurrently(mech)}");
charger.StartCharging(mech);
Console.WriteLine("Mech: " + mech.GetInspectString());
// 6000 ticks is a tenth of GenDate.TicksPerDay (60000); each tick ticks every spawned thing on
// every map.
for (var i = 0; i < 6000; i++) Find.TickManager.DoSingleTick();
Console.WriteLine($"After a tenth of a day the mech's energy is {mech.needs.energy.CurLevel:0.0}");
Console.WriteLine("Charger: " + charger.GetInspectString().Replace("\n", " "));

GameStart.NewGame();
map = new Map();
var gestator = (Building_HemoGestator)GenSpawn.Spawn(ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("HemoGestator")), new IntVec3(10, 0, 10), map);
gestator.Refuelable.Refuel(10f);
var bill = new Bill_Mech(gestator.def.AllRecipes.First(r => r.mechKind.defName == "Mech_Medium"));
gestator.ActiveBill = bill;
gestator.innerContainer.TryAdd(ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("Steel")));
// Each pass restarts a cycle whenever the bill is not forming, as a pawn would after each
// Preparing step, until the last cycle sets Formed.
while (bill.State != FormingState.Formed)
{
    if (bill.State != FormingState.Forming) bill.StartFormingCycle(null);
    Find.TickManager.DoSingleTick();
}
foreach (var (text, _) in Messages.Sent) Console.WriteLine("Message: " + text);
// GestatingMech is the first pawn found in the gestator's container.
var formed = gestator.GestatingMech;
Console.WriteLine($"Formed {formed.kindDef.label}, hediffs: {string.Join(", ", formed.health.hediffSet.hediffs.Select(h => h.def))}; fuel left {gestator.Refuelable.Fuel:0.0}");

var ability = new Ability(null, DefDatabase<AbilityDef>.GetNamed("URReformatMech"));
// Energy starts at 80 of 100, so the printed level shows what each use changes.
formed.needs.energy.CurLevel = 80f;
for (var use = 1; use <= 2; use++)
{
    ability.Activate(formed, null);
    Console.WriteLine($"Reformat {use}: hediffs {string.Join(", ", formed.health.hediffSet.hediffs.Select(h => h.def))}, energy {formed.needs.energy.CurLevel:0}");
}
