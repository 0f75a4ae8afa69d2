using Android.OS;
using Android.Support.V7.App;
using Autofac;
using Droid.PomodoroTimer.Services;

namespace Droid.PomodoroTimer
{
	/// <summary>
	/// Applies the theme and gives every screen the analytics service as cl.
	/// </summary>
	public class BaseActivity : AppCompatActivity
	{
		protected AnalyticsService cl;

		protected override void OnCreate(Bundle bundle)
		{
			ThemeManager.ApplyCurrentTheme(this);
			base.OnCreate(bundle);
			cl = IoCService.Container.Resolve<AnalyticsService>();
		}
	}
}
