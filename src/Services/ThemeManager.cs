/*
 * Caches the accent color in AccentColor when ApplyCurrentTheme runs, and it is 0 until then.
 * GetAccentColor ignores its context and always returns the colorAccent resource id.
 */
using Android.Content;

namespace Droid.PomodoroTimer.Services
{
    public static class ThemeManager
    {
        public static int AccentColor { get; private set; }

        public static int GetAccentColor(Context context)
        {
            return Resource.Color.colorAccent;
        }

        public static void ApplyCurrentTheme(Context context)
        {
            AccentColor = context.Resources.GetColor(GetAccentColor(context));
        }
    }
}
