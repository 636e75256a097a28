/*
 * A mech ability that toggles the target between blood power and normal power. Each use adds a
 * reformatting hediff, which it can first clear, then removes the blood-fueled hediff if present
 * or adds it if absent, and empties the mech's energy.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace URBloodIsFuel
{
    public class CompAbilityEffect_ReformatMech : CompAbilityEffect_WithDuration
    {
        /// <summary>
        /// Casts the stored props to this mod's properties type, so the def must use
        /// CompProperties_AbilityReformatMech.
        /// </summary>
        public new CompProperties_AbilityReformatMech Props =>
            (CompProperties_AbilityReformatMech)props;

        public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
        {
            var mechFuel = URDefOf.URBloodFueled;
            var reformat = URDefOf.URReformatting;
            var health = target.Pawn.health;
            base.Apply(target, dest);
            if (target == null) return;
            // Removes the first existing reformatting hediff before a fresh one is added.
            if (Props.replaceExisting)
            {
                var firstHediffOfDef = health.hediffSet.GetFirstHediffOfDef(reformat);
                if (firstHediffOfDef != null)
                {
                    health.RemoveHediff(firstHediffOfDef);
                }
            }
            health.AddHediff(reformat);
            // Toggle: one use removes blood power and the next use gives it back.
            var hediff = health.hediffSet.GetFirstHediffOfDef(mechFuel);
            if (hediff != null)
            {
                health.RemoveHediff(hediff);
            }
            else
            {
                health.AddHediff(mechFuel);
            }
            // Pawns without an energy need are skipped; otherwise energy drops to zero after the
            // switch.
            if(target.Pawn.needs.energy != null)
            {
                target.Pawn.needs.energy.CurLevel = 0f;
            }
        }
    }
    /// <summary>
    /// Def-side settings for the reformat ability; replaceExisting is the one read by Apply.
    /// </summary>
    public class CompProperties_AbilityReformatMech : CompProperties_AbilityEffectWithDuration
    {
        public HediffDef hediffDef;

        public bool drainEnergy = true;
        
        public bool replaceExisting = true;
    }
}
