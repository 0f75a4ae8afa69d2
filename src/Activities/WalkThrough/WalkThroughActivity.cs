/*
 * Shows the walk-through text under a toolbar whose Up arrow closes the screen. OnCreate sets the
 * layout, title and toolbar, passes "WalkThrough" to cl.TrackScreen, then fills the text view from
 * resources.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Droid.PomodoroTimer.Activities.WalkThrough
{
	[Activity]
	public class WalkThroughActivity : BaseActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.WalkThroughLayout);

			SetTitle(Resource.String.walkthrough);

			SetSupportActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			cl.TrackScreen("WalkThrough");

			FindViewById<TextView>(Resource.Id.walkThroughTextView).Text = Resources.GetString(Resource.String.walkThroughText);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
			// Up finishes only this activity; any other item goes to the base class.
			case Android.Resource.Id.Home:
				Finish();
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}
	}
}
