// The start: plays the device. It starts the app as Android would, reads commands from standard
// input, one a line, and prints the screen after each (see README.md for the commands).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Preferences;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Com.Syncfusion.Charts;
using Droid.PomodoroTimer;
using Droid.PomodoroTimer.Services;

static class Program
{
    /// <summary>
    /// Resets the simulated device, then starts the app and prints the first screen while holding
    /// Device.UiLock. After that it runs one command per input line until input ends or "quit"
    /// arrives.
    /// </summary>
    static void Main()
    {
        Device.Reset();
        lock (Device.UiLock)
        {
            Device.Start(typeof(MyApplication).Assembly);
            Print();
        }
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Empty entries are dropped, so "  tap   startButton " becomes ["tap", "startButton"]
            // and a blank line is skipped without output.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            if (words[0] == "quit")
            {
                break;
            }
            Console.WriteLine("> " + line.Trim());
            if (words[0] == "wait")
            {
                // The sleep runs before Device.UiLock is taken, so the lock is free for the whole
                // wait. "wait 1.5" sleeps 1500 ms, and the invariant culture keeps the dot as the
                // decimal separator.
                Thread.Sleep((int)(double.Parse(words[1], CultureInfo.InvariantCulture) * 1000));
            }
            lock (Device.UiLock)
            {
                // A failing command prints its message and the screen is still printed, so one bad
                // line does not end the session.
                try
                {
                    Run(words, line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
                Print();
            }
        }
    }

    static void Run(string[] w, string line)
    {
        switch (w[0])
        {
            case "wait":
                break;
            case "tap":
                Tap(w[1], w.Length > 2 ? int.Parse(w[2]) : -1);
                break;
            case "type":
                // Takes everything after the target word that follows "type", trimmed, so inner
                // spaces survive: "type nameEditText Deep work" sets "Deep work".
                var text = line.Substring(line.IndexOf(w[1], line.IndexOf("type") + 4) + w[1].Length).Trim();
                // The target "dialog" means the first EditText in the open alert dialog's content;
                // any other word is a view id on the current screen.
                var root = w[1] == "dialog" ? ((AlertDialog)Device.OpenDialog).ContentView : Screen();
                var edit = w[1] == "dialog" ? Views(root).OfType<EditText>().First() : root.FindViewById<EditText>(Device.Id(w[1]));
                edit.Text = text;
                break;
            case "ok":
            case "cancel":
                ((AlertDialog)Device.OpenDialog).Press(w[0] == "ok");
                break;
            case "date":
                ((DatePickerDialog)Device.OpenDialog).SetDate(DateTime.ParseExact(w[1], "yyyy-MM-dd", CultureInfo.InvariantCulture));
                break;
            case "drag":
                Screen().FindViewById<RecyclerView>(Device.Id(w[1])).Drag(int.Parse(w[2]), int.Parse(w[3]));
                break;
            case "home":
                // Acts like the toolbar's Up arrow by passing a Home menu item straight to the
                // current activity.
                Device.CurrentActivity.OnOptionsItemSelected(new MenuItem(Android.Resource.Id.Home));
                break;
            case "back":
                Device.Back();
                break;
            case "open":
                // Finds the type by its simple name in the app assembly. A fragment is opened
                // directly; anything else starts as an activity with the key=value extras that
                // follow.
                var type = typeof(MyApplication).Assembly.GetTypes().First(t => t.Name == w[1]);
                if (typeof(Android.Support.V4.App.Fragment).IsAssignableFrom(type))
                {
                    Device.OpenFragment((Android.Support.V4.App.Fragment)Activator.CreateInstance(type));
                    break;
                }
                Application.Context.StartActivity(WithExtras(new Intent(Application.Context, type), w.Skip(2)));
                break;
            case "send":
                // The word after "send" becomes the Action extra, and any later key=value words
                // become more extras.
                var intent = new Intent(Application.Context, typeof(PomodoroTimerService));
                intent.PutExtra("Action", w[1]);
                Application.Context.StartService(WithExtras(intent, w.Skip(2)));
                break;
            case "foreground":
                Device.BringToForeground(w[1]);
                break;
            case "network":
                Device.NetworkConnected = w[1] == "on";
                break;
            default:
                Console.WriteLine("unknown command: " + w[0]);
                break;
        }
    }

    /// <summary>
    /// Splits each pair at its first '=', so "a=b=c" gives key "a" and value "b=c". A pair without
    /// '=' makes Substring throw, and Main reports it as an error.
    /// </summary>
    static Intent WithExtras(Intent intent, IEnumerable<string> pairs)
    {
        foreach (var pair in pairs)
        {
            var i = pair.IndexOf('=');
            intent.PutExtra(pair.Substring(0, i), pair.Substring(i + 1));
        }
        return intent;
    }

    /// <summary>
    /// Tries in order: a row of a ListView with that id; then that id inside the given row of the
    /// first RecyclerView on screen; then the view with that id; then a preference with that key.
    /// </summary>
    static void Tap(string id, int row)
    {
        var view = Screen()?.FindViewById<View>(Device.Id(id));
        if (row >= 0 && view is ListView list)
        {
            list.PerformItemClick(row);
        }
        else if (row >= 0)
        {
            var rows = Views(Screen()).OfType<RecyclerView>().First();
            rows.GetChildAt(row).FindViewById<View>(Device.Id(id)).PerformClick();
        }
        else if (view != null)
        {
            view.PerformClick();
        }
        else
        {
            ((PreferenceActivity)Device.CurrentActivity).FindPreference(id).PerformClick();
        }
    }

    static View Screen()
    {
        return Device.CurrentActivity?.ContentView;
    }

    /// <summary>
    /// Yields the view first, then its descendants depth-first in child order, so First and OfType
    /// find the earliest match in layout order.
    /// </summary>
    static IEnumerable<View> Views(View view)
    {
        yield return view;
        if (view is ViewGroup group)
        {
            for (int i = 0; i < group.ChildCount; i++)
            {
                foreach (var child in Views(group.GetChildAt(i)))
                {
                    yield return child;
                }
            }
        }
    }

    static void Print()
    {
        var activity = Device.CurrentActivity;
        Console.WriteLine(activity == null
            ? "== " + (Device.ForegroundPackage ?? "home screen") + " =="
            : $"== {activity.GetType().Name} \"{activity.Title}\" ==");
        if (activity?.ContentView != null)
        {
            PrintView(activity.ContentView, "  ");
        }
        if (activity is PreferenceActivity preferences)
        {
            var screen = preferences.PreferenceScreen;
            for (int i = 0; i < screen.PreferenceCount; i++)
            {
                // Every preference on the screen is cast to EditTextPreference; any other kind
                // makes the cast throw.
                var preference = (EditTextPreference)screen.GetPreference(i);
                Console.WriteLine($"  {preference.Key}  \"{preference.Title}\" = {preference.Text}");
            }
        }
        // The date picker is tested first, so a DatePickerDialog never reaches the alert branch.
        if (Device.OpenDialog is DatePickerDialog picker)
        {
            Console.WriteLine($"  date picker: {picker.Date:yyyy-MM-dd}");
        }
        else if (Device.OpenDialog is AlertDialog alert)
        {
            var edit = alert.ContentView == null ? null : Views(alert.ContentView).OfType<EditText>().FirstOrDefault();
            Console.WriteLine($"  dialog: \"{alert.Title}\" \"{alert.Message}\"" + (edit == null ? "" : $" [{edit.Text}]")
                + $" ({alert.PositiveText}/{alert.NegativeText})");
        }
        // Sorting by key keeps the output independent of dictionary order.
        foreach (var notification in Device.Notifications.OrderBy(n => n.Key))
        {
            Console.WriteLine($"  notification {notification.Key}: {notification.Value.ContentTitle} - {notification.Value.ContentText}");
        }
        foreach (var sent in Device.SentIntents)
        {
            Console.WriteLine($"  sent to another app: {sent}");
        }
        Console.WriteLine($"  device: do-not-disturb {Device.InterruptionFilter}, wake locks {Device.HeldWakeLocks}, vibrations {Device.Vibrations}, sounds {Device.SoundsPlayed}");
        foreach (var widget in Device.Widgets.OrderBy(w => w.Key))
        {
            // The layout is inflated only for its view ids in layout order. Texts come from the
            // widget's Texts map, and ids without an entry are skipped.
            var views = Views(LayoutInflater.From(Application.Context).Inflate(widget.Value.LayoutId, null, false));
            var texts = views.Where(v => widget.Value.Texts.ContainsKey(v.Id)).Select(v => widget.Value.Texts[v.Id]);
            Console.WriteLine($"  widget {widget.Key.Split('.').Last()}: {string.Join(" ", texts)}");
        }
    }

    /// <summary>
    /// Prints a line only for a named view or a TextView, using "-" when there is no name. Children
    /// are printed either way.
    /// </summary>
    static void PrintView(View view, string indent)
    {
        var name = Device.IdName(view.Id);
        if (name != null || view is TextView)
        {
            // TextView is tested first, so a Button prints its text. A ProgressBar prints
            // something like "40/100", and a WebView prints its URL and title.
            var text = view is TextView t ? $" \"{t.Text}\"" : view is ProgressBar p ? $" {p.Progress}/{p.Max}"
                : view is Android.Webkit.WebView w ? $" {w.Url} \"{w.Title}\"" : "";
            var hidden = view.Visibility == ViewStates.Visible ? "" : " hidden";
            Console.WriteLine($"{indent}{name ?? "-"} {view.GetType().Name}{text}{hidden}");
        }
        if (view is SfChart chart)
        {
            foreach (var series in chart.Series.OfType<DoughnutSeries>())
            {
                var points = ((System.Collections.IEnumerable)series.DataSource).OfType<ChartDataPoint>();
                // Y values show up to two decimals: 1.5 prints as "1.5h" and 2.0 as "2h".
                Console.WriteLine(indent + "chart: " + string.Join(", ", points.Select(p => $"{p.XValue} {p.YValue:0.##}h")));
            }
        }
        if (view is ViewGroup group)
        {
            // Children of a RecyclerView or ListView are labelled as numbered rows and indented
            // two extra spaces.
            var isList = view is RecyclerView || view is ListView;
            for (int i = 0; i < group.ChildCount; i++)
            {
                if (isList)
                {
                    Console.WriteLine($"{indent}  row {i}:");
                }
                PrintView(group.GetChildAt(i), indent + (isList ? "    " : "  "));
            }
        }
    }
}
