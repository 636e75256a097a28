/*
 * Activates the reformat ability on one mech three times. The first activation adds a reformatting
 * hediff and the blood-fueled hediff and empties energy. The second removes only the blood-fueled
 * hediff. The third runs on a mech without an energy need and must not throw.
 */
using System.Linq;
using RimWorld;
using URBloodIsFuel;
using Verse;
using Xunit;

public class ReformatTests : GameTest
{
    [Fact]
    public void ReformatTogglesBloodPowerAndEmptiesEnergy()
    {
        var ability = new Ability(null, DefDatabase<AbilityDef>.GetNamed("URReformatMech"));
        var mech = Mech(bloodFueled: false);
        // Energy is set to 80 so the reset to 0 is visible.
        mech.needs.energy.CurLevel = 80f;
        ability.Activate(mech, null);
        Assert.Equal(new[] { URDefOf.URReformatting, URDefOf.URBloodFueled }, mech.health.hediffSet.hediffs.Select(h => h.def));
        Assert.Equal(0f, mech.needs.energy.CurLevel);

        ability.Activate(mech, null);
        Assert.Equal(new[] { URDefOf.URReformatting }, mech.health.hediffSet.hediffs.Select(h => h.def));
        // With the energy need removed, the final activation passes as long as it does not throw.
        mech.needs.energy = null;
        ability.Activate(mech, null);
    }
}
