// Stands in for the game: a pawn's job and mental state.
namespace Verse.AI
{
    public class Job
    {
        public JobDef def;
        public LocalTargetInfo targetA;
        public Job(JobDef def, LocalTargetInfo targetA) { this.def = def; this.targetA = targetA; }
    }

    public class MentalStateHandler
    {
        public MentalStateDef CurStateDef;

        public bool TryStartMentalState(MentalStateDef stateDef)
        {
            CurStateDef = stateDef;
            return true;
        }
    }
}

namespace Verse.AI.Group
{
    /// <summary>The hemo gestator's file imports this namespace; nothing in it is called.</summary>
    public class Lord { }
}
