// Stand-in for PolymindGames' wieldable use API (framework): use phases, use handlers and their blockers.
using PolymindGames.InputSystem.Behaviours;

namespace PolymindGames.WieldableSystem
{
    // The input producers send Start, Hold and Cancel; the other names are read by the consumers.
    // Each name stands for a set of produced phases and == tests whether the sets meet:
    // Performed is the press and every held frame, Finished/Canceled/Stopped is the release.
    public readonly struct UsePhase
    {
        private readonly int m_Mask;

        private UsePhase(int mask) => m_Mask = mask;

        public static readonly UsePhase Start = new(1);
        public static readonly UsePhase Hold = new(2);
        public static readonly UsePhase Cancel = new(4);
        public static readonly UsePhase Started = new(1);
        public static readonly UsePhase Performed = new(1 | 2);
        public static readonly UsePhase Finished = new(4);
        public static readonly UsePhase Canceled = new(4);
        public static readonly UsePhase Stopped = new(4);

        public static bool operator ==(UsePhase a, UsePhase b) => (a.m_Mask & b.m_Mask) != 0;
        public static bool operator !=(UsePhase a, UsePhase b) => !(a == b);
        public override bool Equals(object obj) => obj is UsePhase other && this == other;
        public override int GetHashCode() => 0;
        public override string ToString() => m_Mask switch { 1 => "Start", 2 => "Hold", 4 => "Cancel", _ => "Performed" };
    }

    public interface IUseInputHandler
    {
        ActionBlockHandler UseBlocker { get; }
        bool Use(UsePhase usePhase, UseAction useAction);
    }
}

namespace PolymindGames
{
    public sealed class ActionBlockHandler
    {
        public bool IsBlocked { get; private set; }
    }
}
