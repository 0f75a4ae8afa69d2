// Stand-in for the Android device itself: it holds what the device keeps (activity stack, running services, alarms,
// notifications, dialogs, preferences, data folder) and is the control surface the example and the tests play the
// device with. Plain .NET, no device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App.Usage;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using SharedPreferences = Android.Preferences.SharedPreferences;

namespace Android.App
{
    public static class Device
    {
        public static readonly object UiLock = new();
        static readonly List<Activity> activities = new();
        static readonly Dictionary<Type, Service> services = new();
        static readonly Dictionary<IServiceConnection, (Context Owner, Service Service, Intent Intent)> bindings = new();
        static readonly List<PendingAlarm> alarms = new();
        static readonly Dictionary<int, Notification> notifications = new();
        static readonly List<Dialog> dialogs = new();
        static readonly List<Intent> sentIntents = new();
        static readonly List<(long Time, string Package)> usageEvents = new();
        static readonly List<string> log = new();
        static readonly Dictionary<string, RemoteViews> widgets = new();
        static readonly Dictionary<string, SharedPreferences> preferences = new();
        internal static readonly HashSet<PowerManager.WakeLock> HeldLocks = new();
        static readonly Dictionary<string, Java.Lang.Object> systemServices = new()
        {
            [Context.AlarmService] = new AlarmManager(),
            [Context.ConnectivityService] = new ConnectivityManager(),
            [Context.NotificationService] = new NotificationManager(),
            [Context.PowerService] = new PowerManager(),
            [Context.UsageStatsService] = new UsageStatsManager(),
            [Context.VibratorService] = new Vibrator(),
        };
        static string dataFolder;
        static Assembly appAssembly;
        static int startId;

        // The app's private files: APP_DATA, else appdata/ under the current folder.
        public static string DataFolder => dataFolder ??= Folder(null);
        public static bool NetworkConnected { get; set; } = true;
        public static bool NotificationPolicyAccessGranted { get; set; } = true;
        public static InterruptionFilter InterruptionFilter { get; set; } = InterruptionFilter.All;
        public static int Vibrations { get; internal set; }
        public static int SoundsPlayed { get; internal set; }
        public static int HeldWakeLocks => Data(() => HeldLocks.Count);

        // The package shown: ours, another app's, or null at home.
        public static string ForegroundPackage { get; private set; }
        public static Activity CurrentActivity => Locked(() => ForegroundPackage == PackageName ? Top : null);
        public static IReadOnlyList<Activity> Activities => Locked(() => activities.ToList());
        public static Dialog OpenDialog => Locked(() => dialogs.LastOrDefault());
        public static IReadOnlyDictionary<int, Notification> Notifications => Data(() => new Dictionary<int, Notification>(notifications));
        public static IReadOnlyList<Intent> SentIntents => Locked(() => sentIntents.ToList());
        public static IReadOnlyList<string> Log => Data(() => log.ToList());
        public static IReadOnlyList<PendingAlarm> Alarms => Locked(() => alarms.ToList());

        // The last views handed to AppWidgetManager, by provider class name.
        public static IReadOnlyDictionary<string, RemoteViews> Widgets => Data(() => new Dictionary<string, RemoteViews>(widgets));
        internal static string PackageName => AppAssembly?.GetName().Name.ToLowerInvariant();

        static Assembly AppAssembly => appAssembly ??= AppDomain.CurrentDomain.GetAssemblies()
            .FirstOrDefault(a => a.GetCustomAttribute<ResourceDesignerAttribute>()?.IsApplication == true);

        static Activity Top => activities.LastOrDefault();

        internal static T Locked<T>(Func<T> read)
        {
            lock (UiLock)
            {
                return read();
            }
        }

        internal static void Do(Action action)
        {
            lock (UiLock)
            {
                action();
            }
        }

        // What the device keeps beside the screen (preferences, notifications, log...) has its own lock, so a
        // worker thread never waits for the UI thread.
        static readonly object data = new();

        internal static T Data<T>(Func<T> read)
        {
            lock (data)
            {
                return read();
            }
        }

        internal static void Data(Action action)
        {
            lock (data)
            {
                action();
            }
        }

        // As Android's runOnUiThread: at once on the UI thread, else posted to it.
        internal static void Post(Action action)
        {
            if (Monitor.IsEntered(UiLock))
            {
                action();
                return;
            }
            // Outside the UI lock, the action runs later on a pool thread under UiLock. If it
            // throws, the exception is logged as E/AndroidRuntime and the process goes on, where
            // Android would end it.
            ThreadPool.QueueUserWorkItem(_ => Do(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    AddLog("E/AndroidRuntime: " + e);
                }
            }));
        }

        static string Folder(string folder)
        {
            folder ??= Environment.GetEnvironmentVariable("APP_DATA");
            folder = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "appdata" : folder);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void Reset(string dataFolder = null)
        {
            lock (UiLock)
            lock (data)
            {
                alarms.ForEach(a => a.Timer?.Dispose());
                alarms.Clear();
                activities.Clear();
                services.Clear();
                bindings.Clear();
                notifications.Clear();
                dialogs.Clear();
                sentIntents.Clear();
                usageEvents.Clear();
                log.Clear();
                widgets.Clear();
                preferences.Clear();
                HeldLocks.Clear();
                Billing.Store.Clear();
                Vibrations = SoundsPlayed = 0;
                NetworkConnected = NotificationPolicyAccessGranted = true;
                InterruptionFilter = InterruptionFilter.All;
                ForegroundPackage = null;
                Device.dataFolder = Folder(dataFolder);
            }
        }

        // As Android starts an app: the [Application] class, then the main launcher activity.
        public static Application Start(Assembly app)
        {
            lock (UiLock)
            {
                if (dataFolder == null)
                {
                    Reset();
                }
                appAssembly = app;
                // The app parks pool threads in long sleeps (wake-lock releases); spare ones keep the ticks on time.
                ThreadPool.SetMinThreads(64, 64);
                var type = app.GetTypes().First(t => t.IsDefined(typeof(ApplicationAttribute)));
                var application = (Application)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
                Application.Context = application;
                application.OnCreate();
                if (File.Exists(StickyFile))
                {
                    File.ReadAllLines(StickyFile).ToList().ForEach(name => RestartService(Type.GetType(name)));
                }
                StartActivity(new Intent(application, app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)));
                return application;
            }
        }

        public static int Id(string name) => (int?)ResourceFields("Id").FirstOrDefault(f => f.Name == name)?.GetValue(null) ?? View.NoId;
        public static string IdName(int id) => ResourceName("Id", id);
        internal static string ResourceName(string kind, int id) => ResourceFields(kind).FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name;

        // The fields of a nested class (String, Color, Layout, Id, Xml, Raw, Drawable) of the app's Resource class.
        static IEnumerable<FieldInfo> ResourceFields(string kind)
        {
            var designer = AppAssembly?.GetCustomAttribute<ResourceDesignerAttribute>();
            var type = designer == null ? null : AppAssembly.GetType(designer.FullName)?.GetNestedType(kind);
            return type?.GetFields(BindingFlags.Public | BindingFlags.Static) ?? Enumerable.Empty<FieldInfo>();
        }

        // Resources/FOLDER/NAME.* beside the app, or null.
        internal static string ResourceFile(string folder, string name)
        {
            var directory = Path.Combine(AppContext.BaseDirectory, "Resources", folder);
            return name == null || !Directory.Exists(directory) ? null
                : Directory.GetFiles(directory).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        internal static Java.Lang.Object SystemService(string name) => systemServices.GetValueOrDefault(name);

        internal static ISharedPreferences SharedPreferences(string name) => Data(() => preferences.TryGetValue(name, out var shared) ? shared
            : preferences[name] = new SharedPreferences(Path.Combine(DataFolder, "shared_prefs", name + ".xml")));

        internal static int AddLog(string line)
        {
            Data(() => log.Add(line));
            return line.Length;
        }

        internal static void Notify(int id, Notification notification) => Data(() => notifications[id] = notification);
        internal static void CancelNotification(int id) => Data(() => notifications.Remove(id));
        internal static void CancelAllNotifications() => Data(notifications.Clear);
        internal static void ShowDialog(Dialog dialog) => Do(() => { dialogs.Remove(dialog); dialogs.Add(dialog); });
        internal static void DismissDialog(Dialog dialog) => Do(() => dialogs.Remove(dialog));
        internal static void UpdateWidget(string provider, RemoteViews views) => Data(() => widgets[provider] = views);

        // The packages brought to the foreground in [beginTime, endTime), oldest first.
        internal static List<string> ForegroundEvents(long beginTime, long endTime) =>
            Data(() => usageEvents.Where(e => e.Time >= beginTime && e.Time < endTime).Select(e => e.Package).ToList());

        // Activities

        internal static void StartActivity(Intent intent)
        {
            lock (UiLock)
            {
                var type = intent.Component?.Type;
                if (type == null)
                {
                    SendToOtherApp(intent);
                    return;
                }
                if (!typeof(Activity).IsAssignableFrom(type))
                {
                    // Any Activity subclass starts here. On Android, starting an activity that is
                    // not declared in the manifest also throws.
                    throw new ActivityNotFoundException("Unable to find explicit activity class " + type.FullName);
                }
                if (intent.Flags.HasFlag(ActivityFlags.ClearTask))
                {
                    Enumerable.Reverse(activities.ToList()).ToList().ForEach(Destroy);
                }
                var activity = intent.Flags.HasFlag(ActivityFlags.ReorderToFront) ? activities.LastOrDefault(a => a.GetType() == type) : null;
                ToFront();
                Pause(Top);
                if (activity != null)
                {
                    activities.Remove(activity);
                    activities.Add(activity);
                }
                else
                {
                    activity = (Activity)Activator.CreateInstance(type);
                    activity.Intent = intent;
                    activities.Add(activity);
                    // Only OnCreate and then OnResume run here. Android also calls OnStart between
                    // them, and OnStop when an activity leaves the screen, which neither Pause nor
                    // Destroy does.
                    activity.OnCreate(null);
                }
                Resume(activity);
            }
        }

        // Http, https and mailto views and shares open in other apps; nothing here handles anything else (no store).
        static void SendToOtherApp(Intent intent)
        {
            var scheme = intent.Data?.Scheme;
            if (intent.Action != Intent.ActionSend && !(intent.Action == Intent.ActionView && (scheme == "http" || scheme == "https" || scheme == "mailto")))
            {
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            }
            sentIntents.Add(intent);
        }

        static void ToFront()
        {
            if (ForegroundPackage != PackageName)
            {
                Data(() => usageEvents.Add((Java.Lang.JavaSystem.CurrentTimeMillis(), PackageName)));
                ForegroundPackage = PackageName;
            }
        }

        static void Resume(Activity activity)
        {
            if (activity == Top && !activity.Resumed && !activity.IsFinishing && ForegroundPackage == PackageName)
            {
                activity.Resumed = true;
                activity.OnResume();
            }
        }

        static void Pause(Activity activity)
        {
            if (activity != null && activity.Resumed)
            {
                activity.Resumed = false;
                activity.OnPause();
            }
        }

        static void Destroy(Activity activity)
        {
            Pause(activity);
            activity.IsFinishing = true;
            activities.Remove(activity);
            activity.OnDestroy();
            // Android unbinds the connections a destroyed activity leaked.
            bindings.Where(b => b.Value.Owner == activity).Select(b => b.Key).ToList().ForEach(UnbindService);
        }

        internal static void Finish(Activity activity)
        {
            lock (UiLock)
            {
                if (activity.IsFinishing || !activities.Contains(activity))
                {
                    activity.IsFinishing = true;
                    return;
                }
                var wasTop = activity == Top;
                Destroy(activity);
                if (activities.Count == 0 && ForegroundPackage == PackageName)
                {
                    ForegroundPackage = null;
                }
                else if (wasTop && Top != null)
                {
                    Resume(Top);
                }
            }
        }

        // Hosts the fragment alone in a plain activity on top of the stack.
        public static Activity OpenFragment(Fragment fragment)
        {
            lock (UiLock)
            {
                var host = new AppCompatActivity { Intent = new Intent(Application.Context, typeof(AppCompatActivity)) };
                ToFront();
                Pause(Top);
                activities.Add(host);
                host.OnCreate(null);
                fragment.Activity = host;
                // Only OnCreateView, OnActivityCreated and OnResume are called on the fragment.
                // Android also calls OnAttach, OnCreate and OnStart.
                fragment.View = fragment.OnCreateView(LayoutInflater.From(host), null, null);
                host.SetContentView(fragment.View);
                fragment.OnActivityCreated(null);
                Resume(host);
                fragment.OnResume();
                return host;
            }
        }

        // The home button: our activity pauses.
        public static void Home() => Do(() =>
        {
            Pause(Top);
            // No usage event is recorded for the home screen, unlike Android, where the launcher's
            // move to the foreground is recorded. So ForegroundEvents lists nothing for the time
            // spent at home.
            ForegroundPackage = null;
        });

        // The back button: closes the open dialog if it may be cancelled, else goes back in our activity.
        public static void Back() => Do(() =>
        {
            if (dialogs.LastOrDefault() is Dialog dialog)
            {
                if (dialog.Cancelable)
                {
                    dialog.Dismiss();
                }
            }
            else
            {
                CurrentActivity?.OnBackPressed();
            }
        });

        // The user switches to a package (ours or another app's); the usage stats record it.
        public static void BringToForeground(string package) => Do(() =>
        {
            Data(() => usageEvents.Add((Java.Lang.JavaSystem.CurrentTimeMillis(), package)));
            if (package != PackageName)
            {
                Pause(Top);
            }
            ForegroundPackage = package;
            if (Top != null)
            {
                Resume(Top);
            }
        });

        // Services

        public static Service GetService(Type type) => Locked(() => services.GetValueOrDefault(type));

        static Service Create(Type type)
        {
            var service = (Service)Activator.CreateInstance(type);
            services[type] = service;
            service.OnCreate();
            return service;
        }

        internal static ComponentName StartService(Intent intent) => Locked(() =>
        {
            var service = services.GetValueOrDefault(intent.Component.Type) ?? Create(intent.Component.Type);
            service.Started = true;
            Remember(service, service.OnStartCommand(intent, 0, ++startId) == StartCommandResult.Sticky);
            return intent.Component;
        });

        // A bound service outlives its stop until the last connection goes, as on Android.
        internal static bool StopService(Type type) => Locked(() =>
        {
            if (!services.TryGetValue(type, out var service))
            {
                return false;
            }
            service.Started = false;
            if (bindings.Values.All(b => b.Service != service))
            {
                Forget(service);
                service.OnDestroy();
            }
            return true;
        });

        // Android restarts a started sticky service after its process died; the device keeps their names in its folder.
        static string StickyFile => Path.Combine(DataFolder, "sticky_services");

        static void Remember(Service service, bool sticky)
        {
            var names = File.Exists(StickyFile) ? File.ReadAllLines(StickyFile).ToList() : new List<string>();
            names.Remove(service.GetType().AssemblyQualifiedName);
            if (sticky && services.ContainsValue(service))
            {
                names.Add(service.GetType().AssemblyQualifiedName);
            }
            File.WriteAllLines(StickyFile, names);
        }

        static void Forget(Service service)
        {
            Remember(service, false);
            services.Remove(service.GetType());
            bindings.Where(b => b.Value.Service == service).Select(b => b.Key).ToList().ForEach(c => bindings.Remove(c));
            if (service.ForegroundId is int id)
            {
                Data(() => notifications.Remove(id));
            }
        }

        internal static bool BindService(Context owner, Intent intent, IServiceConnection connection, Bind flags) => Locked(() =>
        {
            var service = services.GetValueOrDefault(intent.Component.Type);
            if (service == null && !flags.HasFlag(Bind.AutoCreate))
            {
                return false;
            }
            service ??= Create(intent.Component.Type);
            bindings[connection] = (owner, service, intent);
            // OnBind runs once per service instance, and its binder goes to every later binding
            // whatever that binding's intent. Android calls OnBind again for an intent that does
            // not filter-equal an earlier one.
            service.Binder ??= service.OnBind(intent);
            // The connection is told at once, inside BindService and under the UI lock. Android
            // delivers OnServiceConnected later, on the main thread.
            connection.OnServiceConnected(intent.Component, service.Binder);
            return true;
        });

        internal static void UnbindService(IServiceConnection connection) => Do(() =>
        {
            if (!bindings.Remove(connection, out var binding))
            {
                throw new ArgumentException("Service not registered: " + connection);
            }
            if (bindings.Values.All(b => b.Service != binding.Service))
            {
                binding.Service.OnUnbind(binding.Intent);
                if (!binding.Service.Started)
                {
                    Forget(binding.Service);
                    binding.Service.OnDestroy();
                }
            }
        });

        // As Android restarts a sticky service after its process died: a new instance, started with no intent.
        public static void RestartService(Type type) => Do(() =>
        {
            if (services.TryGetValue(type, out var old))
            {
                Forget(old);
            }
            var service = Create(type);
            service.Started = true;
            Remember(service, service.OnStartCommand(null, StartCommandFlags.Retry, ++startId) == StartCommandResult.Sticky);
        });

        // Alarms: one per equal PendingIntent, a new one replacing the old; each fires on a timer when due.

        internal static void SetAlarm(long delayMillis, PendingIntent operation) => Do(() =>
        {
            CancelAlarm(operation);
            var alarm = new PendingAlarm(DateTime.Now.AddMilliseconds(delayMillis), operation);
            alarms.Add(alarm);
            alarm.Timer = new Timer(_ => Fire(alarm), null, delayMillis, Timeout.Infinite);
        });

        internal static void CancelAlarm(PendingIntent operation) => Do(() =>
        {
            foreach (var alarm in alarms.Where(a => a.Operation.Equals(operation)).ToList())
            {
                alarm.Timer.Dispose();
                alarms.Remove(alarm);
            }
        });

        static void Fire(PendingAlarm alarm) => Do(() =>
        {
            if (!alarms.Remove(alarm))
            {
                return;
            }
            alarm.Timer.Dispose();
            try
            {
                alarm.Operation.Send();
            }
            catch (Exception e)
            {
                // The app would crash on a device; here the error is logged so the process goes on.
                AddLog("E/AndroidRuntime: " + e);
            }
        });
    }

    public sealed class PendingAlarm
    {
        internal PendingAlarm(DateTime due, PendingIntent operation)
        {
            Due = due;
            Operation = operation;
        }

        public DateTime Due { get; }
        public PendingIntent Operation { get; }
        public Intent Intent => Operation.Intent;
        internal Timer Timer { get; set; }
    }
}
