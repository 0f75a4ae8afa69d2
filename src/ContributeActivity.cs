/*
 * Shows the contribute text under a toolbar whose Up arrow closes the screen. It also passes
 * "Contribute" to cl.TrackScreen when created.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Droid.PomodoroTimer
{
	[Activity]
	public class ContributeActivity : BaseActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.ContributeLayout);

			SetTitle(Resource.String.contribute);

			SetSupportActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			cl.TrackScreen("Contribute");

			FindViewById<TextView>(Resource.Id.contributeTextView).Text = Resources.GetString(Resource.String.contributeText);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
			// Up finishes only this activity; other items go to the base class.
			case Android.Resource.Id.Home:
				Finish();
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}
	}
}
