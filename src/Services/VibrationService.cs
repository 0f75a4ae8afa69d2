/*
 * Vibrates the device for 500 milliseconds through the application context's system vibrator
 * service.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace Droid.PomodoroTimer.Services
{
    public class VibrationService
    {
        public void Vibrate()
        {
            var vibrator = (Vibrator)Application.Context.GetSystemService(Context.VibratorService);
            vibrator.Vibrate(500);
        }
    }
}
