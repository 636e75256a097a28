/*
 * A mech gestator that also needs fuel: a bill only advances while the fuel store holds at least
 * twice the bandwidth cost of the mech being made. Tick records that cost in bandwidthTracker, and
 * CanWork compares it with the fuel. On completion the new mech gets the blood-fueled hediff and
 * that fuel is spent. Tick, drawing, inspect text, load checks and dev gizmos repeat the vanilla
 * gestator behaviour on top of a function-pointer call to the autonomous worktable tick.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI.Group;
using Verse.Sound;
using HarmonyLib;

namespace URBloodIsFuel
{
    [StaticConstructorOnStartup]
    public class Building_HemoGestator
        : Building_MechGestator
    {
        /// <summary>
        /// Filled lazily by Refuelable, so callers should go through the property.
        /// </summary>
        private CompRefuelable refuelable;

        /// <summary>
        /// Bandwidth cost of the active bill, updated each tick while a bill exists; the starting
        /// value of -1 makes CanWork's fuel test pass before any bill has ticked.
        /// </summary>
        private float bandwidthTracker = -1f;

        public CompRefuelable Refuelable
        {
            get
            {
                if (refuelable == null)
                    refuelable = this.TryGetComp<CompRefuelable>();
                return refuelable;
            }
        }

        /// <summary>
        /// Plays only the start sound; the base method is not called.
        /// </summary>
        public override void Notify_StartForming(Pawn billDoer)
        {
            SoundDefOf.MechGestatorCycle_Started.PlayOneShot(this);
        }

        public override void Notify_FormingCompleted()
        {
            // Takes the produced mech, puts it into the emptied container and marks it as
            // blood-fueled.
            var pawn = activeBill.CreateProducts() as Pawn;
            Messages.Message("GestationComplete".Translate() + ": " + pawn.kindDef.LabelCap,
                this, MessageTypeDefOf.PositiveEvent);
            innerContainer.ClearAndDestroyContents();
            innerContainer.TryAdd(pawn, true);
            pawn.health.AddHediff(DefDatabase<HediffDef>.GetNamed("URBloodFueled", true));
            // Costs twice the mech's bandwidth; a bandwidth-3 mech takes 6 fuel.
            Refuelable.ConsumeFuel(pawn.GetStatValue(StatDefOf.BandwidthCost) * 2);
            // Tops the store back up to 0.01 whenever it ends at or below that.
            if (Refuelable.Fuel <= 0.01) Refuelable.Refuel(0.01f);
            SoundDefOf.MechGestatorBill_Completed.PlayOneShot(this);
        }

        public override void Notify_HauledTo(Pawn hauler, Thing thing, int count)
        {
            SoundDefOf.MechGestator_MaterialInserted.PlayOneShot(this);
        }

        /// <summary>
        /// Example: a bill costing 3 bandwidth needs at least 6 fuel before the base checks are
        /// enough.
        /// </summary>
        public override bool CanWork()
        {
            if (base.CanWork() && bandwidthTracker*2 <= Refuelable.Fuel) return true;
            return false;
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries still to be visited.
        /// </summary>
        public override void EjectContents()
        {
            for (var i = innerContainer.Count - 1; i >= 0; i--)
            {
                // Pawns held inside are destroyed here, so only non-pawn contents reach the base
                // ejection.
                if (innerContainer[i] is Pawn pawn)
                {
                    innerContainer.RemoveAt(i);
                    pawn.Destroy();
                }
            }

            base.EjectContents();
        }

        /// <summary>
        /// Runs the autonomous worktable tick through a stored function pointer, which skips the
        /// vanilla gestator's own tick, and then redoes its work here with the fuel gate added.
        /// </summary>
        protected override void Tick()
        {
            VanillaFunctions.WorktableAutonomousTick<Building_WorkTableAutonomous>(this);
            if (activeBill != null)
            {
                // Non-mech bills count as costing nothing, so fuel never blocks them.
                bandwidthTracker = activeBill is Bill_Mech mechBill ? mechBill.BandwidthCost : 0;
                // The bill only advances while powered, while the bound pawn allows it, and while
                // there is enough fuel.
                if (PoweredOn && BoundPawnStateAllowsForming && CanWork())
                {
                    activeBill.BillTick();
                    ThingDef def = null;
                    // Picks the mote for the current stage; the cycle-complete mote only shows
                    // once at least one cycle has finished.
                    if (ActiveMechBill.State == FormingState.Forming)
                    {
                        def = this.def.building.gestatorFormingMote.GetForRotation(Rotation);
                    }
                    else if (ActiveMechBill.State == FormingState.Preparing &&
                             ActiveMechBill.GestationCyclesCompleted > 0)
                    {
                        def = this.def.building.gestatorCycleCompleteMote.GetForRotation(Rotation);
                    }
                    else if (ActiveMechBill.State == FormingState.Formed)
                    {
                        def = this.def.building.gestatorFormedMote.GetForRotation(Rotation);
                    }

                    if (def != null)
                    {
                        // A new mote is made when none exists, the old one has expired, or the
                        // stage changed.
                        if (workingMote == null || workingMote.Destroyed || workingMote.def != def)
                        {
                            workingMote = MoteMaker.MakeAttachedOverlay(this, def, Vector3.zero, 1f);
                        }

                        workingMote?.Maintain();
                    }
                }
            }

            // Power draw is updated every 250 ticks: full consumption while forming and idle draw
            // otherwise, with the negative sign marking it as a draw.
            if (this.IsHashIntervalTick(250))
            {
                if (activeBill != null && activeBill.State == FormingState.Forming)
                {
                    Power.PowerOutput = -Power.Props.PowerConsumption;
                }
                else
                {
                    Power.PowerOutput = -Power.Props.idlePowerDraw;
                }
            }

            // The ambient sound plays while powered and past the gathering stage, and stops as
            // soon as either fails.
            if (activeBill != null && PoweredOn && activeBill.State != FormingState.Gathering)
            {
                if (workingSound == null || workingSound.Ended)
                {
                    workingSound = SoundDefOf.MechGestator_Ambience.TrySpawnSustainer(this);
                }

                workingSound.Maintain();
            }
            else if (workingSound != null)
            {
                workingSound.End();
                workingSound = null;
            }
        }

        protected override string GetInspectStringExtra()
        {
            // Remaining time is formingTicks divided by the work speed, rounded up; 1000 ticks at
            // speed 1.5 shows about 667 ticks.
            if (activeBill is Bill_Mech mechBill && activeBill.State == FormingState.Forming)
            {
                return string.Format("{0}: {1}", "GestatingInspect".Translate(),
                    (Mathf.CeilToInt(mechBill.formingTicks / mechBill.WorkSpeedMultiplier))
                    .ToStringTicksToPeriod());
            }

            return null;
        }

        protected override void DrawAt(Vector3 drawLoc, bool flip = false)
        {
            base.DrawAt(drawLoc, flip);
            // The forming mech is drawn once gathering is over, and only if the building defines a
            // forming graphic.
            if (activeBill != null && activeBill.State != FormingState.Gathering && def.building.formingGraphicData != null)
            {
                var pos = drawLoc + def.building.formingMechPerRotationOffset[Rotation.AsInt];
                // A small lift puts the mech in front of the building base.
                pos.y += 0.018292684f;
                // PingPong moves the offset back and forth between 0 and the bob distance as game
                // ticks pass.
                pos.z += Mathf.PingPong(Find.TickManager.TicksGame * def.building.formingMechBobSpeed,
                    def.building.formingMechYBobDistance);
                // Uses the mech's own body graphic if it fits, otherwise the generic forming
                // graphic facing north.
                if (TryGetMechFormingGraphic(out var graphic))
                {
                    graphic.Draw(pos, Rot4.South, this);
                }
                else
                {
                    def.building.formingGraphicData.Graphic.Draw(pos, Rot4.North, this);
                }
            }

            var barRequest = BarDrawData;
            barRequest.center = drawLoc;
            barRequest.fillPercent = CurrentBillFormingPercent;
            barRequest.filledMat = FormingCycleBarFilledMat;
            barRequest.unfilledMat = FormingCycleUnfilledMat;
            barRequest.rotation = Rotation;
            GenDraw.DrawFillableBar(barRequest);
            // Coloured graphics are built on first draw and then reused.
            if (topGraphic == null)
            {
                topGraphic = def.building.mechGestatorTopGraphic.GraphicColoredFor(this);
            }

            if (cylinderGraphic == null)
            {
                cylinderGraphic = def.building.mechGestatorCylinderGraphic.GraphicColoredFor(this);
            }

            // The cylinder sits below the top layer and the top sits at the laying-mech altitude,
            // which sets the order in which the two overlap the mech.
            var cylinderPos = new Vector3(drawLoc.x, AltitudeLayer.BuildingBelowTop.AltitudeFor(), drawLoc.z);
            cylinderGraphic.Draw(cylinderPos, Rotation, this);
            var topPos = new Vector3(drawLoc.x, AltitudeLayer.LayingMech.AltitudeFor(), drawLoc.z);
            topGraphic.Draw(topPos, Rotation, this);
        }

        /// <summary>
        /// A corpse being resurrected takes priority over a newly gestating mech.
        /// </summary>
        private bool TryGetMechFormingGraphic(out Graphic graphic)
        {
            graphic = null;
            if (ResurrectingMechCorpse != null)
            {
                graphic = ResurrectingMechCorpse.InnerPawn.ageTracker.CurKindLifeStage.bodyGraphicData.Graphic;
            }
            else
            {
                if (GestatingMech != null)
                {
                    graphic = GestatingMech.ageTracker.CurKindLifeStage.bodyGraphicData.Graphic;
                }
            }

            // The body graphic is only accepted if it fits within the building's maximum formed
            // draw size in both directions; otherwise the out value is cleared.
            if (graphic != null && graphic.drawSize.x <= def.building.maxFormedMechDrawSize.x &&
                graphic.drawSize.y <= def.building.maxFormedMechDrawSize.y)
            {
                return true;
            }

            graphic = null;
            return false;
        }

        public override void ExposeData()
        {
            base.ExposeData();
            // After loading, a resurrection bill past gathering with no mech inside has nothing to
            // work on, so it is logged and reset.
            if (Scribe.mode == LoadSaveMode.PostLoadInit && ActiveMechBill is Bill_ResurrectMech resurrectBill &&
                resurrectBill.State != FormingState.Gathering && GestatingMech == null)
            {
                Log.Error(string.Format(
                    "Bill {0} with recipe {1} loaded with no mech to resurrect. Resetting bill.", ActiveBill,
                    ActiveBill.recipe));
                ActiveBill.Reset();
            }
        }

        public override IEnumerable<Gizmo> GetGizmos()
        {
            foreach (var x in base.GetGizmos())
                yield return x;
            // Force-completing is offered only mid-bill, after gathering and before the mech is
            // formed.
            if (DebugSettings.ShowDevGizmos && ActiveMechBill != null &&
                ActiveMechBill.State != FormingState.Gathering && ActiveMechBill.State != FormingState.Formed)
                yield return new Command_Action
                {
                    action = ActiveMechBill.ForceCompleteAllCycles,
                    defaultLabel = "DEV: Complete all cycles"
                };
        }
    }
}
