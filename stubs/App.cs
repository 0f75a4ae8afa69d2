// Stand-in for Android's activity, service, application and dialog classes (Android.App): plain .NET, no device;
// the lifecycle is driven by Device.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        /// <summary>
        /// Both arguments are ignored in this stub, whereas Xamarin.Android passes them on to bind
        /// the instance to its Java peer.
        /// </summary>
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) { }

        public static Context Context { get; internal set; }

        public virtual void OnCreate() { }
    }

    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; }
        public string Title { get; set; }
        public bool IsFinishing { get; internal set; }

        // The root of the screen's views (stand-in only).
        public View ContentView { get; private set; }

        internal bool Resumed { get; set; }

        public void SetTitle(int titleId) => Title = GetString(titleId);
        public void SetContentView(int layoutResId) => ContentView = LayoutInflater.From(this).Inflate(layoutResId, null, false);
        public void SetContentView(View view) => ContentView = view;
        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        public void RunOnUiThread(Action action) => Device.Post(action);

        public void Finish() => Device.Finish(this);
        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnDestroy() { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
    }

    public abstract class Service : ContextWrapper
    {
        internal bool Started { get; set; }
        internal IBinder Binder { get; set; }
        internal int? ForegroundId { get; set; }

        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);
        public virtual bool OnUnbind(Intent intent) => false;
        public virtual void OnDestroy() { }
        public virtual void OnLowMemory() { }
        public void StopSelf() => Device.StopService(GetType());

        public void StartForeground(int id, Notification notification)
        {
            ForegroundId = id;
            Device.Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && ForegroundId is int id)
            {
                Device.CancelNotification(id);
            }
            ForegroundId = null;
        }
    }

    public enum StartCommandResult { Sticky = 1, NotSticky = 2 }

    [Flags]
    public enum StartCommandFlags { Retry = 2 }

    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public bool Cancelable { get; internal set; } = true;
        public void Show() => Device.ShowDialog(this);
        public void Dismiss() => Device.DismissDialog(this);
    }

    public class AlertDialog : Dialog
    {
        internal AlertDialog(Context context) : base(context) { }

        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public View ContentView { get; internal set; }
        public string PositiveText { get; internal set; }
        public string NegativeText { get; internal set; }
        internal EventHandler<DialogClickEventArgs> PositiveHandler { get; set; }
        internal EventHandler<DialogClickEventArgs> NegativeHandler { get; set; }

        // A button press (stand-in): the dialog closes, then the button's handler runs.
        public void Press(bool positive)
        {
            // This stub dismisses before running the handler, while Android's AlertDialog runs the
            // button's listener first and then dismisses.
            Dismiss();
            (positive ? PositiveHandler : NegativeHandler)?.Invoke(this, new DialogClickEventArgs(positive ? -1 : -2));
        }

        public class Builder : AlertBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(new AlertDialog(context)) { }
        }
    }

    // The builder shared by the platform and the support AlertDialog.
    public abstract class AlertBuilder<TBuilder, TDialog> where TBuilder : AlertBuilder<TBuilder, TDialog> where TDialog : AlertDialog
    {
        readonly TDialog dialog;

        private protected AlertBuilder(TDialog dialog)
        {
            this.dialog = dialog;
        }

        TBuilder Set(Action<TDialog> set)
        {
            set(dialog);
            return (TBuilder)this;
        }

        public TBuilder SetTitle(string title) => Set(d => d.Title = title);
        public TBuilder SetMessage(string message) => Set(d => d.Message = message);
        public TBuilder SetView(View view) => Set(d => d.ContentView = view);
        public TBuilder SetCancelable(bool cancelable) => Set(d => d.Cancelable = cancelable);

        public TBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) =>
            Set(d => (d.PositiveText, d.PositiveHandler) = (text, handler));

        public TBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) =>
            Set(d => (d.NegativeText, d.NegativeHandler) = (text, handler));

        /// <summary>
        /// In this stub, Create returns the same dialog on every call, whereas Android's builder
        /// builds a new dialog each time.
        /// </summary>
        public TDialog Create() => dialog;
    }

    public class DatePickerDialog : AlertDialog
    {
        // monthOfYear counts from 0, as on Android.
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            Date = new DateTime(year, monthOfYear + 1, dayOfMonth);
            DateSet += callBack;
            // The labels are fixed English here, while Android's date picker uses the device's
            // localized OK and Cancel texts.
            PositiveText = "OK";
            PositiveHandler = (s, e) => DateSet?.Invoke(this, new DateSetEventArgs(Date));
            NegativeText = "Cancel";
        }

        public event EventHandler<DateSetEventArgs> DateSet;

        public DateTime Date { get; private set; }

        // The user picks a date and presses OK (stand-in).
        public void SetDate(DateTime date)
        {
            Date = date.Date;
            Press(true);
        }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DateTime date)
            {
                Date = date;
            }

            public DateTime Date { get; }
        }
    }

    /// <summary>
    /// These attributes only mark classes in this stub; Xamarin.Android's versions carry many more
    /// properties and feed the generated manifest at build time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Enabled { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }
}
