/*
 * Shared helpers and Harmony patches that fit fuel chargers into vanilla charging. Fuel chargers
 * are added to the mech charger lookup group, and only blood-fueled mechs may use them while other
 * chargers turn those mechs away. The pawn inspect string reads its daily charge rate from EggUtil
 * instead of a fixed value. URDefOf binds the two hediffs by name, and VanillaFunctions captures
 * raw pointers to two base Tick methods so subclasses can call them directly.
 */
using RimWorld;
using System;
using System.Collections.Generic;
using Verse;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;


namespace URBloodIsFuel
{
    public static class EggUtil
    {
        /// <summary>
        /// Daily charge rate shown in a mech's inspect text; the mech must have an energy need.
        /// </summary>
        public static float GetChargePerDayUnmarked(Pawn mech)
        {
            if (mech.needs.energy.currentCharger is Building_FuelCharger)
            {
                // 500 divided by bandwidth, so a bandwidth-2 mech shows 250 per day.
                return Building_FuelCharger.FuelChargePerDay / mech.GetStatValue(StatDefOf.BandwidthCost);
            }
            else
            {
                // Any other charger, or none, reports 50 per day.
                return 50f;
            }
        }
    }

    /// <summary>
    /// The DefOf attribute makes the game fill these fields with the defs whose names match the
    /// field names.
    /// </summary>
    [DefOf]
    public static class URDefOf
    {
        public static HediffDef URBloodFueled;
        public static HediffDef URReformatting;

        static URDefOf()
        {
            DefOfHelper.EnsureInitializedInCtor(typeof(URDefOf));
        }
    }

    public static class VanillaFunctions
    {
        /// <summary>
        /// Looks up the Tick declared on each base type itself, and fails loudly at startup if
        /// either one is missing.
        /// </summary>
        static VanillaFunctions()
        {
            MethodInfo methodInfo =
                typeof(Building_WorkTableAutonomous).GetMethod("Tick", BindingFlags.DeclaredOnly | BindingFlags.Instance |
                                                             BindingFlags.NonPublic);

            if (methodInfo == null)
            {
                throw new MissingMethodException("Failed to find 'Tick'");
            }

            // A function pointer from the method handle calls that exact method body, without
            // virtual dispatch to subclass overrides.
            unsafe
            {
                _WorktableAutonomousTick =
                    (delegate*<Building_WorkTableAutonomous, void>)(void*)methodInfo.MethodHandle.GetFunctionPointer();
            }

            methodInfo =
                typeof(ThingWithComps).GetMethod("Tick", BindingFlags.DeclaredOnly | BindingFlags.Instance |
                                                                         BindingFlags.NonPublic);

            if (methodInfo == null)
            {
                throw new MissingMethodException("Failed to find 'Tick'");
            }

            unsafe
            {
                _ThingWithCompsTick =
                    (delegate*<ThingWithComps, void>)(void*)methodInfo.MethodHandle.GetFunctionPointer();
            }
        }

        private static readonly unsafe delegate*<Building_WorkTableAutonomous, void> _WorktableAutonomousTick;

        private static readonly unsafe delegate*<ThingWithComps, void> _ThingWithCompsTick;

        public static unsafe void WorktableAutonomousTick<T>(T thing) where T : Building_WorkTableAutonomous =>
            _WorktableAutonomousTick(thing);

        public static unsafe void ThingWithCompsTick<T>(T thing) where T : ThingWithComps => _ThingWithCompsTick(thing);
    }

    /// <summary>
    /// Runs after the vanilla group check and only ever turns a false result into true.
    /// </summary>
    [HarmonyPatch(typeof(ThingListGroupHelper), "Includes")]
    public class URThingRequestGroupPatch
    {
        [HarmonyPostfix]
        private static void PatchThingRequestGroup(ref bool __result, ThingRequestGroup group, ThingDef def)
        {
            if (__result) return;
            // Only defs whose thing class is exactly Building_FuelCharger are added to the charger
            // group; subclasses are not matched.
            if (group == ThingRequestGroup.MechCharger && def.thingClass == typeof(Building_FuelCharger))
            {
                __result = true;
            }
        }
    }

    [HarmonyPatch(typeof(Building_MechCharger), "CanPawnChargeCurrently")]
    public class URPawnCanChargePatch
    {
        [HarmonyPostfix]
        private static void PatchCanPawnChargeCurrently(ref bool __result, Building_MechCharger __instance, Pawn pawn)
        {
            if (!__result) return;
            // Fuel chargers need fuel and a blood-fueled mech; every other charger refuses
            // blood-fueled mechs.
            if (__instance is Building_FuelCharger fuelCharger)
            {
                if (!fuelCharger.HasFuel)
                {
                    __result = false;
                    return;
                }
                if (!pawn.health.hediffSet.TryGetHediff(URDefOf.URBloodFueled, out _))
                {
                    __result = false;
                    return;
                }
            }
            else
            {
                if (pawn.health.hediffSet.TryGetHediff(URDefOf.URBloodFueled, out _))
                {
                    __result = false;
                }
            }
        }
    }

    [HarmonyPatch(typeof(Pawn), "GetInspectString")]
    public class URChargeSpeedTransPatch
    {
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> PatchGetInspectString(IEnumerable<CodeInstruction> instructions)
        {
            int indexOfConst = -1;
            var instructionsList = new List<CodeInstruction>(instructions);
            for (var i = 0; i < instructionsList.Count; i++)
            {
                if (instructionsList[i].opcode == OpCodes.Ldc_R4)
                {
                    if ((float)instructionsList[i].operand == 50f)
                    {
                        indexOfConst = i;
                        break;
                    }
                }
            }

            if (indexOfConst > -1)
            {
                // Reuses the constant's slot to load the pawn as the argument; the inserted call
                // then leaves a float on the stack, just as the constant did.
                instructionsList[indexOfConst].opcode = OpCodes.Ldarg_0;
                instructionsList.Insert(indexOfConst + 1,
                    new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(EggUtil), "GetChargePerDayUnmarked")));
            }
            // If no such constant exists, the method is returned unchanged.
            return instructionsList;
        }
    }

    
}
