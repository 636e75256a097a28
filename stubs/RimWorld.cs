// Stands in for the game: RimWorld's mech chargers and gestators, their bills, fuel and power comps,
// mech energy, stats, abilities, motes and the DefOf classes that the mod reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace RimWorld
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DefOf : Attribute { }

    public static class DefOfHelper
    {
        public static void EnsureInitializedInCtor(Type defOf)
        {
            if (!GameStart.bindingDefOfs) Log.Warning($"Tried to use an uninitialized DefOf of type {defOf.Name}.");
        }
    }

    [DefOf]
    public static class ThingDefOf
    {
        public static ThingDef Mote_ChargingCablesPulse, Mote_MechCharging, Wastepack;
    }

    [DefOf]
    public static class SoundDefOf
    {
        public static SoundDef MechChargerCharging, MechGestatorCycle_Started, MechGestatorBill_Completed,
            MechGestator_MaterialInserted, MechGestator_Ambience;
    }

    [DefOf]
    public static class JobDefOf
    {
        public static JobDef MechCharge;
    }

    [DefOf]
    public static class MentalStateDefOf
    {
        public static MentalStateDef BerserkMechanoid;
    }

    [DefOf]
    public static class MessageTypeDefOf
    {
        public static MessageTypeDef NegativeEvent, PositiveEvent;
    }

    [DefOf]
    public static class StatDefOf
    {
        public static StatDef BandwidthCost;
    }

    public static class GenDate
    {
        public const int TicksPerDay = 60000;
        public const int TicksPerHour = 2500;
    }

    public class StatDef : Def
    {
        public float defaultBaseValue = 1f;
    }

    public class StatModifier
    {
        public StatDef stat;
        public float value;
    }

    public static class StatExtension
    {
        /// <summary>
        /// This stub reads only the def's statBases entry, else the stat's default; RimWorld's stat
        /// worker also applies stat parts, offsets and factors from the thing and its pawn.
        /// </summary>
        public static float GetStatValue(this Thing thing, StatDef stat) => thing.def.GetStatValueAbstract(stat);

        public static float GetStatValueAbstract(this ThingDef def, StatDef stat) =>
            def.statBases.FirstOrDefault(m => m.stat == stat)?.value ?? stat.defaultBaseValue;
    }

    public class BuildingProperties
    {
        public MoteDefsByRotation gestatorFormingMote, gestatorCycleCompleteMote, gestatorFormedMote;
        public GraphicData formingGraphicData, mechGestatorTopGraphic, mechGestatorCylinderGraphic;
        public List<Vector3> formingMechPerRotationOffset;
        public float formingMechBobSpeed, formingMechYBobDistance;
        public Vector2Int maxFormedMechDrawSize;
    }

    public class MoteDefsByRotation
    {
        public ThingDef north, east, south, west;
        public ThingDef GetForRotation(Rot4 rot) => rot.AsInt switch { 0 => north, 1 => east, 2 => south, _ => west };
    }

    public static class MoteMaker
    {
        public static readonly List<Mote> Made = new();

        /// <summary>
        /// Both overlays are made but never spawned, and the targets, offset and scale are ignored;
        /// RimWorld spawns the mote on the map, attached to its targets.
        /// </summary>
        public static Mote MakeInteractionOverlay(ThingDef moteDef, TargetInfo A, TargetInfo B) => Make(moteDef);

        public static Mote MakeAttachedOverlay(Thing thing, ThingDef moteDef, Vector3 offset, float scale = 1f) => Make(moteDef);

        private static Mote Make(ThingDef moteDef)
        {
            var mote = (Mote)ThingMaker.MakeThing(moteDef);
            Made.Add(mote);
            return mote;
        }
    }

    public class Pawn_NeedsTracker
    {
        public Need_MechEnergy energy = new();
        /// <summary>
        /// Any type but Need_MechEnergy gives null here, whatever needs the pawn has; RimWorld's
        /// tracker returns the pawn's need of that type.
        /// </summary>
        public T TryGetNeed<T>() where T : class => energy as T;
    }

    /// <summary>
    /// Nothing ticks this need in the stub, so the level moves only when a caller sets it; in
    /// RimWorld the need's interval lowers mech energy over time.
    /// </summary>
    public class Need_MechEnergy
    {
        public const float MaxLevel = 100f;
        private float curLevel;
        public Building_MechCharger currentCharger;

        public float CurLevel
        {
            get => curLevel;
            set => curLevel = Mathf.Clamp(value, 0f, MaxLevel);
        }

        public float CurLevelPercentage
        {
            get => CurLevel / MaxLevel;
            set => CurLevel = value * MaxLevel;
        }
    }

    public static class PawnGenerator
    {
        public static Pawn GeneratePawn(PawnKindDef kind)
        {
            var pawn = (Pawn)ThingMaker.MakeThing(kind.race);
            pawn.kindDef = kind;
            pawn.ageTracker.CurKindLifeStage = kind.lifeStages.LastOrDefault();
            return pawn;
        }
    }

    public class CompProperties_Refuelable : CompProperties
    {
        public float fuelCapacity;
        public float fuelConsumptionRate;
    }

    /// <summary>
    /// This stub has no comp tick, so fuel drops only through ConsumeFuel; RimWorld's comp also
    /// burns fuelConsumptionRate per day on its own while consumption is on.
    /// </summary>
    public class CompRefuelable : ThingComp
    {
        private float fuel;
        public CompProperties_Refuelable Props => (CompProperties_Refuelable)props;
        public float Fuel => fuel;
        public bool HasFuel => fuel > 0f;
        public float FuelPercentOfMax => fuel / Props.fuelCapacity;
        public void ConsumeFuel(float amount) => fuel = Math.Max(0f, fuel - amount);
        public void Refuel(float amount) => fuel = Math.Min(Props.fuelCapacity, fuel + amount);
    }

    public class CompProperties_Power : CompProperties
    {
        public float basePowerConsumption;
        public float idlePowerDraw;
        public float PowerConsumption => basePowerConsumption;
    }

    public class CompPowerTrader : ThingComp
    {
        /// <summary>
        /// Power is on unless a caller turns it off; RimWorld's comp follows its power net.
        /// </summary>
        public bool PowerOn = true;
        public float PowerOutput;
        public CompProperties_Power Props => (CompProperties_Power)props;
    }

    public class CompThingContainer : ThingComp
    {
        public ThingOwner innerContainer = new();
    }

    /// <summary>
    /// This charger has no tick of its own, so it neither charges the mech nor builds waste; in
    /// RimWorld the charger does both each tick while a mech is attached.
    /// </summary>
    public class Building_MechCharger : Building
    {
        public const float WasteProducedPerChargingCycle = 5f;
        protected Pawn currentlyChargingMech;
        protected float wasteProduced;
        protected int wireExtensionTicks;
        protected Mote moteCablePulse, moteCharging;
        protected Sustainer sustainerCharging;

        public CompPowerTrader Power => GetComp<CompPowerTrader>();
        public CompThingContainer Container => GetComp<CompThingContainer>();
        public float WasteProducedPercentFull => wasteProduced / WasteProducedPerChargingCycle;
        public bool IsAttachedToMech => currentlyChargingMech != null && wireExtensionTicks >= 70;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanPawnChargeCurrently(Pawn pawn) =>
            Power.PowerOn && (currentlyChargingMech == null || currentlyChargingMech == pawn);

        /// <summary>The mech's charge job calls this once the mech stands at the charger.</summary>
        public void StartCharging(Pawn mech)
        {
            currentlyChargingMech = mech;
            mech.needs.energy.currentCharger = this;
            wireExtensionTicks = 0;
        }

        public void StopCharging()
        {
            currentlyChargingMech.needs.energy.currentCharger = null;
            currentlyChargingMech = null;
            wireExtensionTicks = 0;
        }

        public void GenerateWastePack()
        {
            Container.innerContainer.TryAdd(ThingMaker.MakeThing(ThingDefOf.Wastepack));
            wasteProduced = 0f;
        }
    }

    public enum FormingState { Gathering, Preparing, Forming, Formed }

    public class Bill
    {
        public RecipeDef recipe;
    }

    public abstract class Bill_Autonomous : Bill
    {
        public Building_WorkTableAutonomous table;
        public FormingState State { get; set; }
        public float formingTicks;
        public abstract void BillTick();
        public abstract Thing CreateProducts();

        public virtual void Reset()
        {
            State = FormingState.Gathering;
            formingTicks = 0f;
        }
    }

    public class Bill_Mech : Bill_Autonomous
    {
        public int GestationCyclesCompleted;
        public float WorkSpeedMultiplier = 1f;
        public Bill_Mech(RecipeDef recipe) { this.recipe = recipe; }
        public Building_MechGestator Gestator => (Building_MechGestator)table;
        public float BandwidthCost => recipe.mechKind.race.GetStatValueAbstract(StatDefOf.BandwidthCost);

        /// <summary>The host's step once the ingredients are in: a pawn starts the next cycle.</summary>
        public void StartFormingCycle(Pawn doer)
        {
            State = FormingState.Forming;
            formingTicks = recipe.formingTicks;
            Gestator.Notify_StartForming(doer);
        }

        public override void BillTick()
        {
            if (State != FormingState.Forming) return;
            formingTicks -= WorkSpeedMultiplier;
            if (formingTicks > 0f) return;
            GestationCyclesCompleted++;
            State = GestationCyclesCompleted < recipe.gestationCycles ? FormingState.Preparing : FormingState.Formed;
            if (State == FormingState.Formed) Gestator.Notify_FormingCompleted();
        }

        public void ForceCompleteAllCycles()
        {
            GestationCyclesCompleted = recipe.gestationCycles - 1;
            formingTicks = 0f;
            State = FormingState.Forming;
            BillTick();
        }

        public override Thing CreateProducts() => PawnGenerator.GeneratePawn(recipe.mechKind);

        public override void Reset()
        {
            base.Reset();
            GestationCyclesCompleted = 0;
        }
    }

    public class Bill_ResurrectMech : Bill_Mech
    {
        public Bill_ResurrectMech(RecipeDef recipe) : base(recipe) { }
    }

    public class Building_WorkTableAutonomous : Building
    {
        protected Bill_Autonomous activeBill;
        public ThingOwner innerContainer = new();

        public Bill_Autonomous ActiveBill
        {
            get => activeBill;
            set
            {
                activeBill = value;
                if (value != null) value.table = this;
            }
        }

        protected override void Tick() => base.Tick();

        public virtual void EjectContents()
        {
            foreach (var thing in innerContainer.ToArray())
            {
                innerContainer.Remove(thing);
                GenSpawn.Spawn(thing, InteractionCell, Map);
            }
        }
    }

    public class Building_MechGestator : Building_WorkTableAutonomous
    {
        protected static readonly Material FormingCycleBarFilledMat = SolidColorMaterials.SimpleSolidColorMaterial(new Color(0.9f, 0.6f, 0.1f));
        protected static readonly Material FormingCycleUnfilledMat = SolidColorMaterials.SimpleSolidColorMaterial(new Color(0.3f, 0.3f, 0.3f));
        protected Mote workingMote;
        protected Sustainer workingSound;
        protected Graphic topGraphic, cylinderGraphic;

        public bool BoundPawnStateAllowsForming { get; set; } = true;
        public CompPowerTrader Power => GetComp<CompPowerTrader>();
        public bool PoweredOn => Power.PowerOn;
        public Bill_Mech ActiveMechBill => activeBill as Bill_Mech;
        public Pawn GestatingMech => innerContainer.OfType<Pawn>().FirstOrDefault();
        public Corpse ResurrectingMechCorpse => innerContainer.OfType<Corpse>().FirstOrDefault();

        public float CurrentBillFormingPercent => activeBill?.State == FormingState.Forming
            ? 1f - activeBill.formingTicks / activeBill.recipe.formingTicks : 0f;

        public virtual bool CanWork() => PoweredOn;

        public override string GetInspectString() =>
            string.Join("\n", new[] { base.GetInspectString(), GetInspectStringExtra() }.Where(s => !string.IsNullOrEmpty(s)));

        protected virtual string GetInspectStringExtra() => null;

        public virtual void Notify_StartForming(Pawn billDoer) { }
        public virtual void Notify_FormingCompleted() { }
        public virtual void Notify_HauledTo(Pawn hauler, Thing thing, int count) { }
    }

    public class AbilityDef : Def
    {
        public List<AbilityCompProperties> comps = new();
    }

    public class AbilityCompProperties
    {
        public Type compClass;
    }

    public class CompProperties_AbilityEffectWithDuration : AbilityCompProperties { }

    public class AbilityComp
    {
        public Ability parent;
        public AbilityCompProperties props;
    }

    public class CompAbilityEffect : AbilityComp
    {
        public virtual void Apply(LocalTargetInfo target, LocalTargetInfo dest) { }
    }

    public class CompAbilityEffect_WithDuration : CompAbilityEffect { }

    public class Ability
    {
        public Pawn pawn;
        public AbilityDef def;
        public List<AbilityComp> comps = new();

        public Ability(Pawn pawn, AbilityDef def)
        {
            this.pawn = pawn;
            this.def = def;
            foreach (var props in def.comps)
            {
                var comp = (AbilityComp)Activator.CreateInstance(props.compClass);
                comp.parent = this;
                comp.props = props;
                comps.Add(comp);
            }
        }

        /// <summary>
        /// This stub applies every effect comp at once and always returns true, with none of the
        /// cooldown, caster or target checks that RimWorld's ability makes.
        /// </summary>
        public bool Activate(LocalTargetInfo target, LocalTargetInfo dest)
        {
            foreach (var effect in comps.OfType<CompAbilityEffect>()) effect.Apply(target, dest);
            return true;
        }
    }
}
