/*
 * Drives the About screen through AppTest: each test opens AboutActivity, checks one list row's
 * label and clicks it, then inspects what Device recorded. Device can record sent intents, the
 * activity stack or an open dialog. Outgoing mail and web links must show up as exactly one sent
 * intent, while in-app screens must instead become the current Screen. Every UI touch is taken
 * under Device.UiLock so it cannot interleave with the app's own UI work.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Droid.PomodoroTimer.Activities.About;
using Droid.PomodoroTimer.Activities.WalkThrough;
using Xunit;

namespace Droid.PomodoroTimer.Tests
{
    public class AboutTests : AppTest
    {
        /// <summary>
        /// Starts the activity from whatever Screen currently is, so the new one lands on top of
        /// the existing activity stack.
        /// </summary>
        static void Open(Type type)
        {
            lock (Device.UiLock)
            {
                Screen.StartActivity(new Intent(Screen, type));
            }
        }

        // Taps the entry at row after checking its label, so labels and actions must agree.
        static void TapEntry(int row, string label)
        {
            Open(typeof(AboutActivity));
            var list = Find<ListView>("listView1");
            lock (Device.UiLock)
            {
                // The label is checked before the click so that a reordered list fails here
                // instead of asserting on the wrong action.
                Assert.Equal(label, ((TextView)list.GetChildAt(row)).Text);
                list.PerformItemClick(row);
            }
        }

        [Fact]
        public void ContactMailsFeedback()
        {
            TapEntry(0, "Contact us");
            // Sending mail is one intent that leaves the app; the subject repeats the row label.
            var mail = Assert.Single(Device.SentIntents);
            Assert.Equal(Intent.ActionSend, mail.Action);
            Assert.Equal("message/rfc822", mail.Type);
            Assert.Equal(new[] { "feedback@norrerix.io" }, mail.Extras.Get(Intent.ExtraEmail));
            Assert.Equal("Contact us", mail.Extras.GetString(Intent.ExtraSubject));
        }

        [Fact]
        public void RateOpensStoreWebPageWithoutStoreApp()
        {
            TapEntry(1, "Rate the app");
            var page = Assert.Single(Device.SentIntents);
            Assert.Equal(Intent.ActionView, page.Action);
            // The store page URL is built from the app's own package name.
            Assert.Equal("http://play.google.com/store/apps/details?id=" + Screen.PackageName, page.Data.ToString());
        }

        /// <summary>
        /// Offline, the screen stays on AboutActivity with an alert, so the stack grows by one
        /// (About itself); online, the Donate or Contribute screen opens on top and it grows by
        /// two. A recorded donation switches both the row label and the target from Donate to
        /// Contribute. No intent leaves the app in any case.
        /// </summary>
        [Theory]
        [InlineData(false, false, "Donate", typeof(AboutActivity))]
        [InlineData(true, false, "Donate", typeof(DonateActivity))]
        [InlineData(true, true, "Contribute", typeof(ContributeActivity))]
        public void DonateNeedsNetworkAndFollowsPurchase(bool online, bool donated, string label, Type screen)
        {
            Device.NetworkConnected = online;
            if (donated)
            {
                Billing.Store.MarkPurchased("donation");
            }
            var before = Device.Activities.Count;
            TapEntry(2, label);
            Assert.IsType(screen, Screen);
            Assert.Equal(before + (online ? 2 : 1), Device.Activities.Count);
            // The ?. makes the expected message null when no dialog is open, which is the online
            // case.
            Assert.Equal(online ? null : "An internet connection is needed to donate.", ((AlertDialog)Device.OpenDialog)?.Message);
            Assert.Empty(Device.SentIntents);
        }

        [Theory]
        [InlineData(3, "Follow us", "https://twitter.com/norrerix_io")]
        [InlineData(4, "Help us translate", "https://norrerix.oneskyapp.com/collaboration/project?id=141273")]
        public void LinksOpenTheirPages(int row, string label, string url)
        {
            TapEntry(row, label);
            var page = Assert.Single(Device.SentIntents);
            Assert.Equal(Intent.ActionView, page.Action);
            Assert.Equal(url, page.Data.ToString());
        }

        [Fact]
        public void WalkthroughAndLicencesOpenTheirScreens()
        {
            TapEntry(5, "Walkthrough");
            Assert.IsType<WalkThroughActivity>(Screen);
            TapEntry(6, "Third-party licenses");
            Assert.IsType<ThirdPartyLicenseActivity>(Screen);
            // The licence page is a bundled asset; its title is checked for a library name to show
            // the HTML actually loaded.
            var web = Find<WebView>("webView1");
            Assert.Equal("file:///android_asset/ThirdPartyLicenses.html", web.Url);
            Assert.Contains("Autofac", web.Title);
        }

        [Theory]
        [InlineData(typeof(AboutActivity))]
        [InlineData(typeof(WalkThroughActivity))]
        [InlineData(typeof(ThirdPartyLicenseActivity))]
        [InlineData(typeof(DonateActivity))]
        [InlineData(typeof(ContributeActivity))]
        public void HomeClosesScreen(Type type)
        {
            var below = Screen;
            Open(type);
            lock (Device.UiLock)
            {
                Assert.True(Screen.OnOptionsItemSelected(new MenuItem(Android.Resource.Id.Home)));
            }
            Assert.Same(below, Screen);
            Assert.DoesNotContain(Device.Activities, a => a.GetType() == type);
        }
    }
}
