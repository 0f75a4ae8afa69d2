/*
 * Shows a one-button alert dialog with the given title and text. A boolean flag stored in
 * SharedPreferencesService under the given key stops it from being shown again.
 */
using Android.Content;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace Droid.PomodoroTimer.Services
{
    public static class MessageService
    {
        /// <summary>
        /// Shows the message once per key; the key is remembered in the default preferences.
        /// </summary>
        public static void ShowMessage(Context context, string title, string text, string key)
        {
            var configuration = new SharedPreferencesService(context);
            if (configuration.LoadConfiguration(key, false))
            {
                return;
            }
            // The flag is saved before the dialog is built, so the message counts as shown even if
            // the dialog is dismissed at once.
            configuration.SaveConfiguration(key, true);
            AlertDialog.Builder alert = new AlertDialog.Builder(context);
            alert.SetTitle(title);
            alert.SetMessage(text);
            alert.SetPositiveButton(context.Resources.GetString(Resource.String.buttonOk), (s, e) => { });
            alert.Create().Show();
        }
    }
}
