/*
 * Builds a fixed seven-entry About menu and turns each tap into one action: sending feedback by
 * email, opening the store listing, routing to a donate or contribute screen, opening web pages,
 * or starting the walkthrough and licence activities. OnCreate sets up the toolbar, picks the
 * donate label from the purchase state and binds the list. The item-click handler then dispatches
 * on the tapped position.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Autofac;
using Droid.PomodoroTimer.Activities.WalkThrough;
using Droid.PomodoroTimer.Services;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Droid.PomodoroTimer.Activities.About
{
	[Activity]
	public class AboutActivity : BaseActivity
	{
		/// <summary>
		/// Read once in OnCreate only to choose the third entry's label, while the click handler
		/// asks the purchase service again, so the label reflects the state when the screen opened
		/// and the tap follows the state at click time.
		/// </summary>
		bool userAlreadyDonated;
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.ListViewActivityLayout);

			SetTitle(Resource.String.aboutTitle);

			var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

			// If setting the toolbar throws, the exception is swallowed after a TrackException
			// call so the screen still opens.
			try
			{
				SetSupportActionBar(toolbar);    
			}
			catch
			{
				cl.TrackException("WTF SAMSUNG!");
			}     
			SupportActionBar.SetDisplayHomeAsUpEnabled (true);

			cl.TrackScreen ("About");
	
			userAlreadyDonated = IoCService.Container.Resolve<PurchaseService>().UserAlreadyDonated();

			string[] items;

			string contact = this.Resources.GetString(Resource.String.contact);
			string rateTheApp = this.Resources.GetString(Resource.String.rateTheApp);
			string walkthrough = this.Resources.GetString(Resource.String.walkthrough);
			// Users who have already paid see the contribute wording instead of the donate wording
			// in the same list slot.
			string donate = string.Empty;
			if (userAlreadyDonated)
			{
				donate = this.Resources.GetString(Resource.String.contribute);
			}
			else
			{
				donate = this.Resources.GetString(Resource.String.donate);
			}

			string helpusTranslate = this.Resources.GetString(Resource.String.helpusTranslate);
			string followUs = this.Resources.GetString(Resource.String.followUs);
			string thirdPartyLicense = this.Resources.GetString(Resource.String.thirdPartyLicense);
			// In the click switch's order (0 contact, 1 rate, 2 donate, 3 follow us, 4 translate,
			// 5 walkthrough, 6 licences): reordering, adding or removing entries changes which
			// action a tap runs.
			items = new string[]
			{
				contact,
				rateTheApp,
				donate,
				followUs,
				helpusTranslate,
				walkthrough,
				thirdPartyLicense
			};

			// SimpleListItem1 renders each string as a single text row, and the adapter position
			// equals the array index the click handler switches on.
			ArrayAdapter<string> adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, items);
			ListView MenuListView = FindViewById<ListView>(Resource.Id.listView1);
			MenuListView.Adapter = adapter;
			MenuListView.ItemClick += MenuListView_ItemClick;
		}

		/// <summary>
		/// The home item is the up arrow enabled in OnCreate; it closes this activity rather than
		/// launching a parent, and every other item is left to the base class.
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

		void MenuListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			switch (e.Position)
			{
			case 0:// feedback				

				cl.TrackAction("Feedback");
				// ActionSend with the message/rfc822 type limits the chooser to email apps; the
				// recipient is a fixed address and the subject reuses the contact label.
				Intent intent = new Intent(Intent.ActionSend);

				intent.PutExtra(Intent.ExtraEmail, new[] { "feedback@norrerix.io" });
				intent.PutExtra(Intent.ExtraSubject, this.Resources.GetString(Resource.String.contact));

				intent.SetType("message/rfc822");

				this.StartActivity(intent);
				break;
			case 1:// rate app
				
				cl.TrackAction("RateApp_About");
				try
				{
					// Tries the Play Store app first; when no app handles the market scheme,
					// ActivityNotFoundException falls back to the store's web page for the same
					// package name.
					StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + PackageName)));
				}
				catch (ActivityNotFoundException)
				{
					StartActivity(new Intent(Intent.ActionView,
					                         Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + PackageName)));
				}
				break;
			case 2:// donate
				
				// Without a connection only an OK dialog is shown, and neither purchase screen
				// starts.
				if (!InternetConnectivityService.IsConnected)
				{
					AlertDialog.Builder donateAlert = new AlertDialog.Builder(this);
					donateAlert.SetMessage(this.Resources.GetString(Resource.String.DonateMissingConnection));
					donateAlert.SetPositiveButton(this.Resources.GetString(Resource.String.buttonOk), (s, ev) => { });
					donateAlert.Create().Show();
					cl.TrackException("DonateMenu_MissingInternet");
				}
				else
				{
					if (IoCService.Container.Resolve<PurchaseService>().UserAlreadyDonated())
					{
						cl.TrackAction("Contribute");
						Intent contributeIntent = new Intent(this, typeof(ContributeActivity));
						this.StartActivity(contributeIntent);
					}
					else
					{
						cl.TrackAction("GoPro");
						Intent donateIntent = new Intent(this, typeof(DonateActivity));
						this.StartActivity(donateIntent);
					}
				}
				break;
			case 3:
				Intent followUsIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://twitter.com/norrerix_io"));
				this.StartActivity(followUsIntent);
				break;
			case 4:
				
				cl.TrackAction("HelpTranslate");
				// Any exception from starting the browser is caught and reported, so a device with
				// no handler for the link leaves this screen open.
				try
				{
					Intent helpTranslateIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://norrerix.oneskyapp.com/collaboration/project?id=141273"));
					this.StartActivity(helpTranslateIntent);
				}
				catch (System.Exception ex)
				{
					cl.TrackException("HelpTranslate: " + ex.ToString());
				}
				break;
			case 5://walkthrough
				cl.TrackAction("WalkThrough");
				Intent walkThroughIntent = new Intent(this, typeof(WalkThroughActivity));
				this.StartActivity(walkThroughIntent);
				break;
			case 6://third party licenses				
				cl.TrackAction("ThirdPartyLicense");
				Intent thirdPartyIntent = new Intent(this, typeof(ThirdPartyLicenseActivity));
				this.StartActivity(thirdPartyIntent);
				break;
			}

		}
	}
}
