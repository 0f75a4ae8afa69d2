/*
 * Feeds a RecyclerView with one row per statistic, showing its name and total time in that
 * statistic's colour. The list is supplied and replaced through Update, which triggers a full
 * redraw.
 */
using Android.Support.V7.Widget;
using Droid.PomodoroTimer.Utility;
using Droid.PomodoroTimer.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Droid.PomodoroTimer.Activities.Statistics
{
	public class StatisticsByTaskItemAdapter : RecyclerView.Adapter
	{
		/// <summary>
		/// Holds the caller's list reference as given by Update; it has no value until Update is
		/// first called.
		/// </summary>
		List<StatisticViewModel> statistics;

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var item = holder as StatisticByTaskItemViewHolder;

			var currentItem = statistics[position];

			item.Name.Text = currentItem.Name;
			item.Name.SetTextColor(new Android.Graphics.Color(currentItem.Color));
			// Hours are cut to whole minutes; 1.26 h gives 75.6 and then 75 minutes.
			item.TotalHours.Text = DateTimeUtility.ConvertTimeSpanToString(new TimeSpan(0, (int)(currentItem.TotalHours * 60), 0));
			item.TotalHours.SetTextColor(new Android.Graphics.Color(currentItem.Color));
		}

		public override int ItemCount
		{
			get
			{
				return statistics.Count();
			}
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType)
		{
			return new StatisticByTaskItemViewHolder(
				Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.StatisticByTaskItemView, parent, false));
		}

		/// <summary>
		/// Stores the list and redraws every row, since the old and new lists are not compared.
		/// </summary>
		internal void Update(List<StatisticViewModel> statistics)
		{
			this.statistics = statistics;

			this.NotifyDataSetChanged();
		}
	}
}
