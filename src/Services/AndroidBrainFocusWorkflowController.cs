/*
 * Declares an empty class in the services namespace; it has no members.
 */
namespace Droid.PomodoroTimer.Services
{
    public class AndroidBrainFocusWorkflowController
    {
    }
}
