/*
 * Reads a category id from the launching intent and resolves the category manager and statistic
 * service from IoCService. It then fills four text views, once, in OnCreate: the name, the
 * all-time totals, a line per day and the average. Nothing refreshes them later.
 */
using System;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Autofac;
using Droid.PomodoroTimer.Services;
using Droid.PomodoroTimer.Utility;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Droid.PomodoroTimer
{
	/// <summary>
	/// One category's all-time totals and its last seven days with their average.
	/// </summary>
	[Activity]
	public class CategoryDetailsActivity : BaseActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.CategoryDetailsLayout);

			SetTitle(Resource.String.categoryDetails);

			SetSupportActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			cl.TrackScreen("CategoryDetails");

			// The launching intent must carry a CategoryId string extra.
			var categoryId = Intent.Extras.GetString("CategoryId");
			var statisticService = IoCService.Container.Resolve<StatisticService>();

			// An unknown id leaves the name empty instead of failing.
			FindViewById<TextView>(Resource.Id.nameTextView).Text = IoCService.Container.Resolve<CategoryManager>().RetrieveCategory(categoryId)?.Name;

			// MinValue to MaxValue spans every recorded session.
			var total = statisticService.GetAllTimeStatisticsForCategory(categoryId, DateTime.MinValue, DateTime.MaxValue);
			FindViewById<TextView>(Resource.Id.totalTextView).Text = string.Format(Resources.GetString(Resource.String.categoryTotals),
				total.PomodoroCount, DateTimeUtility.ConvertTimeSpanToString(total.PomodoroDuration), total.BreakCount);

			// Newest day first, today included.
			var days = statisticService.GetCategoryStatisticByDay(categoryId, DateTime.Today.AddDays(-6), DateTime.Today);
			FindViewById<TextView>(Resource.Id.daysTextView).Text = string.Join("\n",
				days.Select(d => d.Title + ": " + d.PomodoroCount + ", " + DateTimeUtility.ConvertTimeSpanToString(d.PomodoroDuration)));

			// The average uses the same seven-day list that was just printed.
			var average = statisticService.GetAverage(days);
			FindViewById<TextView>(Resource.Id.averageTextView).Text = string.Format(Resources.GetString(Resource.String.categoryAverage),
				average.PomodoroCount, DateTimeUtility.ConvertTimeSpanToString(average.PomodoroDuration));
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
			case Android.Resource.Id.Home:
				Finish();
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}
	}
}
