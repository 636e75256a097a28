// Stands in for the game: sounds played once or sustained, kept in a list where a caller can read them.
using System.Collections.Generic;

namespace Verse.Sound
{
    public struct SoundInfo
    {
        public Thing maker;
        public static SoundInfo InMap(Thing maker) => new SoundInfo { maker = maker };
        public static implicit operator SoundInfo(Thing maker) => InMap(maker);
    }

    /// <summary>
    /// This stub's sustainer never ends by itself; in RimWorld one that is not maintained each tick
    /// fades out.
    /// </summary>
    public class Sustainer
    {
        public SoundDef def;
        public bool Ended;
        public int lastMaintainTick = -1;

        public void Maintain() => lastMaintainTick = Find.TickManager.TicksGame;

        public void End()
        {
            Ended = true;
            SoundStarter.Played.Add((def, "End"));
        }
    }

    public static class SoundStarter
    {
        public static readonly List<(SoundDef def, string how)> Played = new();

        public static void PlayOneShot(this SoundDef soundDef, SoundInfo info) => Played.Add((soundDef, "OneShot"));

        public static Sustainer TrySpawnSustainer(this SoundDef soundDef, SoundInfo info)
        {
            Played.Add((soundDef, "Sustain"));
            return new Sustainer { def = soundDef };
        }
    }
}
