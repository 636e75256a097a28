// Stands in for the game: Verse's defs, things and comps, map and ticks, pawns, drawing, and the
// outputs the game shows (log, messages, draws), kept in lists where a caller can read them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using RimWorld;
using UnityEngine;
using Verse.AI;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute { }

    public class Def
    {
        public string defName;
        public string label;
        public string LabelCap => string.IsNullOrEmpty(label) ? defName : char.ToUpper(label[0]) + label.Substring(1);
        public override string ToString() => defName;
    }

    public static class DefDatabase<T> where T : Def
    {
        public static IEnumerable<T> AllDefs => GameStart.defs.OfType<T>();

        public static T GetNamed(string defName, bool errorOnFail = true)
        {
            var def = AllDefs.FirstOrDefault(d => d.defName == defName);
            if (def == null && errorOnFail) Log.Error($"Failed to find {typeof(T).Name} named {defName}.");
            return def;
        }
    }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(ThingWithComps);
        public List<CompProperties> comps = new();
        public List<RecipeDef> recipes;
        public List<StatModifier> statBases = new();
        public BuildingProperties building;
        public GraphicData graphicData;
        public IntVec3 interactionCellOffset;
        /// <summary>
        /// Only the def's own recipes list is returned here; RimWorld's AllRecipes also takes in
        /// every recipe whose recipeUsers names this def.
        /// </summary>
        public List<RecipeDef> AllRecipes => recipes ??= new List<RecipeDef>();
    }

    public class HediffDef : Def { }
    public class JobDef : Def { }
    public class MentalStateDef : Def { }
    public class MessageTypeDef : Def { }
    public class SoundDef : Def { }

    public class RecipeDef : Def
    {
        public PawnKindDef mechKind;
        public float formingTicks;
        public int gestationCycles = 1;
    }

    public class PawnKindDef : Def
    {
        public ThingDef race;
        public List<PawnKindLifeStage> lifeStages = new();
    }

    public class PawnKindLifeStage
    {
        public GraphicData bodyGraphicData;
    }

    public struct IntVec3
    {
        public int x, y, z;
        public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public struct Rot4
    {
        private readonly int rotInt;
        public Rot4(int rotInt) { this.rotInt = rotInt; }
        public int AsInt => rotInt;
        public static Rot4 North => new Rot4(0);
        public static Rot4 South => new Rot4(2);
    }

    public enum DestroyMode { Vanish }

    public enum AltitudeLayer { BuildingBelowTop = 1, LayingMech = 2 }

    public static class Altitudes
    {
        public static float AltitudeFor(this AltitudeLayer alt) => (int)alt * 0.04f;
    }

    public class Thing
    {
        public ThingDef def;
        public IntVec3 Position;
        public Rot4 Rotation;
        public Map Map { get; private set; }
        public bool Spawned => Map != null;
        public bool Destroyed { get; private set; }
        /// <summary>
        /// The height is always 0 in this stub; RimWorld sets it from the thing's altitude layer.
        /// </summary>
        public Vector3 DrawPos => new Vector3(Position.x + 0.5f, 0f, Position.z + 0.5f);
        public IntVec3 InteractionCell => Position + def.interactionCellOffset;

        public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            Map = map;
            map.things.Add(this);
        }

        public virtual void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            Map.things.Remove(this);
            Map = null;
        }

        public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            if (Spawned) DeSpawn(mode);
            Destroyed = true;
        }

        protected virtual void Tick() { }

        /// <summary>The tick manager's call.</summary>
        public void DoTick() => Tick();

        protected virtual void DrawAt(Vector3 drawLoc, bool flip = false) => def.graphicData?.Graphic.Draw(drawLoc, Rotation, this);

        /// <summary>The renderer's call.</summary>
        public void Draw() => DrawAt(DrawPos);

        public virtual string GetInspectString() => "";

        public virtual IEnumerable<Gizmo> GetGizmos() { yield break; }

        public virtual void ExposeData() { }

        /// <summary>
        /// This gives the defName alone; RimWorld's things show their ThingID, which adds an id
        /// number.
        /// </summary>
        public override string ToString() => def.defName;
    }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> comps = new();

        public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();

        protected override void Tick()
        {
            foreach (var comp in comps) comp.CompTick();
        }
    }

    public class Building : ThingWithComps
    {
        protected GenDraw.FillableBarRequest BarDrawData => new GenDraw.FillableBarRequest { size = new Vector2(0.8f, 0.14f) };
    }

    public class Mote : Thing
    {
        public int lastMaintainTick = -1;
        public void Maintain() => lastMaintainTick = Find.TickManager.TicksGame;
    }

    public class Corpse : ThingWithComps
    {
        public Pawn InnerPawn;
    }

    public class CompProperties
    {
        public Type compClass = typeof(ThingComp);
    }

    public class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;
        public virtual void CompTick() { }
    }

    public static class ThingCompUtility
    {
        public static T TryGetComp<T>(this Thing thing) where T : ThingComp => (thing as ThingWithComps)?.GetComp<T>();
    }

    public class ThingOwner : List<Thing>
    {
        public bool Any => Count > 0;

        /// <summary>
        /// Every add succeeds and the merge flag is ignored, so a thing can be added twice or while
        /// another holder has it; RimWorld's owner can refuse, merges stacks and rejects a thing
        /// already held elsewhere.
        /// </summary>
        public bool TryAdd(Thing item, bool canMergeWithExistingStacks = true)
        {
            Add(item);
            return true;
        }

        public void ClearAndDestroyContents()
        {
            foreach (var thing in ToArray()) thing.Destroy();
            Clear();
        }
    }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def)
        {
            var thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            if (thing is ThingWithComps withComps)
            {
                foreach (var props in def.comps)
                {
                    var comp = (ThingComp)Activator.CreateInstance(props.compClass);
                    comp.parent = withComps;
                    comp.props = props;
                    withComps.comps.Add(comp);
                }
            }
            return thing;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing thing, IntVec3 loc, Map map)
        {
            thing.Position = loc;
            thing.SpawnSetup(map, false);
            return thing;
        }
    }

    public class Map
    {
        public readonly List<Thing> things = new();
        public Map() { Find.Maps.Add(this); }
    }

    public class TickManager
    {
        public int TicksGame;

        /// <summary>
        /// Every spawned thing on every map ticks each tick here; RimWorld ticks a thing only at
        /// the rate its def's tickerType sets, and some never.
        /// </summary>
        public void DoSingleTick()
        {
            TicksGame++;
            foreach (var thing in Find.Maps.SelectMany(m => m.things).ToList())
                if (thing.Spawned) thing.DoTick();
        }
    }

    public static class Find
    {
        public static TickManager TickManager = new();
        public static readonly List<Map> Maps = new();
    }

    public static class TickUtility
    {
        /// <summary>
        /// The thing is ignored, so every thing passes on the same ticks; RimWorld adds an offset
        /// from the thing's id to spread them apart.
        /// </summary>
        public static bool IsHashIntervalTick(this Thing thing, int interval) => Find.TickManager.TicksGame % interval == 0;
    }

    public class TargetInfo
    {
        public Thing thing;
        public IntVec3 cell;
        public Map map;
        public TargetInfo(IntVec3 cell, Map map) { this.cell = cell; this.map = map; }
        public static implicit operator TargetInfo(Thing thing) => new TargetInfo(thing.Position, thing.Map) { thing = thing };
    }

    public class LocalTargetInfo
    {
        public Thing Thing;
        public Pawn Pawn => Thing as Pawn;
        public static implicit operator LocalTargetInfo(Thing thing) => new LocalTargetInfo { Thing = thing };
    }

    public class LookTargets
    {
        public Thing thing;
        public LookTargets(Thing thing) { this.thing = thing; }
        public static implicit operator LookTargets(Thing thing) => new LookTargets(thing);
    }

    public class Pawn : ThingWithComps
    {
        public PawnKindDef kindDef;
        public Pawn_NeedsTracker needs = new();
        public Pawn_HealthTracker health = new();
        public Pawn_MindState mindState = new();
        public Pawn_AgeTracker ageTracker = new();
        public Job CurJob;
        public JobDef CurJobDef => CurJob?.def;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetInspectString()
        {
            // The daily charge rate, shown while the energy need has a charger.
            if (needs.energy?.currentCharger == null) return base.GetInspectString();
            return string.Format("Charging: {0:0.#} energy per day", 50f);
        }
    }

    public class Pawn_HealthTracker
    {
        public HediffSet hediffSet = new();

        /// <summary>
        /// Each call adds a new hediff, even of a def the pawn already has; RimWorld's tracker can
        /// merge it into the existing one and runs its add hooks.
        /// </summary>
        public Hediff AddHediff(HediffDef def)
        {
            var hediff = new Hediff { def = def };
            hediffSet.hediffs.Add(hediff);
            return hediff;
        }

        public void RemoveHediff(Hediff hediff) => hediffSet.hediffs.Remove(hediff);
    }

    public class HediffSet
    {
        public List<Hediff> hediffs = new();
        public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);
        public bool TryGetHediff(HediffDef def, out Hediff hediff) => (hediff = GetFirstHediffOfDef(def)) != null;
    }

    public class Hediff
    {
        public HediffDef def;
    }

    public class Pawn_MindState
    {
        public MentalStateHandler mentalStateHandler = new();
    }

    public class Pawn_AgeTracker
    {
        public PawnKindLifeStage CurKindLifeStage;
    }

    public class Graphic
    {
        public string path;
        public Vector2 drawSize;
        public void Draw(Vector3 loc, Rot4 rot, Thing thing) => GenDraw.Drawn.Add((this, loc, rot));
    }

    public class GraphicData
    {
        public string texPath;
        public Vector2 drawSize = new Vector2(1f, 1f);
        private Graphic graphic;
        public Graphic Graphic => graphic ??= GraphicColoredFor(null);
        public Graphic GraphicColoredFor(Thing thing) => new Graphic { path = texPath, drawSize = drawSize };
    }

    public static class SolidColorMaterials
    {
        public static Material SimpleSolidColorMaterial(Color col) => new Material { color = col };
    }

    public static class GenDraw
    {
        public struct FillableBarRequest
        {
            public Vector3 center;
            public Vector2 size;
            public float fillPercent;
            public Material filledMat, unfilledMat;
            public Rot4 rotation;
        }

        public static readonly List<FillableBarRequest> Bars = new();
        public static readonly List<(Graphic graphic, Vector3 loc, Rot4 rot)> Drawn = new();
        public static void DrawFillableBar(FillableBarRequest r) => Bars.Add(r);
    }

    public enum ThingRequestGroup { Undefined, MechCharger }

    public static class ThingListGroupHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Includes(ThingRequestGroup group, ThingDef def) =>
            group == ThingRequestGroup.MechCharger && def.thingClass == typeof(Building_MechCharger);
    }

    public abstract class Gizmo { }

    public class Command_Action : Gizmo
    {
        public Action action;
        public string defaultLabel;
    }

    public static class DebugSettings
    {
        public static bool ShowDevGizmos;
    }

    public enum LoadSaveMode { Inactive, PostLoadInit }

    public static class Scribe
    {
        public static LoadSaveMode mode;
    }

    public static class Log
    {
        public static readonly List<string> Warnings = new(), Errors = new();
        public static void Warning(string text) => Warnings.Add(text);
        public static void Error(string text) => Errors.Add(text);
    }

    public static class Messages
    {
        public static readonly List<(string text, MessageTypeDef type)> Sent = new();
        public static void Message(string text, LookTargets lookTargets, MessageTypeDef def, bool historical = true) => Sent.Add((text, def));
    }

    public struct NamedArgument
    {
        public object arg;
        public string label;
    }

    public static class NamedArgumentUtility
    {
        public static NamedArgument Named(this object arg, string label) => new NamedArgument { arg = arg, label = label };
    }

    public static class Translator
    {
        // As the game shows a key that has no translation: the key, then its named arguments.
        public static string Translate(this string key, params NamedArgument[] args) =>
            key + string.Concat(args.Select(a => $" {a.label}={a.arg}"));
    }

    public static class GenText
    {
        public static StringBuilder AppendLineIfNotEmpty(this StringBuilder sb) => sb.Length > 0 ? sb.AppendLine() : sb;
        public static string ToStringPercent(this float f) => (f * 100f).ToString("0") + "%";

        public static string ToStringTicksToPeriod(this int ticks) =>
            ticks >= GenDate.TicksPerDay ? $"{ticks / (float)GenDate.TicksPerDay:0.#} days"
            : ticks >= GenDate.TicksPerHour ? $"{ticks / (float)GenDate.TicksPerHour:0.#} hours"
            : $"{ticks / 60f:0.#} seconds";
    }
}
