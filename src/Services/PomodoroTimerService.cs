/*
 * Runs a Pomodoro timer as an Android foreground service that cycles through work sessions, short
 * breaks and long breaks, and survives restarts by mirroring its state into saved configuration
 * keys. A session starts in Start, which fixes a wall-clock end time (sessionShouldStopAt), arms
 * system alarms through AlarmConfigurationService and starts a one-second ticker that recomputes
 * Counter from that end time. Pause, Resume and PlusOne shift or freeze that end time and re-arm
 * the alarms. Commands arrive either as intents whose "Action" extra is dispatched in
 * OnStartCommand, or as direct calls through the binder. When a SessionCompleted action arrives,
 * SessionCompleted records statistics, resets state and in continuous mode chains the next phase.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Support.V4.App;
using Android.Media;
using Java.Lang;
using Stream = System.IO.Stream;
using Exception = System.Exception;
using Android.Preferences;
using PomodoroTimer;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Linq;
using Shared.PomodoroTimer;
using Shared.PomodoroTimer.Services;
using Newtonsoft.Json;
using Android.App.Usage;
using Android.Support.V4.Content;

namespace Droid.PomodoroTimer.Services
{
    /// <summary>
    /// A foreground timer service whose run state lives both in the public flags below and in the
    /// prefs_ keys, so a restarted process can rebuild the state in OnStartCommand.
    /// </summary>
    [Service(Enabled = true)]
    public class PomodoroTimerService : Service
    {
        /// <summary>
        /// Per-session partial wake lock taken in Start and released by the next Start or by Reset.
        /// </summary>
        private PowerManager.WakeLock wakeLock;
        /// <summary>
        /// Receives every exception this service catches, so failures in alarms, sounds or restarts
        /// are reported instead of thrown.
        /// </summary>
        IAnalyticsService analyticsService;
        readonly StatisticService statisticService;

        /// <summary>
        /// Raised with a null sender at the end of SessionCompleted, after Reset and before
        /// continuous mode starts the next phase.
        /// </summary>
        public event EventHandler Completed;
        /// <summary>
        /// Raised with a null sender on every tick, with the freshly computed Counter; it fires on
        /// the timer's thread, not the UI thread.
        /// </summary>
        public event EventHandler<TimeSpan> SecondPassed;
        /// <summary>
        /// When a STOP intent arrives and this event has subscribers, they are raised instead of
        /// Stop being called, so a subscriber then has to stop the session itself.
        /// </summary>
        public event EventHandler Stopped;

        /// <summary>
        /// Fires when the timer encounters a status change.
        /// </summary>
        public event EventHandler StatusChanged;

        /// <summary>
        /// Remaining time of the current session, rebuilt each tick from sessionShouldStopAt rather
        /// than counted down, so missed ticks do not make it drift.
        /// </summary>
        public TimeSpan Counter { get; private set; }
        /// <summary>
        /// Each Start* method sets exactly one of these three flags. Reset leaves them as they are,
        /// so after a session ends they still name the phase that just finished.
        /// </summary>
        public bool IsInBreak { get; set; }
        public bool IsInLongBreak { get; set; }
        public bool IsInPomodoro { get; set; }
        /// <summary>
        /// InProgress means the ticker runs; IsPaused means a session is frozen by Pause. Pause,
        /// Resume, Start and Reset keep the two from being true together.
        /// </summary>
        public bool InProgress { get; set; }
        public bool IsPaused { get; set; }

        /// <summary>
        /// Keys of the saved run state. End and pause times are stored as invariant-culture strings
        /// so they parse back on any device locale.
        /// </summary>
        public const string prefs_IsInProgress = "InProgress";
        public const string prefs_IsPomodoroStarted = "PomodoroStarted";
        public const string prefs_IsBreakStarted = "BreakStarted";
        public const string prefs_IsLongBreakStarted = "LongBreakStarted";
        public const string prefs_IsPomodoroPaused = "PomodoroPaused";
        public const string prefs_ShouldStopAt = "PomodoroShouldStopAt";
        public const string prefs_PauseAt = "PomodoroPauseAt";
        /// <summary>
        /// Seconds that SessionCompleted will record: the session length set by Start, plus 60 for
        /// each PlusOne.
        /// </summary>
        public const string prefs_TimeToRecordInSec = "prefs_TimeToRecordInSec";
        public const string prefs_AddTimeCount = "prefs_AddTimeCount";
        public const string prefs_TimeLeftInSec = "prefs_TimeLeftInSec";
        /// <summary>
        /// Number of PlusOne minutes added to the current session; GetTotalTime adds them to the
        /// configured length.
        /// </summary>
        int addTimeCount;

        /// <summary>
        /// Action names matched with Contains in OnStartCommand, so their order there matters:
        /// LONGBREAK contains BREAK and must be tested first.
        /// </summary>
        public const string MinuteElapsedAction = "MINUTEELAPSED";
        public const string AlmostCompletedSessionAction = "AlmostCompletedSession";
        public const string SessionAlreadyCompletedAlarm = "SessionAlreadyCompletedAlarm";
        public const string SessionCompletedAction = "SessionCompleted";
        public const string StopAction = "STOP";
        public const string PauseAction = "PAUSE";
        public const string ResumeAction = "RESUME";
        public const string PomodoroAction = "POMODORO";
        public const string PomodoroSwitchTaskAction = "SWITCH";
        public const string LongBreakAction = "LONGBREAK";
        public const string BreakAction = "BREAK";
        public const string SkipAction = "SKIP";
        public const string PlusOneAction = "PLUSONE";
        public const string NotificationClearedByUserAction = "NotificationClearedByUser";

        /// <summary>
        /// Created once by StartTimer and reused for every session; it is only stopped and started,
        /// never replaced.
        /// </summary>
        System.Timers.Timer timer;

        /// <summary>
        /// Handed to every bound client by OnBind; it wraps this instance.
        /// </summary>
        IBinder pomodoroTimerServiceBinder;

        /// <summary>
        /// The services are taken from ServicesRepository when the object is built; the run state
        /// saved earlier is loaded later in OnStartCommand, not here.
        /// </summary>
        public PomodoroTimerService()
        {
            pomodoroTimerServiceBinder = new PomodoroTimerServiceBinder(this);
            analyticsService = ServicesRepository.AnalyticsService;


            InProgress = false;
            IsPaused = false;
            statisticService = ServicesRepository.StatisticService;
        }

        /// <summary>
        /// Begins a work session: marks the work state, saves the three phase flags, turns Do Not
        /// Disturb on and starts the configured work length. RefreshSettings runs first so the
        /// length read is current.
        /// </summary>
        public void StartPomodoro()
        {
            ServicesRepository.SessionStateService.CurrentState = SessionState.WorkInProgress;
            SettingsService.RefreshSettings(this);
            IsInBreak = false;
            IsInLongBreak = false;
            IsInPomodoro = true;
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_IsPomodoroStarted, true);
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_IsBreakStarted, false);
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_IsLongBreakStarted, false);
            DoNotDisturbService.TurnOnDoNotDisturbMode(this);
            Start(SettingsService.WorkDurationInMinutes);
        }
        /// <summary>
        /// Begins a break but hands over to StartLongBreak when long breaks are on and the pomodoro
        /// count has reached the threshold. Example: threshold 4, count 4 after the fourth work
        /// session, so a long break starts.
        /// </summary>
        public void StartBreak()
        {
            ServicesRepository.SessionStateService.CurrentState = SessionState.BreakInProgress;
            SettingsService.RefreshSettings(this);
            // StartLongBreak sets its own state and flags, so the return skips the short-break
            // setup below.
            if (SettingsService.LongBreakEnabled && IsTimeForLongBreak())
            {
                StartLongBreak();
                return;
            }
            IsInBreak = true;
            IsInLongBreak = false;
            IsInPomodoro = false;
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_IsPomodoroStarted, false);
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_IsBreakStarted, true);
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_IsLongBreakStarted, false);
            Start(SettingsService.PomodoroBreakDurationInMinutes);
        }
        /// <summary>
        /// Begins a long break. The settings are refreshed just before the long-break length is
        /// read.
        /// </summary>
        public void StartLongBreak()
        {
            ServicesRepository.SessionStateService.CurrentState = SessionState.LongBreakInProgress;
            IsInBreak = false;
            IsInLongBreak = true;
            IsInPomodoro = false;
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_IsPomodoroStarted, false);
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_IsBreakStarted, false);
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_IsLongBreakStarted, true);
            SettingsService.RefreshSettings(this);
            Start(SettingsService.PomodoroLongBreakDurationInMinutes);
        }
        /// <summary>
        /// Freezes the running session. The pause moment is saved so Resume can push the end time
        /// later, and the remaining seconds are saved so a restarted service can rebuild Counter.
        /// The alarms are cancelled so completion cannot fire while paused.
        /// </summary>
        public void Pause()
        {
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_IsInProgress, false);
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_IsPomodoroPaused, true);
            // Written in invariant culture to match the InvariantCulture parse in Resume.
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_PauseAt, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            // Whole seconds of Counter; OnStartCommand reads this back when it finds a paused
            // session after a restart.
            ServicesRepository.ConfigurationService.SaveConfiguration(prefs_TimeLeftInSec, GetRemainingTime());
            AlarmConfigurationService.CancelAlarm(this);
            AlarmConfigurationService.CancelSessionAlreadyCompletedAlarm(this);
            IsPaused = true;
            InProgress = false;
            if (timer != null)
            {
                timer.Stop();
            }
            // Do Not Disturb is only managed for work sessions, so a paused break leaves it
            // untouched.
            if (IsInPomodoro)
            {
                DoNotDisturbService.TurnOffDoNotDisturbMode(this);
            }
            ServicesRepository.NotificationService.ShowPauseNotification(IsInPomodoro,Counter);
            StatusChanged?.Invoke(this, new EventArgs());
            UpdateWidgets();
        }
        /// <summary>
        /// Continues a paused session by moving the saved end time later by the length of the
        /// pause. Example: end 10:25, paused at 10:10, resumed at 10:15, so pauseTime is 5 minutes
        /// and the new end is 10:30. If either saved time fails to parse (Reset stores them as
        /// empty strings), the failure is reported and the session is stopped.
        /// </summary>
        public void Resume()
        {
            var pref = PreferenceManager.GetDefaultSharedPreferences(this);
            var pauseAt = DateTime.Now;
            // A missing key falls back to now, which makes the pause length zero.
            if (DateTime.TryParse(pref.GetString(prefs_PauseAt, DateTime.Now.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture, DateTimeStyles.None, out pauseAt))
            {
                var pauseTime = DateTime.Now - pauseAt;
                // The end time is read back from saved configuration and written into the field,
                // so the field matches what was saved before Pause.
                if (DateTime.TryParse(pref.GetString(prefs_ShouldStopAt, DateTime.Now.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture, DateTimeStyles.None, out sessionShouldStopAt))
                {
                    sessionShouldStopAt = sessionShouldStopAt.Add(pauseTime);
                }
                else
                {
                    analyticsService.TrackException($"PomododoroTimerService: SessionsShouldStopAt was not. Value: {pref.GetString(PomodoroTimerService.prefs_ShouldStopAt, "None")}");
                    Stop();
                    return;
                }

            }
            else
            {
                analyticsService.TrackException($"PomododoroTimerService: PauseAt was not. Value: {pref.GetString(prefs_PauseAt, "None")}");
                Stop();
                return;
            }
            // The shifted end time is saved here. ConfigureAlarms below reads the field to work
            // out the new alarm delays.
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_IsInProgress, true);
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_IsPomodoroPaused, false);
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_ShouldStopAt, sessionShouldStopAt.ToString(CultureInfo.InvariantCulture));
            IsPaused = false;
            InProgress = true;
            ConfigureAlarms();
            if (IsInPomodoro)
            {
                DoNotDisturbService.TurnOnDoNotDisturbMode(this);
            }
            StartTimer();
            ServicesRepository.NotificationService.ShowResumeNotification(IsInPomodoro, Counter);

            StatusChanged?.Invoke(this,new EventArgs());
            UpdateWidgets();
        }
        /// <summary>
        /// Adds one minute to the current session. Counter and the end time move together, so the
        /// next tick agrees. The recorded seconds grow by 60, the alarms are re-armed for the later
        /// end, and addTimeCount grows so progress uses the longer total. Example: a 25-minute
        /// session with two PlusOne has a total of 27 × 60 = 1620 seconds.
        /// </summary>
        public void PlusOne()
        {
            Counter = Counter.Add(new TimeSpan(0, 1, 0));
            sessionShouldStopAt = sessionShouldStopAt.AddMinutes(1);
            // Read from saved configuration rather than kept in a field, so the extra minutes
            // survive a restart.
            var timeToRecordInSec = ServicesRepository.ConfigurationService.LoadConfiguration(prefs_TimeToRecordInSec,0) + 60;
            ServicesRepository.ConfigurationService.SaveConfiguration(prefs_ShouldStopAt, sessionShouldStopAt.ToString(CultureInfo.InvariantCulture));
            ServicesRepository.ConfigurationService.SaveConfiguration(prefs_TimeToRecordInSec, timeToRecordInSec);
            ConfigureAlarms();
            addTimeCount++;
            ServicesRepository.ConfigurationService.SaveConfiguration(prefs_AddTimeCount, addTimeCount);

            SendTimeUpdatedNotification();
            StatusChanged?.Invoke(this,new EventArgs());
            UpdateWidgets();
        }

        /// <summary>
        /// Starts a session of duration minutes. The caller must already have set the phase flags,
        /// because ConfigureAlarms and the wake-lock choice read them. The end time is fixed first,
        /// then the alarms, the state, the saved keys and the ticker follow.
        /// </summary>
        public void Start(int duration)
        {

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.Cancel(12346);

            var timeRecordedInSec = duration * 60;
            // The wall-clock end is the reference for every later tick, pause shift and alarm
            // delay.
            sessionShouldStopAt = DateTime.Now.AddMinutes(duration);
            // Whenever a session starts while the count equals the long-break threshold, the count
            // goes back to zero. The long break chosen by StartBreak therefore clears it for the
            // next cycle.
            if (IsTimeForLongBreak())
            {
                ResetCurrentPomodoroCount();
            }
            // A new session starts with no added minutes, in memory and in saved configuration.
            addTimeCount = 0;
            ServicesRepository.ConfigurationService.SaveConfiguration(prefs_AddTimeCount, addTimeCount);
            ConfigureAlarms();
            InProgress = true;
            // A partial wake lock keeps the CPU running so the one-second ticker keeps firing with
            // the screen off. It is taken only for sessions of 9 minutes or less, or for work
            // sessions with the ticking sound. Reset releases it.
            // A skip or a new start comes without Reset, so the lock of the session it replaces is
            // released here.
            if (wakeLock != null && wakeLock.IsHeld)
            {
                wakeLock.Release();
            }
            if (duration <= 9)
            {
                var powerManager = (PowerManager)GetSystemService(Context.PowerService);
                wakeLock = powerManager.NewWakeLock(WakeLockFlags.Partial, "MyWakeLock");
                wakeLock.Acquire();
            }
            else if (IsInPomodoro && SettingsService.TickingSound)
            {
                var powerManager = (PowerManager)GetSystemService(Context.PowerService);
                wakeLock = powerManager.NewWakeLock(WakeLockFlags.Partial, "MyWakeLock");
                wakeLock.Acquire();
            }
            // Counter starts at the full length. The seconds saved below are what SessionCompleted
            // records if the session runs to its end.
            Counter = new TimeSpan(0, duration, 0);
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_IsInProgress, true);
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_ShouldStopAt, sessionShouldStopAt.ToString(CultureInfo.InvariantCulture));
            ServicesRepository.ConfigurationService.SaveConfiguration(prefs_TimeToRecordInSec, timeRecordedInSec);
            StartTimer();

            StatusChanged?.Invoke(this, new EventArgs());
            ServicesRepository.NotificationService.ShowResumeNotification(IsInPomodoro, Counter);

            UpdateWidgets();
        }

        /// <summary>
        /// Builds the one-second timer on first use only, so timer_Elapsed is subscribed once even
        /// across many sessions. System.Timers.Timer raises Elapsed on a thread-pool thread.
        /// </summary>
        void StartTimer()
        {
            if (timer == null)
            {
                timer = new System.Timers.Timer();
                timer.Interval = 1000;
                timer.Elapsed += timer_Elapsed;
            }
            timer.Start();
        }

        /// <summary>
        /// Wall-clock moment the current session ends; saved under prefs_ShouldStopAt and shifted
        /// by Resume and PlusOne.
        /// </summary>
        DateTime sessionShouldStopAt;
        /// <summary>
        /// Re-arms every alarm for the current end time. Both existing alarms are cancelled first,
        /// so re-arming after PlusOne or Resume leaves only the new delays. Exceptions are reported
        /// and swallowed, so the caller goes on even with no alarm set.
        /// </summary>
        private void ConfigureAlarms()
        {
            try
            {
                AlarmConfigurationService.CancelAlarm(this);
                AlarmConfigurationService.CancelSessionAlreadyCompletedAlarm(this);

                // Delay from now to the session end, for example 1,500,000 ms for a fresh
                // 25-minute session.
                var millisecondesBeforePomodoroIsCompleted = (long)(sessionShouldStopAt - DateTime.Now).TotalMilliseconds;
                AlarmConfigurationService.SetCompletedAlarm(this, millisecondesBeforePomodoroIsCompleted);
                if (IsInPomodoro)
                {
                    if (SettingsService.WorkSessionAlmostCompleted)
                    {
                        // Lead-time example: 1,500,000 ms left and a warning 2 minutes before the
                        // end gives 1,500,000 − 120,000 = 1,380,000 ms. With only 1 minute left
                        // the result is negative and no warning is set.
                        var duration = millisecondesBeforePomodoroIsCompleted - (SettingsService.AlmostCompletedSoundMinutesBeforeTheEnd * 60 * 1000);
                        if (duration > 0)
                        {
                            AlarmConfigurationService.SetAlmostCompletedAlarm(this, duration);
                        }
                    }
                }
                else if (IsInBreak || IsInLongBreak)
                {
                    if (SettingsService.BreakSessionAlmostCompleted)
                    {
                        var duration = millisecondesBeforePomodoroIsCompleted - (SettingsService.AlmostCompletedBreakSoundMinutesBeforeTheEnd * 60 * 1000);
                        if (duration > 0)
                        {
                            AlarmConfigurationService.SetAlmostCompletedAlarm(this, duration);
                        }
                    }
                }
                // Set with the same delay as the completed alarm.
                AlarmConfigurationService.SetSessionAlreadyCompletedAlarm(this, millisecondesBeforePomodoroIsCompleted);
            }
            catch (Exception e)
            {
                analyticsService.TrackException("PomodoroTimerServiceConfigureAlarms:" + e.ToString());
            }
        }
        /// <summary>
        /// Returns the service to idle. It clears the saved run keys, stops the ticker, cancels the
        /// completed alarm and Do Not Disturb, and releases the session wake lock. The phase flags
        /// are left as they are. The already-completed alarm is not cancelled here; Stop cancels it
        /// itself before calling Reset.
        /// </summary>
        void Reset()
        {
            ServicesRepository.InteruptionService.Reset();
            AlarmConfigurationService.CancelAlarm(this);
            DoNotDisturbService.TurnOffDoNotDisturbMode(this);
            InProgress = false;
            IsPaused = false;
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_IsInProgress, false);
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_IsPomodoroPaused, false);
            // With empty end and pause times, a later Resume fails to parse them and stops instead
            // of continuing a stale session.
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_ShouldStopAt, string.Empty);
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_PauseAt, string.Empty);
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_TimeLeftInSec, 0);
            ServicesRepository.ConfigurationService.SaveConfiguration(prefs_TimeToRecordInSec, string.Empty);
            ServicesRepository.ConfigurationService.SaveConfiguration(prefs_AddTimeCount, string.Empty);
            if (timer != null)
            {
                timer.Stop();
            }
            SettingsService.RefreshSettings(this);
            // Counter is set to the length of the phase that follows the one in the flags: work
            // after any break, or a long or short break after work, depending on the pomodoro
            // count.
            if (IsInBreak || IsInLongBreak)
            {
                Counter = new TimeSpan(0, SettingsService.WorkDurationInMinutes, 0);
            }
            else if (IsTimeForLongBreak())
            {
                Counter = new TimeSpan(0, SettingsService.PomodoroLongBreakDurationInMinutes, 0);
            }
            else
            {
                Counter = new TimeSpan(0, SettingsService.PomodoroBreakDurationInMinutes, 0);
            }
            UpdateWidgets();
            if (wakeLock != null && wakeLock.IsHeld)
            {
                wakeLock.Release();
            }

        }

        /// <summary>
        /// Ends the session at the user's request. The partial time is recorded first, while
        /// InProgress and IsPaused still hold, because Reset clears both. Then the phase flags and
        /// the pomodoro count are cleared, every notification is removed, and the service leaves
        /// the foreground and stops itself.
        /// </summary>
        public void Stop()
        {
            RecordIncompleteSession();
            AlarmConfigurationService.CancelSessionAlreadyCompletedAlarm(this);
            Reset();
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_IsPomodoroStarted, false);
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_IsBreakStarted, false);
            ServicesRepository.ConfigurationService.SaveConfiguration(PomodoroTimerService.prefs_IsLongBreakStarted, false);
            ResetCurrentPomodoroCount();
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CancelAll();
            UpdateWidgets();
            // StopForeground is only called on Android O and later; StopSelf runs on every
            // version.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                StopForeground(true);
            }
            StopSelf();
        }

        /// <summary>
        /// This and the overrides below only log the lifecycle callback and then defer to the base
        /// class.
        /// </summary>
        public override bool OnUnbind(Intent intent)
        {
            ServicesRepository.LogService.LogMessage("Pomododro_Unbind");
            return base.OnUnbind(intent);
        }

        public override bool StopService(Intent name)
        {
            ServicesRepository.LogService.LogMessage("Pomododro_StopService");
            return base.StopService(name);
        }

        public override void OnDestroy()
        {
            ServicesRepository.LogService.LogMessage("Pomododro_OnDestroy");
            base.OnDestroy();
        }

        public override void OnLowMemory()
        {
            ServicesRepository.LogService.LogMessage("Pomododro_OnLowMemory");
            base.OnLowMemory();
        }

        /// <summary>
        /// Moves to the next phase. The time spent so far is recorded first. A running or paused
        /// work session counts toward the long break and moves on to a break; a running or paused
        /// break moves on to work. When nothing runs, it starts again the kind of session the
        /// leftover phase flags name.
        /// </summary>
        public void Skip()
        {
            RecordIncompleteSession();
            if (InProgress || IsPaused)
            {
                // The pause keys are cleared so the next session does not look paused to a
                // restarted service.
                if (IsPaused)
                {
                    IsPaused = false;
                    ServicesRepository.ConfigurationService.SaveConfiguration(prefs_IsPomodoroPaused, false);
                    ServicesRepository.ConfigurationService.SaveConfiguration(prefs_PauseAt, string.Empty);
                }
                if (IsInBreak || IsInLongBreak)
                {
                    StartPomodoro();
                }
                else if (IsInPomodoro)
                {
                    DoNotDisturbService.TurnOffDoNotDisturbMode(this);
                    // The count goes up before StartBreak, so its long-break check includes the
                    // skipped work session.
                    IncreaseCurrentPomodoroCount();
                    StartBreak();
                }
            }
            else
            {
                if (IsInBreak || IsInLongBreak)
                {
                    DoNotDisturbService.TurnOffDoNotDisturbMode(this);
                    StartBreak();
                }
                else if (IsInPomodoro)
                {
                    StartPomodoro();
                }
            }

        }
        /// <summary>
        /// Records the part of the session already spent, but only if one is running or paused.
        /// Elapsed time is total minus remaining; for example a 25-minute session with 10:00 left
        /// records 1500 − 600 = 900 seconds. For work sessions the interruption time is collected
        /// and cleared along with it.
        /// </summary>
        void RecordIncompleteSession()
        {
            if (InProgress || IsPaused)
            {
                int timeElapsed = (int)(GetTotalTime() - GetRemainingTime());
                if (IsInPomodoro)
                {
                    var interuptTime = ServicesRepository.InteruptionService.GetInteruptionTime();
                    ServicesRepository.InteruptionService.Reset();
                    statisticService.RecordPomodoro(timeElapsed, false, interuptTime);
                }
                if (IsInBreak || IsInLongBreak)
                {
                    statisticService.RecordBreak(timeElapsed, false);
                }
            }
        }

        /// <summary>
        /// Whole seconds left in Counter; milliseconds and the Days part are not counted.
        /// </summary>
        int GetRemainingTime()
        {
            return Counter.Hours * 3600 + Counter.Minutes * 60 + Counter.Seconds;
        }

        /// <summary>
        /// Full length of the current phase in seconds: the configured length plus 60 per PlusOne.
        /// It reads the settings as they are now, so a change made during a session alters the
        /// total.
        /// </summary>
        float GetTotalTime()
        {
            float totalSeconds;
            if (IsInBreak)
            {
                totalSeconds = SettingsService.PomodoroBreakDurationInMinutes * 60 + addTimeCount * 60;
            }
            else if (IsInLongBreak)
            {
                totalSeconds = SettingsService.PomodoroLongBreakDurationInMinutes * 60 + addTimeCount * 60;

            }
            else
            {
                totalSeconds = SettingsService.WorkDurationInMinutes * 60 + addTimeCount * 60;
            }
            return totalSeconds;
        }


        /// <summary>
        /// Time remaining in percentage
        /// </summary>
        public float GetTimeProgress()
        {
            float remainingTime = GetRemainingTime();
            float totalTime = GetTotalTime();

            return (remainingTime / totalTime) * 100;
        }


        /// <summary>
        /// Bound clients get the binder made in the constructor and, through it, this same service
        /// instance.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return pomodoroTimerServiceBinder;
        }

        /// <summary>
        /// Promotes the service to the foreground as soon as it is created, with a plain
        /// notification under id 12345. OnStartCommand posts under that same id, and
        /// SessionCompleted cancels it.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            var stateIntent = PendingIntent.GetActivity(this, 0, new Intent(this, typeof(MainActivity2)), PendingIntentFlags.UpdateCurrent);


            var builder = new NotificationCompat.Builder(this, "timernotification");
            builder.SetSmallIcon(Resource.Drawable.icon)
             .SetAutoCancel(false)
             .SetContentTitle("Brain Focus")
             .SetColor(ThemeManager.AccentColor)
             .SetContentText(string.Empty);

            ServicesRepository.LogService.LogMessage("Pomododro_BeforeStartForegroundctor");
            StartForeground(12345, builder.Build());
            ServicesRepository.LogService.LogMessage("Pomododro_AfterStartForegroundctor");

        }
        /// <summary>
        /// Handles every start request. It reloads the phase flags from saved configuration,
        /// reposts the foreground notification and keeps the CPU awake for 60 seconds. Then it
        /// either dispatches the intent's "Action" extra or, when the intent is null, rebuilds the
        /// running or paused session from saved preferences. It returns Sticky on every path except
        /// STOP.
        /// </summary>
        public override Android.App.StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            ServicesRepository.LogService.LogMessage("PomododroServiceStarted");
            InProgress = ServicesRepository.ConfigurationService.LoadConfiguration(PomodoroTimerService.prefs_IsInProgress, false);
            IsInPomodoro = ServicesRepository.ConfigurationService.LoadConfiguration(PomodoroTimerService.prefs_IsPomodoroStarted, false);
            IsInBreak = ServicesRepository.ConfigurationService.LoadConfiguration(PomodoroTimerService.prefs_IsBreakStarted, false);
            IsInLongBreak = ServicesRepository.ConfigurationService.LoadConfiguration(PomodoroTimerService.prefs_IsLongBreakStarted, false);
            IsPaused = ServicesRepository.ConfigurationService.LoadConfiguration(PomodoroTimerService.prefs_IsPomodoroPaused, false);
            var tapIntent = PendingIntent.GetActivity(this, 0, new Intent(this, typeof(MainActivity2)), PendingIntentFlags.UpdateCurrent);

            ThemeManager.ApplyCurrentTheme(this);
            var builder = new NotificationCompat.Builder(this, "timernotification");
            builder.SetContentIntent(tapIntent)
            .SetSmallIcon(Resource.Drawable.icon)
            .SetAutoCancel(false)
             .SetContentTitle("Brain Focus")
             .SetColor(ThemeManager.AccentColor)
             .SetContentText(string.Empty);
            ServicesRepository.LogService.LogMessage("Pomododro_BeforeStartForeground");
            StartForeground(12345, builder.Build());
            ServicesRepository.LogService.LogMessage("Pomododro_AfterStartForeground");


            // This wake lock is separate from the session lock. A thread-pool task releases it
            // after 60 seconds, whatever the command turns out to be.
            var powerManager = (PowerManager)GetSystemService(Context.PowerService);
            var onstartWakeLock = powerManager.NewWakeLock(WakeLockFlags.Partial, "MyWakeLockOnStart");
            onstartWakeLock.Acquire();
            System.Threading.Tasks.Task.Run(() =>
            {
                System.Threading.Thread.Sleep(60000);
                onstartWakeLock.Release();
            });

            // Actions are tested in order and the first match wins. A null "Action" extra throws
            // inside the try and is only reported.
            if (intent != null && intent.Extras != null)
            {
                try
                {
                    // Wear-originated actions from users who have not donated only show a notice;
                    // no timer action is performed.
                    if (intent.Extras.GetString("Action").Contains("Wear") &&
                        !ServicesRepository.PurchaseService.UserAlreadyDonated())
                    {
                        analyticsService.TrackAction("MessageWearSupportGoPro");
                        ServicesRepository.NotificationService.ShowCustomNotification(Resources.GetString(Resource.String.MessageWearSupportGoPro));
                        return StartCommandResult.Sticky;
                    }
                    analyticsService.TrackAction(intent.Extras.GetString("Action"));
                    if (intent.Extras.GetString("Action").Contains(StopAction))
                    {
                        if (Stopped != null)
                        {
                            Stopped(this, new EventArgs());
                        }
                        else
                        {
                            Stop();
                        }
                        // NotSticky, so the system does not restart the service it has just
                        // stopped.
                        return StartCommandResult.NotSticky;
                    }
                    else if (intent.Extras.GetString("Action").Contains(PomodoroAction))
                    {
                        StartPomodoro();
                    }
                    else if (intent.Extras.GetString("Action").Contains(PomodoroSwitchTaskAction))
                    {
                        TaskSwitchService.SwitchTask(intent.Extras.GetString("TaskId"));
                    }
                    else if (intent.Extras.GetString("Action").Contains(LongBreakAction))
                    {
                        StartLongBreak();
                    }
                    else if (intent.Extras.GetString("Action").Contains(SkipAction))
                    {
                        Skip();
                    }
                    else if (intent.Extras.GetString("Action").Contains(BreakAction))
                    {
                        StartBreak();
                    }
                    else if (intent.Extras.GetString("Action").Contains(PauseAction))
                    {
                        Pause();
                    }
                    else if (intent.Extras.GetString("Action").Contains(ResumeAction))
                    {
                        Resume();
                    }
                    else if (intent.Extras.GetString("Action").Contains(PlusOneAction))
                    {
                        PlusOne();
                    }
                    else if (intent.Extras.GetString("Action") == SessionCompletedAction)
                    {
                        // After completion, CompleteWakefulIntent releases the wake lock held by a
                        // WakefulBroadcastReceiver for this intent. Any failure is reported, and
                        // the service leaves the foreground either way.
                        SessionCompleted();
                        try
                        {
                            Android.Support.V4.Content.WakefulBroadcastReceiver.CompleteWakefulIntent(intent);
                        }
                        catch (Exception e)
                        {
                            analyticsService.TrackException("PomodoroService.OnStart.CompleteWakeFulIntent:" + e.ToString() + " flags" + flags.ToString());
                        }
                        StopForeground(true);
                    }
                    else if (intent.Extras.GetString("Action").Contains(NotificationClearedByUserAction))
                    {
                        AlarmConfigurationService.CancelSessionAlreadyCompletedAlarm(this);
                        StopForeground(true);
                    }
                }
                catch (Exception e)
                {
                    analyticsService.TrackException("OnStartCommand.IntentNotNull" + e.ToString() + " flags" + flags.ToString());
                }
            }
            else if (intent == null)
            {
                try
                {
                    analyticsService.TrackAction("OnStartCommand.IntentIsNull");
                    analyticsService.TrackAction("ServiceRestarted");
                    SettingsService.RefreshSettings(this);
                    var pref = PreferenceManager.GetDefaultSharedPreferences(this);
                    this.InProgress = pref.GetBoolean(prefs_IsInProgress, false);
                    this.IsInPomodoro = pref.GetBoolean(prefs_IsPomodoroStarted, false);
                    this.IsInBreak = pref.GetBoolean(prefs_IsBreakStarted, false);
                    this.IsInLongBreak = pref.GetBoolean(prefs_IsLongBreakStarted, false);
                    this.IsPaused = pref.GetBoolean(prefs_IsPomodoroPaused, false);
                    var timeLeft = pref.GetInt(prefs_TimeLeftInSec, 0);
                    addTimeCount = ServicesRepository.ConfigurationService.LoadConfiguration(prefs_AddTimeCount, 0);
                    if (InProgress)
                    {
                        analyticsService.TrackAction("ServiceRestarted_InProgress");
                        if (DateTime.TryParse(pref.GetString(prefs_ShouldStopAt, string.Empty), CultureInfo.InvariantCulture, DateTimeStyles.None, out sessionShouldStopAt))
                        {
                            var diff = sessionShouldStopAt - DateTime.Now;
                            // Days are dropped and the value is negative once the end has passed.
                            // Example: end 10:25:30 and now 10:10:00 gives 15:30.
                            Counter = new TimeSpan(0, diff.Hours * 60 + diff.Minutes, diff.Seconds);
                            if (!IsPaused)
                            {
                                if (Counter.TotalSeconds > 2)
                                {
                                    StartTimer();
                                }
                            }
                        }
                        else
                        {
                            // With an unreadable end time the session is shown as finished:
                            // Counter is zero and the ticker is not started.
                            sessionShouldStopAt = DateTime.Now;
                            analyticsService.TrackException("OnStartCommand.ServiceRestarted: Error while parsing date:" + pref.GetString(prefs_ShouldStopAt, string.Empty));
                            Counter = new TimeSpan(0, 0, 0);
                        }

                        UpdateWidgets();
                        StatusChanged?.Invoke(this, new EventArgs());
                        return StartCommandResult.Sticky;
                    }
                    else if (IsPaused)
                    {
                        Counter = TimeSpan.FromSeconds(timeLeft);
                        UpdateWidgets();
                        StatusChanged?.Invoke(this, new EventArgs());
                        return StartCommandResult.Sticky;
                    }
                }
                catch (Exception e)
                {
                    analyticsService.TrackException("OnStartCommand.ServiceRestarted" + e.ToString() + " flags" + flags.ToString());
                }
            }
            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// Runs every second on the timer thread. Counter is rebuilt from the end time, blocked
        /// apps are checked during work, the ticking sound plays if enabled, and widgets refresh
        /// once per minute when the seconds field is zero. The tick never calls SessionCompleted;
        /// that runs only when a SessionCompleted action reaches OnStartCommand.
        /// </summary>
        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            var diff = sessionShouldStopAt - DateTime.Now;

            Counter = new TimeSpan(0, diff.Hours * 60 + diff.Minutes, diff.Seconds);
            // The seconds field divisible by 3 gives roughly one check every three ticks. Negative
            // multiples of 3 past the end also pass.
            if (IsInPomodoro && diff.Seconds % 3 == 0)
            {
                HandleBlockApplications();
            }
            try
            {
                if (IsInPomodoro && SettingsService.TickingSound)
                {
                    ServicesRepository.SoundPlayer.PlayTickingSound();
                }
            }
            catch (Exception ex)
            {
                analyticsService.TrackException("Timer_Elapsed Playing Sound: " + ex.ToString());
            }
            if (Counter.Seconds == 0)
            {
                UpdateWidgets();
            }
            SecondPassed?.Invoke(null, Counter);
            // Below one second the ticker stops and Counter is clamped to zero, so no negative
            // time is shown or sent.
            if (Counter.TotalSeconds < 1)
            {
                timer.Stop();
                Counter = new TimeSpan(0);
            }
            else
            {
                SendTimeUpdatedNotification();
            }
        }

        /// <summary>
        /// When app blocking is on, it takes the package of the last move-to-foreground usage event
        /// in the past hour as the current app. If that package, lowercased, is in the saved JSON
        /// list, it brings MainActivity2 to the front. List entries match only if stored in
        /// lowercase. Any error, including a malformed setting, is reported and ignored.
        /// </summary>
        private void HandleBlockApplications()
        {
            try
            {
                var isEnabled = bool.Parse(SettingsService.LoadCurrentSetting(this, "BlockedApplicationEnabled", "false"));
                if (!isEnabled)
                {
                    return;
                }
                string foreGroundApp = null;
                string[] blockedApplicationList = JsonConvert.DeserializeObject<string[]>(SettingsService.LoadCurrentSetting(this, "BlockedApplicationList", "[]"));
                var mUsageStatsManager = (UsageStatsManager)GetSystemService(Context.UsageStatsService);
                long time = JavaSystem.CurrentTimeMillis();
                // The window is one hour back from now (1000 × 3600 ms). Later events overwrite
                // earlier ones, so the last foreground move wins.
                var usageEvents = mUsageStatsManager.QueryEvents(time - 1000 * 3600, time);
                var usageEvent = new UsageEvents.Event();
                while (usageEvents.HasNextEvent)
                {
                    usageEvents.GetNextEvent(usageEvent);
                    if (usageEvent.EventType == UsageEventType.MoveToForeground)
                    {
                        foreGroundApp = usageEvent.PackageName;
                        System.Console.WriteLine("Foreground App : " + foreGroundApp);
                    }
                }

                if (foreGroundApp != null && blockedApplicationList.Contains(foreGroundApp.ToLowerInvariant()))
                {
                    ServicesRepository.AnalyticsService.TrackAction($"AppBlocked: {foreGroundApp.ToLowerInvariant()}");
                    Intent i = new Intent(this, typeof(MainActivity2));
                    i.SetFlags(ActivityFlags.NewTask);
                    StartActivity(i);
                }
            }
            catch (Exception ex)
            {
                analyticsService.TrackException("PomodoroTimerService.HandleBlockApplications: " + ex.ToString());
            }
        }

        /// <summary>
        /// Finishes a session that ran to its end. It stops the ticker, keeps the CPU awake for 5
        /// seconds and leaves the foreground. It records the full saved time, which includes
        /// PlusOne minutes, and for work sessions also the interruption time and a higher pomodoro
        /// count. Then it shows the matching notification, resets, may wake the screen and raises
        /// Completed. In continuous mode it starts the next phase; otherwise it cancels
        /// notification 12345.
        /// </summary>
        void SessionCompleted()
        {
            if (timer != null)
            {
                timer.Stop();
            }
            var powerManager = (PowerManager)GetSystemService(Context.PowerService);
            var sessionCompletedWakeLock = powerManager.NewWakeLock(WakeLockFlags.Partial, "MyWakeLockOnStart");
            sessionCompletedWakeLock.Acquire();

            System.Threading.Tasks.Task.Run(() =>
            {
                System.Threading.Thread.Sleep(5000);
                sessionCompletedWakeLock.Release();
            });


            StopForeground(true);
            try
            {
                // Taken from the seconds saved by Start and PlusOne, not from Counter, which is
                // zero by now.
                var timeLogged = ServicesRepository.ConfigurationService.LoadConfiguration(PomodoroTimerService.prefs_TimeToRecordInSec, 0);
                if (IsInBreak || IsInLongBreak)
                {
                    statisticService.RecordBreak(timeLogged, true);

                    ServicesRepository.NotificationService.ShowBreakSessionCompletedNotification();
                }
                else
                {
                    var interuptTime = ServicesRepository.InteruptionService.GetInteruptionTime();
                    ServicesRepository.InteruptionService.Reset();
                    statisticService.RecordPomodoro(timeLogged, true, interuptTime);
                    IncreaseCurrentPomodoroCount();
                    // The check runs after the count went up, so the notification can announce a
                    // long break right after the work session that reaches the threshold.
                    ServicesRepository.NotificationService.ShowWorkSessionCompletedNotification(IsTimeForLongBreak());
                }
            }
            catch (Exception ex)
            {
                analyticsService.TrackException("TimerElapsed_Record/send notfifciation: " + ex.ToString());
            }
            // Reset leaves the phase flags intact, so the continuous-mode branch below still knows
            // which phase just ended.
            Reset();
            if (bool.Parse(SettingsService.LoadCurrentSetting(this,"WakeUpScreen", "true")))
            {
                try
                {
                    var mainActivityIntent = new Intent(this, typeof(MainActivity2));
                    mainActivityIntent.AddFlags(ActivityFlags.ReorderToFront);
                    mainActivityIntent.AddFlags(ActivityFlags.ClearTask);

                    mainActivityIntent.AddFlags(ActivityFlags.NewTask);
                    StartActivity(mainActivityIntent);
                }
                catch (Exception e)
                {
                    analyticsService.TrackException("Starting activity on pomodoro completed " + e.ToString());
                }
            }
            if (Completed != null)
            {
                Completed(null, new EventArgs());
            }
            // Continuous mode starts the next phase itself. After work it picks a long or short
            // break from the current count; after any break it starts work.
            if (bool.Parse(SettingsService.LoadCurrentSetting(this,"ContinuousMode", "false")))
            {
                if (IsInPomodoro)
                {
                    if (IsTimeForLongBreak())
                    {
                        StartLongBreak();
                    }
                    else
                    {
                        StartBreak();
                    }
                }
                else
                {
                    StartPomodoro();
                }
            }
            else
            {
                var notificationManager = (NotificationManager)GetSystemService(NotificationService);
                notificationManager.Cancel(12345);
            }
        }


        /// <summary>
        /// An exact match, not at least. Example: with threshold 4, counts 0 to 3 give false and 4
        /// gives true. Start puts the count back to zero once a session begins at the threshold.
        /// </summary>
        public bool IsTimeForLongBreak()
        {
            return GetCurrentPomodoroCount() == (SettingsService.PomodoroBeforeLongBreak);
        }

        void SendTimeUpdatedNotification()
        {
            ServicesRepository.NotificationService.ShowTimerNotification(IsInPomodoro, IsPaused, Counter);
        }

        #region Private Methods

        /// <summary>
        /// The count is stored as an invariant-culture string under "CurrentNumberOfPomodoro" and
        /// only grows while long breaks are enabled.
        /// </summary>
        void IncreaseCurrentPomodoroCount()
        {
            if (SettingsService.LongBreakEnabled)
            {
                int count = int.Parse(ServicesRepository.ConfigurationService.LoadConfiguration("CurrentNumberOfPomodoro", "0"));
                count++;
                ServicesRepository.ConfigurationService.SaveConfiguration("CurrentNumberOfPomodoro", count.ToString(CultureInfo.InvariantCulture));
            }
        }

        void ResetCurrentPomodoroCount()
        {
            ServicesRepository.ConfigurationService.SaveConfiguration("CurrentNumberOfPomodoro", "0");
        }

        /// <summary>
        /// The stored string is parsed with int.Parse, so a non-numeric value throws here.
        /// </summary>
        int GetCurrentPomodoroCount()
        {
            return int.Parse(ServicesRepository.ConfigurationService.LoadConfiguration("CurrentNumberOfPomodoro", "0"));
        }

        /// <summary>
        /// Pushes fresh state to both home-screen widget types.
        /// </summary>
        void UpdateWidgets()
        {
            global::PomodoroTimer.BrainFocusWidget.PushWidgetUpdate(this);
            global::PomodoroTimer.BrainFocusWidgetWithTime.PushWidgetUpdate(this);
        }
        #endregion
    }
    #region Binder
    /// <summary>
    /// Binder where service comes from
    /// </summary>
    public class PomodoroTimerServiceBinder : Android.OS.Binder
    {
        /// <summary>
        /// The service instance this binder hands out; set once by the constructor.
        /// </summary>
        PomodoroTimerService service;
        public PomodoroTimerServiceBinder(PomodoroTimerService service)
        {
            this.service = service;
        }

        /// <summary>
        /// Returns the service itself, so a bound client can call its methods and subscribe to its
        /// events directly.
        /// </summary>
        public PomodoroTimerService GetPomodoroTimerService()
        {
            return service;
        }
    }
    #endregion
}
