/*
 * A mech charger that runs on a refuelable fuel store instead of the normal charging model, and
 * draws its fuel level as a red bar. SpawnSetup caches the fuel comp, which Tick, HasFuel, DrawAt
 * and GetInspectString all read, so none of them work before the building spawns. Tick adds energy
 * to the assigned mech at a fixed daily rate split by its bandwidth, and burns fuel only while the
 * cable is attached. Destroying or despawning it mid-charge sends the mech berserk.
 */
using System.Collections.Generic;
using System.Text;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;
using HarmonyLib;

namespace URBloodIsFuel
{
    [StaticConstructorOnStartup]
    public class Building_FuelCharger
        : Building_MechCharger
    {
        /// <summary>
        /// Set in SpawnSetup; it stays null until the building spawns.
        /// </summary>
        protected CompRefuelable refuelable;

        /// <summary>
        /// Energy handed out per day to a mech with bandwidth cost 1; a mech costing 2 bandwidth
        /// gets half, 250 per day.
        /// </summary>
        public static float FuelChargePerDay = 500f;

        /// <summary>
        /// 500 spread over the 60000 ticks of a day gives about 0.0083 energy per tick before the
        /// bandwidth split.
        /// </summary>
        public static float FuelChargePerTick = FuelChargePerDay / GenDate.TicksPerDay;

        /// <summary>
        /// Built once in a static field, which is why the class is marked to initialise at startup.
        /// </summary>
        private static readonly Material FuelBarFilledMat =
            SolidColorMaterials.SimpleSolidColorMaterial(new Color(1f, 0f, 0f));

        private static readonly Material FuelBarUnfilledMat =
            SolidColorMaterials.SimpleSolidColorMaterial(new Color(0.3f, 0.3f, 0.3f, 1f));


        public bool HasFuel => refuelable.HasFuel;


        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            refuelable = GetComp<CompRefuelable>();
        }

        /// <summary>
        /// Replaces the vanilla charger tick rather than extending it, so the base charger logic
        /// does not run alongside this.
        /// </summary>
        protected override void Tick()
        {
            // Runs only the ThingWithComps tick through a stored function pointer, which skips
            // Building_MechCharger's own Tick override while still ticking the comps.
            VanillaFunctions.ThingWithCompsTick<ThingWithComps>(this);
            // A mech that has moved on to another job, or is charging at another target, is
            // detached here so the charger never feeds a mech that has left.
            if (currentlyChargingMech != null && (currentlyChargingMech.CurJobDef != JobDefOf.MechCharge ||
                    currentlyChargingMech.CurJob.targetA.Thing != this))
            {
                Log.Warning("Mech did not clean up his charging job properly");
                StopCharging();
            }

            // Energy is added whenever a mech is assigned and power is on, even before the cable
            // is attached.
            if (currentlyChargingMech != null && Power.PowerOn)
            {
                // Example: a bandwidth-2 mech gains 0.0083 / 2, about 0.0042 energy per tick.
                currentlyChargingMech.needs.energy.CurLevel +=
                    FuelChargePerTick / currentlyChargingMech.GetStatValue(StatDefOf.BandwidthCost);
                if (moteCablePulse == null || moteCablePulse.Destroyed)
                {
                    moteCablePulse = MoteMaker.MakeInteractionOverlay(ThingDefOf.Mote_ChargingCablesPulse, this,
                        new TargetInfo(InteractionCell, Map));
                }

                moteCablePulse?.Maintain();
            }

            // Sound, the attached mote and fuel use require the cable to be attached as well.
            if (currentlyChargingMech != null && Power.PowerOn && IsAttachedToMech)
            {
                if (sustainerCharging == null)
                {
                    sustainerCharging = SoundDefOf.MechChargerCharging.TrySpawnSustainer(SoundInfo.InMap(this));
                }

                sustainerCharging.Maintain();
                if (moteCharging == null || moteCharging.Destroyed)
                {
                    moteCharging = MoteMaker.MakeAttachedOverlay(currentlyChargingMech,
                        ThingDefOf.Mote_MechCharging, Vector3.zero, 1f);
                }

                moteCharging?.Maintain();

                // Dividing by 60000 makes fuelConsumptionRate the fuel burned per full day of
                // attached charging; at a rate of 10, each tick burns 10 / 60000.
                refuelable.ConsumeFuel(refuelable.Props.fuelConsumptionRate / GenDate.TicksPerDay);
            }
            else if (sustainerCharging != null && (currentlyChargingMech == null || !Power.PowerOn))
            {
                sustainerCharging.End();
                sustainerCharging = null;
            }

            // Counter for the cable extension, capped at 70 ticks.
            if (wireExtensionTicks < 70)
            {
                wireExtensionTicks++;
            }
        }

        public override IEnumerable<Gizmo> GetGizmos()
        {
            foreach (var c in base.GetGizmos())
            {
                yield return c;
            }

            // The waste and charge commands below appear only with dev gizmos on.
            if (!DebugSettings.ShowDevGizmos)
            {
                yield break;
            }

            yield return new Command_Action
            {
                action = delegate { wasteProduced = WasteProducedPerChargingCycle; },
                defaultLabel = "DEV: Waste 100%"
            };

            yield return new Command_Action
            {
                action = delegate
                {
                    // Each press adds a quarter cycle, clamped so the waste never goes past one
                    // full cycle or below zero.
                    wasteProduced += 0.25f * WasteProducedPerChargingCycle;
                    wasteProduced = Mathf.Clamp(wasteProduced, 0, WasteProducedPerChargingCycle);
                },
                defaultLabel = "DEV: Waste +25%"
            };

            yield return new Command_Action
            {
                action = delegate { wasteProduced = 0; },
                defaultLabel = "DEV: Waste 0%"
            };

            // A waste pack can only be generated while the container is empty.
            if (!Container.innerContainer.Any)
            {
                yield return new Command_Action
                {
                    action = delegate { GenerateWastePack(); },
                    defaultLabel = "DEV: Generate waste"
                };
            }

            if (currentlyChargingMech != null)
            {
                yield return new Command_Action
                {
                    action = delegate
                    {
                        currentlyChargingMech.needs.TryGetNeed<Need_MechEnergy>().CurLevelPercentage = 1f;
                    },
                    defaultLabel = "DEV: Charge 100%"
                };
            }
        }


        public override void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            // Checked before base.DeSpawn so the charging mech is still known when it is sent
            // berserk.
            if (currentlyChargingMech != null)
            {
                Messages.Message("MessageMechChargerDestroyedMechGoesBerserk".Translate(currentlyChargingMech.Named("PAWN")),
                    new LookTargets(currentlyChargingMech), MessageTypeDefOf.NegativeEvent);
                currentlyChargingMech.mindState.mentalStateHandler.TryStartMentalState(MentalStateDefOf
                    .BerserkMechanoid);
            }

            base.DeSpawn(mode);
        }

        protected override void DrawAt(Vector3 drawLoc, bool flip = false)
        {
            base.DrawAt(drawLoc, flip);

            // Copies the bar settings, then swaps in the fuel level and the red/grey materials.
            var barRequest = BarDrawData;
            // Lifted slightly on the y axis so the bar draws above the building sprite.
            barRequest.center = DrawPos + Vector3.up * 0.1f;
            barRequest.rotation = Rotation;
            barRequest.fillPercent = refuelable.FuelPercentOfMax;
            barRequest.filledMat = FuelBarFilledMat;
            barRequest.unfilledMat = FuelBarUnfilledMat;
            GenDraw.DrawFillableBar(barRequest);
        }


        public override string GetInspectString()
        {
            // Builds a fresh string instead of extending the base one, so only the fuel lines
            // appear; AppendLineIfNotEmpty adds nothing on an empty builder.
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLineIfNotEmpty();
            stringBuilder.Append("Fuel Level: " + refuelable.FuelPercentOfMax.ToStringPercent());
            // One decimal place, so 12.345 fuel shows as "12.3 packs".
            stringBuilder.Append($"\n({refuelable.Fuel:0.0} packs of fuel left.)");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Nothing is saved beyond the base state; the fuel comp saves itself and the cached
        /// reference is rebuilt in SpawnSetup.
        /// </summary>
        public override void ExposeData()
        {
            base.ExposeData();
        }
    }
}
