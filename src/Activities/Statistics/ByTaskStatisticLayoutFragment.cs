/*
 * Shows a date-range breakdown of pomodoro time per task as a doughnut chart of the six largest
 * tasks, plus a list of every task's total. Two date labels and an edit button open date-picker
 * dialogs built by CreateDialog; each callback stores the chosen date in the shared
 * startDate/endDate fields and redraws through UpdateScreen. UpdateScreen gets its rows from
 * CreateStatistics, which turns the statistic service's per-title durations into named view
 * models. The chart's colours are written back onto those view models, so the list's text colours
 * match the chart's slices.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Autofac;
using Com.Syncfusion.Charts;
using Com.Syncfusion.Charts.Enums;
using Droid.PomodoroTimer.Services;
using Droid.PomodoroTimer.Utility;
using Droid.PomodoroTimer.ViewModel;
using Java.Lang;
using Java.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Droid.PomodoroTimer.Activities.Statistics
{ 
	public class ByTaskStatisticLayoutFragment : Android.Support.V4.App.Fragment
	{
		private SfChart chart;
		private TextView startDateTextView;
		private TextView endDateTextView;
		private DateTime startDate;
		private DateTime endDate;

		private const int TIME_DIALOG_START_ID = 1000;
		private const int TIME_DIALOG_END_ID = 1001;
		private const int TIME_DIALOG_START_EDITALL_ID = 1002;

		private FrameLayout chartLayout;

		private RecyclerView itemsRecyclerView;
		private RecyclerView.LayoutManager itemsRecyclerViewLayoutManager;
		private StatisticsByTaskItemAdapter statisticsByTaskItemAdapter;

		private ImageButton editButton;

		private StatisticService statisticService;
		private AnalyticsService analyticsservice;

		public ByTaskStatisticLayoutFragment()
		{
		}

		protected ByTaskStatisticLayoutFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>
		/// Resolves the services here, not in the constructor, so they exist before
		/// OnActivityCreated calls UpdateScreen; the layout is inflated unattached (false) because
		/// the fragment manager attaches it.
		/// </summary>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			statisticService = IoCService.Container.Resolve<StatisticService>();
			analyticsservice = IoCService.Container.Resolve<AnalyticsService>();

            return inflater.Inflate(Resource.Layout.StatisticLayoutFragment, container, false);
        }

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			// The chart is built in code and added to the layout's frame, so it is rebuilt
			// whenever the activity is created.
			chart = new SfChart(View.Context);
            
			chart.Legend.Visibility = Com.Syncfusion.Charts.Enums.Visibility.Gone;

			chartLayout = View.FindViewById<FrameLayout>(Resource.Id.frameLayout);
			chartLayout.AddView(chart);

			startDateTextView = View.FindViewById<TextView>(Resource.Id.startDateTextView);
			startDateTextView.Click += startDate_Click;

			endDateTextView = View.FindViewById<TextView>(Resource.Id.endDateTextView);
			endDateTextView.Click += endDate_Click;

			// The initial range runs from midnight today to midnight tomorrow, covering exactly
			// one day.
			startDate = DateTime.Today;
			endDate = startDate.Add(new TimeSpan(24, 0, 0));

			startDateTextView.Text = DateTimeUtility.ConvertDateToString(startDate, "M");
			endDateTextView.Text = DateTimeUtility.ConvertDateToString(endDate , "M");

			statisticsByTaskItemAdapter = new StatisticsByTaskItemAdapter();

			itemsRecyclerView = View.FindViewById<RecyclerView>(Resource.Id.itemsRecyclerView);
			itemsRecyclerViewLayoutManager = new LinearLayoutManager(View.Context);
			itemsRecyclerView.SetLayoutManager(itemsRecyclerViewLayoutManager);
			itemsRecyclerView.SetAdapter(statisticsByTaskItemAdapter);

			editButton = View.FindViewById<ImageButton>(Resource.Id.editButton);
			editButton.SetColorFilter(View.Resources.GetColor(ThemeManager.GetAccentColor(Context)));
			editButton.Click += EditButton_Click;
            
			// Draws the initial range right away, so the adapter's list is set before the user
			// picks any dates.
			UpdateScreen();
		}
        
		/// <summary>
		/// Second step of the edit-button flow: it keeps the new start date and chains straight
		/// into the end-date dialog without redrawing, so the screen refreshes only once
		/// EndDateCallBack runs.
		/// </summary>
		private void StartDateConfigAllCallBack(object sender, DatePickerDialog.DateSetEventArgs e)
		{
			this.analyticsservice.TrackAction("Statistics_ChangeStartDate");

			this.startDate = e.Date;

			this.startDateTextView.Text = DateTimeUtility.ConvertDateToString(startDate, "M");

			CreateDialog(TIME_DIALOG_END_ID).Show();
		}

		/// <summary>
		/// Starts the two-dialog flow that edits both ends of the range in turn.
		/// </summary>
		private void EditButton_Click(object sender, EventArgs e)
		{
			CreateDialog(TIME_DIALOG_START_EDITALL_ID).Show();
		}

		private void StartDateCallBack(object sender, DatePickerDialog.DateSetEventArgs e)
		{
			this.analyticsservice.TrackAction("StatisticsByTask_ChangeStartDate");

			this.startDate = e.Date;

			this.startDateTextView.Text = DateTimeUtility.ConvertDateToString(startDate, "M");

			this.UpdateScreen();
		}

		private void EndDateCallBack(object sender, DatePickerDialog.DateSetEventArgs e)
		{
			this.analyticsservice.TrackAction("StatisticsByTask_ChangeEndDate");

			this.endDate = e.Date;

			this.endDateTextView.Text = DateTimeUtility.ConvertDateToString(endDate, "M");

			this.UpdateScreen();
		}

        /// <summary>
        /// Clears the old series first, so each call shows one doughnut rather than stacking them.
        /// </summary>
        void UpdateScreen()
        {
            this.chart.Series.Clear();
            
			var colorsList = new List<Integer>();
			colorsList.Add(new Integer(Android.Graphics.Color.ParseColor("#00B2B2")));
			colorsList.Add(new Integer(Android.Graphics.Color.ParseColor("#498FFF")));
			colorsList.Add(new Integer(Android.Graphics.Color.ParseColor("#61A037")));
			colorsList.Add(new Integer(Android.Graphics.Color.ParseColor("#B373B3")));
			colorsList.Add(new Integer(Android.Graphics.Color.ParseColor("#D16A76")));
			colorsList.Add(new Integer(Android.Graphics.Color.ParseColor("#F5A523")));

			DoughnutSeries series = new DoughnutSeries();
			series.ColorModel.ColorPalette = ChartColorPalette.Custom;
			series.ColorModel.CustomColors = colorsList;
			series.DataMarker.LabelContent = LabelContent.Percentage;
			series.DataMarkerPosition = CircularSeriesDataMarkerPosition.Inside;
			series.DataMarker.ShowLabel = true;

			var statistics = CreateStatistics();

			var chartSourceList = new ObservableArrayList();

			// Sorts largest first so the chart's six slots go to the biggest totals; for totals 3,
			// 1, 2 the order becomes 3, 2, 1.
			var orderedStatistics = statistics.OrderByDescending(s => s.TotalHours).ToList();

			for(int i = 0; i < 6; i++)
			{
				// Guards against having fewer than six entries. Entries past the sixth are not
				// charted and keep their previous Color, but every entry still reaches the list.
				if (orderedStatistics.Count() > i)
				{
					// Takes the six largest entries, largest first, each coloured in order.
					orderedStatistics[i].Color = (int)colorsList[i];

					chartSourceList.Add(new ChartDataPoint(orderedStatistics[i].Name, orderedStatistics[i].TotalHours));
				}
			}

			series.DataSource = chartSourceList;
            
			chart.Series.Add(series);

			statisticsByTaskItemAdapter.Update(orderedStatistics);
		}

		/// <summary>
		/// Builds one view model per raw statistic whose title matches a task, and folds all
		/// unmatched titles into one extra "Unclassified" entry. Entries are not merged by name.
		/// </summary>
		private System.Collections.ObjectModel.Collection<StatisticViewModel> CreateStatistics()
        {
			var taskManager = IoCService.Container.Resolve<TaskManager>();

			var statistics = new System.Collections.ObjectModel.Collection<StatisticViewModel>();

			// The raw statistics are fetched fresh for the current startDate/endDate on every
			// call.
			var rawStatistics = statisticService.GetStatisticByTask(startDate, endDate);

			double unclassified = 0;

			foreach(var rawStatistic in rawStatistics)
			{
				var currentTask = taskManager.GetTask(rawStatistic.Title);

				// Example: task A at 1.5 h, plus unknown titles at 0.5 h and 0.25 h, yields A at
				// 1.5 and Unclassified at 0.75.
				if (currentTask == null)
				{
					unclassified += rawStatistic.PomodoroDuration.TotalHours;
					continue;
				}

				var currentStatistics = new StatisticViewModel();
				statistics.Add(currentStatistics);

				currentStatistics.TotalHours = rawStatistic.PomodoroDuration.TotalHours;
				currentStatistics.Name = currentTask.Name;
            }

			// The Unclassified row is added only when some unmatched time exists.
			if (unclassified > 0)
			{
				var currentStatistics = new StatisticViewModel();
				statistics.Add(currentStatistics);

				currentStatistics.TotalHours = unclassified;
				currentStatistics.Name = Resources.GetString(Resource.String.Unclassified);
			}

			return statistics;
		}

		private void endDate_Click(object sender, EventArgs e)
		{
			CreateDialog(TIME_DIALOG_END_ID).Show();
		}

		private void startDate_Click(object sender, EventArgs e)
		{
			CreateDialog(TIME_DIALOG_START_ID).Show();
		}
                
		/// <summary>
		/// Maps a dialog id to a date picker preset to the current field value; any other id
		/// returns null.
		/// </summary>
		private Dialog CreateDialog(int id)
		{
			switch (id)
			{
				case TIME_DIALOG_START_ID:
					{
						// Month - 1 because the Android date picker counts months from 0 while
						// DateTime.Month runs 1 to 12.
						return new DatePickerDialog(this.View.Context, StartDateCallBack, startDate.Year, startDate.Month - 1, startDate.Day);
					}
				case TIME_DIALOG_END_ID:
					{
						return new DatePickerDialog(this.View.Context, EndDateCallBack, endDate.Year, endDate.Month - 1, endDate.Day);
					}
				case TIME_DIALOG_START_EDITALL_ID:
					{
						return new DatePickerDialog(this.View.Context, StartDateConfigAllCallBack, startDate.Year, startDate.Month - 1, startDate.Day);
					}
				default:
					{
						return null;
					}
			}
		}
	}
}
