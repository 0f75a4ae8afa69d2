// Stand-in for the Android support libraries (Android.Support.V4/V7/Design: fragments, notification builder,
// AppCompat activity and dialog, toolbar, RecyclerView, ItemTouchHelper, floating button): plain .NET, no device.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget.Helper;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        public Fragment() { }
        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public Resources Resources => Activity.Resources;
        public View View { get; internal set; }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnResume() { }
    }

    public class FragmentActivity : Activity
    {
    }

    public static class NotificationCompat
    {
        public class Builder
        {
            readonly Notification notification = new();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            Builder Set(Action<Notification> set)
            {
                set(notification);
                return this;
            }

            public Builder SetContentTitle(string title) => Set(n => n.ContentTitle = title);
            public Builder SetContentText(string text) => Set(n => n.ContentText = text);
            public Builder SetSmallIcon(int icon) => Set(n => n.Icon = icon);
            public Builder SetColor(int argb) => Set(n => n.Color = argb);
            public Builder SetOngoing(bool ongoing) => Set(n => n.Ongoing = ongoing);
            public Builder SetAutoCancel(bool autoCancel) => Set(n => n.AutoCancel = autoCancel);
            public Builder SetContentIntent(PendingIntent intent) => Set(n => n.ContentIntent = intent);
            public Builder SetDeleteIntent(PendingIntent intent) => Set(n => n.DeleteIntent = intent);
            public Notification Build() => notification.Copy();
        }
    }
}

namespace Android.Support.V4.Content
{
    public abstract class WakefulBroadcastReceiver : BroadcastReceiver
    {
        // True only for an intent started through StartWakefulService, which holds a wake lock; nothing here
        // starts one that way, so no intent carries a lock to release.
        public static bool CompleteWakefulIntent(Intent intent) => false;
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        ActionBar actionBar;

        // The theme's action bar, or the toolbar set in its place.
        public ActionBar SupportActionBar => actionBar ??= new ActionBar();
        /// <summary>
        /// The toolbar argument is ignored; each call just replaces the action bar with a new one,
        /// so earlier display settings such as DisplayHomeAsUpEnabled go back to false.
        /// </summary>
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) => actionBar = new ActionBar();
    }

    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar() { }

        public bool DisplayHomeAsUpEnabled { get; private set; }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUpEnabled = showHomeAsUp;
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        internal AlertDialog(Context context) : base(context) { }

        public new class Builder : AlertBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(new AlertDialog(context)) { }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
    }

    public class RecyclerView : ViewGroup
    {
        readonly List<ViewHolder> rows = new();
        Adapter adapter;
        bool rowsStale;

        public RecyclerView(Context context) : base(context) { }

        internal ItemTouchHelper TouchHelper { get; set; }

        // The bound rows, one per position.
        public IReadOnlyList<ViewHolder> Rows
        {
            get
            {
                LayoutRows();
                return rows;
            }
        }

        // Rows are laid out one under another, as the vertical LinearLayoutManager the app sets does.
        public void SetLayoutManager(LayoutManager layout) { }

        // The user drags row `from` to `to` (stand-in): the attached ItemTouchHelper, if any, handles it.
        public void Drag(int from, int to) => TouchHelper?.Drag(from, to);

        public void SetAdapter(Adapter adapter)
        {
            this.adapter = adapter;
            adapter.RecyclerView = this;
            rowsStale = true;
            adapter.OnAttachedToRecyclerView(this);
        }

        void RowsChanged() => rowsStale = true;

        private protected override void LayoutRows()
        {
            if (!rowsStale)
            {
                return;
            }
            rowsStale = false;
            rows.ForEach(h => h.AdapterPosition = -1);
            rows.Clear();
            RemoveAllViews();
            // Every position is built at once with a new holder and view type 0, and no holder is
            // recycled; Android binds only visible rows and reuses holders.
            for (int i = 0; i < adapter.ItemCount; i++)
            {
                var holder = adapter.OnCreateViewHolder(this, 0);
                holder.AdapterPosition = i;
                adapter.OnBindViewHolder(holder, i);
                rows.Add(holder);
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal RecyclerView RecyclerView { get; set; }

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView) { }
            public void NotifyDataSetChanged() => RecyclerView?.RowsChanged();
            /// <summary>
            /// A move rebuilds every row on the next read, like a full data-set change, where
            /// Android shifts just the moved row and keeps its holder.
            /// </summary>
            public void NotifyItemMoved(int fromPosition, int toPosition) => RecyclerView?.RowsChanged();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            public View ItemView { get; }

            // -1 once the row is no longer bound.
            public int AdapterPosition { get; internal set; } = -1;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }
}

namespace Android.Support.V7.Widget.Helper
{
    public class ItemTouchHelper : Java.Lang.Object
    {
        public const int Up = 1;
        public const int Down = 2;
        readonly Callback callback;
        RecyclerView recyclerView;

        public ItemTouchHelper(Callback callback)
        {
            this.callback = callback;
        }

        public void AttachToRecyclerView(RecyclerView recyclerView)
        {
            this.recyclerView = recyclerView;
            recyclerView.TouchHelper = this;
        }

        // As the dragged row passes each neighbour the callback is told of the move; the drop clears the row.
        internal void Drag(int from, int to) => Device.Do(() =>
        {
            int step = Math.Sign(to - from);
            if (step != 0 && (callback.DragDirs & (step > 0 ? Down : Up)) == 0)
            {
                return;
            }
            int at = from;
            // Rows is re-read each step, so after OnMove reports a move, the next step and
            // ClearView get newly bound holders rather than the dragged one that Android keeps
            // passing.
            while (at != to && callback.OnMove(recyclerView, recyclerView.Rows[at], recyclerView.Rows[at + step]))
            {
                at += step;
            }
            callback.ClearView(recyclerView, recyclerView.Rows[at]);
        });

        public abstract class Callback : Java.Lang.Object
        {
            internal int DragDirs { get; set; }

            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);
            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);
            public virtual void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) { }
        }

        public abstract class SimpleCallback : Callback
        {
            protected SimpleCallback(int dragDirs, int swipeDirs)
            {
                // swipeDirs is ignored and nothing calls OnSwiped, so swipes never happen in this
                // stub.
                DragDirs = dragDirs;
            }
        }
    }
}

namespace Android.Support.Design.Widget
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }
    }
}
