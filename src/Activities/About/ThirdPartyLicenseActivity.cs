/*
 * Shows the bundled third-party licence page in a WebView loaded from the app's assets, with the
 * same toolbar setup and up-button handling as the About screen.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Support.V7.Widget;

namespace Droid.PomodoroTimer.Activities.About
{
	[Activity]
	public class ThirdPartyLicenseActivity : BaseActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.ThirdPartyLicenseLayout);

			SetTitle(Resource.String.thirdPartyLicense);

			var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

			// A failure while setting the toolbar is swallowed after a TrackException call, so the
			// licence page still loads.
			try
			{
				SetSupportActionBar(toolbar);    
			}
			catch
			{
				cl.TrackException("WTF SAMSUNG!");
			}     

			SupportActionBar.SetDisplayHomeAsUpEnabled (true);

			cl.TrackScreen ("ThirdPartyLicense");
	
			WebView webView = FindViewById<WebView>(Resource.Id.webView1);
			webView.LoadUrl("file:///android_asset/ThirdPartyLicenses.html");
		}

		/// <summary>
		/// Up closes the activity, and other items go to the base class.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
			case Android.Resource.Id.Home:
				// app icon in action bar clicked; goto parent activity.
				Finish();
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}
	}   
}
