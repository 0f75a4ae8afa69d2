/*
 * The constructor accepts a context but stores nothing; no other members exist.
 */
using Android.Content;

namespace Droid.PomodoroTimer.Services
{
    public class LocalizationService
    {
        public LocalizationService(Context context)
        {
        }
    }
}
