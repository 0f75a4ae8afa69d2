/*
 * Keeps one statistic-by-task row's name and total-hours text views, found once when the row view
 * is wrapped, so they can be set later without searching the row again.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Droid.PomodoroTimer.Activities.Statistics
{
	public class StatisticByTaskItemViewHolder : RecyclerView.ViewHolder
	{
		public TextView Name { get; private set; }
		public TextView TotalHours { get; private set; }

		public StatisticByTaskItemViewHolder(View itemView) : base(itemView)
		{
			Name = itemView.FindViewById<TextView>(Resource.Id.nameTextView);
			TotalHours = itemView.FindViewById<TextView>(Resource.Id.totalHoursTextView);
		}
	}
}
