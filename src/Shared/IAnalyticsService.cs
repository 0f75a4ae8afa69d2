/*
 * Contract for reporting user actions, exceptions and screen views by name.
 */
namespace Shared.PomodoroTimer
{
    public interface IAnalyticsService
    {
        void TrackAction(string action);
        void TrackException(string exception);
        void TrackScreen(string screen);
    }
}
