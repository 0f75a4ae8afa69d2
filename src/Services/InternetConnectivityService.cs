/*
 * Reports whether the active network is connected. With no active network the null-conditional
 * result is not true, so the property returns false.
 */
using Android.App;
using Android.Content;
using Android.Net;

namespace Droid.PomodoroTimer.Services
{
    public static class InternetConnectivityService
    {
        public static bool IsConnected
        {
            get
            {
                var connectivityManager = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
                return connectivityManager.ActiveNetworkInfo?.IsConnected == true;
            }
        }
    }
}
