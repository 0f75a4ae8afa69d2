/*
 * Holds the kind of session under way; a new instance starts at WorkInProgress, the enum's first
 * value.
 */
namespace Shared.PomodoroTimer.Services
{
    public enum SessionState
    {
        WorkInProgress,
        BreakInProgress,
        LongBreakInProgress
    }

    public class SessionStateService
    {
        public SessionState CurrentState { get; set; }
    }
}
