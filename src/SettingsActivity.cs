using Android.App;
using Android.OS;
using Android.Preferences;

namespace Droid.PomodoroTimer
{
	/// <summary>
	/// Edits the global settings, or a category's own ones when given a "CategoryId" extra.
	/// </summary>
	[Activity]
	public class SettingsActivity : PreferenceActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetTitle(Resource.String.settings);

			// A category's preferences are the shared preferences named by its id.
			var categoryId = Intent.Extras?.GetString("CategoryId");
			if (categoryId != null)
			{
				PreferenceManager.SharedPreferencesName = categoryId;
			}

			AddPreferencesFromResource(Resource.Xml.Preferences);
		}
	}
}
