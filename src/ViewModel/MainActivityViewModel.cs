/*
 * Holds the timer screen's display state for data binding. Update reads the saved timer flags and
 * times from ConfigurationService, works out the remaining minutes, seconds and percent of time
 * left, and then picks one of several fixed layouts of buttons and indicators. Every property
 * setter raises PropertyChanged with its own name, so a bound view refreshes whenever Update
 * assigns a value, even when the value has not changed. Several visibility getters combine their
 * stored flag with a configuration switch that is read on every get. The display advances only
 * when Update is called again, because nothing in this class runs a timer.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Droid.PomodoroTimer.Services;
using static Shared.PomodoroTimer.ServicesRepository;

namespace Droid.PomodoroTimer.ViewModel
{
    public class MainActivityViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Sets the idle layout used before the first Update, with only Start, Break and help
        /// visible. The indicator and interruption flags keep their default false, and the
        /// SecondCounter setter turns "0" into "00".
        /// </summary>
        public MainActivityViewModel()
        {
            StartVisible = true;
            BreakVisible = true;
            StopVisible = false;
            PauseVisible = false;
            ResumeVisible = false;
            SkipBreakVisible = false;
            LongBreakVisible = false;
            PlusOneVisible = false;
            IsHelpVisible = true;
            ShowAd = true;
            MinuteCounter = "0";
            SecondCounter = "0";
            TimerProgress = 0;
        }
        /// <summary>
        /// Percent of the current period still remaining, counting down from 100 towards 0. Only
        /// Update sets it.
        /// </summary>
        public float TimerProgress
        {
            get { return _timerProgress; }
            private set
            {
                _timerProgress = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The only visibility flag with a public setter, but Update overwrites it on every call.
        /// </summary>
        public bool ShowAd
        {
            get { return _showAd; }
            set
            {
                _showAd = value;
                RaisePropertyChanged();
            }
        }

        public string MinuteCounter
        {
            get { return _minuteCounter; }
            private set
            {
                _minuteCounter = value;
                RaisePropertyChanged();

            }
        }
        public string SecondCounter
        {
            get { return _secondCounter; }
            private set
            {
                // Pads a single character to two digits, so "7" becomes "07". The D2 format in
                // Update already gives two digits for 0 to 59, so in practice this padding affects
                // the constructor's "0".
                if (value.Length == 1)
                {
                    value = "0" + value;
                }

                _secondCounter = value;
                RaisePropertyChanged();
            }
        }

        public bool StartVisible
        {
            get { return _startVisible; }
            private set
            {
                _startVisible = value;
                RaisePropertyChanged();
            }
        }
        public bool IsHelpVisible
        {
            get { return isHelpVisible; }
            private set
            {
                isHelpVisible = value;
                RaisePropertyChanged();
            }
        }
        public bool StopVisible
        {
            get { return _stopVisible; }
            private set
            {
                _stopVisible = value;
                RaisePropertyChanged();
            }
        }

        public bool BreakIndicatorVisible
        {
            get { return _breakIndicatorVisible; }
            private set
            {
                _breakIndicatorVisible = value;
                RaisePropertyChanged();
            }
        }

        public bool WorkIndicatorVisible
        {
            get { return _workIndicatorVisible; }
            private set
            {
                _workIndicatorVisible = value;
                RaisePropertyChanged();
            }
        }
        public bool BreakVisible
        {
            get { return _breakVisible; }
            private set
            {
                _breakVisible = value;
                RaisePropertyChanged();
            }
        }

        public bool LongBreakVisible
        {
            get { return _longbreakVisible; }
            private set
            {
                _longbreakVisible = value;
                RaisePropertyChanged();
            }
        }

        public bool PauseVisible
        {
            get
            {
                // Visible only when the saved PauseHack text parses as true and Update last set
                // the flag. bool.Parse accepts only true or false in any letter case and throws
                // FormatException on any other text. Changing the setting raises no
                // PropertyChanged, so the view sees the change only on its next read.
                return bool.Parse(ConfigurationService.LoadConfiguration("PauseHack", "true")) && _pauseVisible;
            }
            private set
            {
                _pauseVisible = value;
                RaisePropertyChanged();
            }
        }

        public bool ResumeVisible
        {
            get
            {
                // Uses the same PauseHack switch as PauseVisible, so one setting gates both Pause
                // and Resume.
                return bool.Parse(ConfigurationService.LoadConfiguration("PauseHack", "true")) && _resumeVisible;
            }
            private set
            {
                _resumeVisible = value;
                RaisePropertyChanged();
            }
        }

        public bool PlusOneVisible
        {
            // Gated by the text setting PlusOneHack, which is parsed the same way as PauseHack.
            get { return bool.Parse(ConfigurationService.LoadConfiguration("PlusOneHack", "true")) && _plusOneVisible; }
            private set
            {
                _plusOneVisible = value;
                RaisePropertyChanged();
            }
        }

        public bool SkipBreakVisible
        {
            // This overload of LoadConfiguration returns a bool directly, so no parsing is
            // involved. The default true leaves the button governed by the stored flag alone.
            get { return ConfigurationService.LoadConfiguration("SkipHack", true) && _skipBreakVisible; }
            private set
            {
                _skipBreakVisible = value;
                RaisePropertyChanged();
            }
        }
        public bool InteruptionVisible
        {
            // Gated by InterruptionEnabled, which is also read as a bool with default true.
            get { return ConfigurationService.LoadConfiguration("InterruptionEnabled", true) && _interuptionVisible; }
            private set
            {
                _interuptionVisible = value;
                RaisePropertyChanged();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler UpdateCompleted;

        /// <summary>
        /// Rebuilds all display state from saved configuration in two steps. First it sets the
        /// counters and progress, then it sets the layout of buttons and indicators. The flags are
        /// read once at the start, so both steps see the same snapshot.
        /// </summary>
        public void Update()
        {
            var isRunning = ConfigurationService.LoadConfiguration("InProgress", false);
            var isPomodoroStarted = ConfigurationService.LoadConfiguration("PomodoroStarted", false);
            var isBreakStarted = ConfigurationService.LoadConfiguration("BreakStarted", false);
            var isLongBreakStarted = ConfigurationService.LoadConfiguration("LongBreakStarted", false);
            var isPaused = ConfigurationService.LoadConfiguration("PomodoroPaused", false);
            var timeToRecordSec = ConfigurationService.LoadConfiguration("prefs_TimeToRecordInSec", 0);
            var addTimeCount = ConfigurationService.LoadConfiguration("prefs_AddTimeCount", 0);
            // Saved as whole seconds. For example, 754 becomes 12 minutes 34 seconds.
            var timeLeft = TimeSpan.FromSeconds(ConfigurationService.LoadConfiguration("prefs_TimeLeftInSec", 0));


            // Progress checks running before paused. If neither flag is set, only the progress is
            // reset here, and the counters are set later in the layout step.
            if (!(isRunning || isPaused))
            {
                TimerProgress = 0;
            }
            else if (isRunning)
            {
                var shouldStopAtStr = ConfigurationService.LoadConfiguration("PomodoroShouldStopAt", string.Empty);
                // The stop time is parsed with the invariant culture. If it is missing or cannot
                // be parsed, the counters and progress keep their previous values.
                if (DateTime.TryParse(shouldStopAtStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime shouldStopAtTime))
                {
                    var timespan = shouldStopAtTime - DateTime.Now;
                    SecondCounter = timespan.Seconds.ToString("D2");
                    // Hours are folded into minutes, so 1 hour 5 minutes shows as 65. Days are
                    // ignored.
                    MinuteCounter = (timespan.Hours * 60 + timespan.Minutes).ToString();

                    var currentTimerDuration = timespan.Hours * 3600 + timespan.Minutes * 60 + timespan.Seconds;
                    float initialTimerDuration;
                    if (isBreakStarted)
                    {
                        // Each added-time count adds one full minute to the period's total, so the
                        // progress stays relative to the extended length.
                        initialTimerDuration = (SettingsService.PomodoroBreakDurationInMinutes * 60) + (addTimeCount * 60);
                    }
                    else if (isLongBreakStarted)
                    {
                        initialTimerDuration = (SettingsService.PomodoroLongBreakDurationInMinutes * 60) + (addTimeCount * 60);
                    }
                    else
                    {
                        // Example: a 25-minute work period with addTimeCount 1 gives 1500 + 60 =
                        // 1560 seconds.
                        initialTimerDuration = (SettingsService.WorkDurationInMinutes * 60) + (addTimeCount * 60);
                    }

                    // The float denominator makes this floating-point division. Example: 780
                    // seconds left of 1560 gives 50.
                    TimerProgress = currentTimerDuration / initialTimerDuration * 100f;
                }
            }
            else if (isPaused)
            {
                SecondCounter = timeLeft.Seconds.ToString("D2");
                MinuteCounter = (timeLeft.Hours * 60 + timeLeft.Minutes).ToString();
                // Uses the saved recorded total rather than the settings. Example: 600 seconds
                // left of 1500 gives 40. Because this is double division, a total of 0 gives
                // infinity or NaN instead of throwing.
                TimerProgress = (float)(timeLeft.TotalSeconds / timeToRecordSec * 100d);
            }

            // The layout step checks paused before running, while the progress step checked
            // running first. When both flags are set, the progress comes from the stop time but
            // the paused layout is shown.
            if (isPaused)
            {
                // While paused, Resume replaces Pause. A break shows the break indicator and hides
                // interruption, and work does the opposite.
                if (isBreakStarted || isLongBreakStarted)
                {
                    StartVisible = false;
                    BreakVisible = false;
                    LongBreakVisible = false;
                    PauseVisible = false;
                    ResumeVisible = true;
                    SkipBreakVisible = true;
                    StopVisible = true;
                    PlusOneVisible = true;
                    WorkIndicatorVisible = false;
                    BreakIndicatorVisible = true;
                    InteruptionVisible = false;
                    IsHelpVisible = true;
                }
                else
                {
                    StartVisible = false;
                    BreakVisible = false;
                    LongBreakVisible = false;
                    PauseVisible = false;
                    ResumeVisible = true;
                    SkipBreakVisible = true;
                    StopVisible = true;
                    PlusOneVisible = true;
                    WorkIndicatorVisible = true;
                    BreakIndicatorVisible = false;
                    InteruptionVisible = true;
                    IsHelpVisible = true;
                }
            }
            else if (isRunning)
            {
                // While running, the layout matches the paused case except that Pause is shown and
                // Resume is hidden.
                if (isBreakStarted || isLongBreakStarted)
                {
                    StartVisible = false;
                    BreakVisible = false;
                    LongBreakVisible = false;
                    PauseVisible = true;
                    ResumeVisible = false;
                    SkipBreakVisible = true;
                    StopVisible = true;
                    PlusOneVisible = true;
                    WorkIndicatorVisible = false;
                    BreakIndicatorVisible = true;
                    InteruptionVisible = false;
                    IsHelpVisible = true;
                }
                else
                {
                    StartVisible = false;
                    BreakVisible = false;
                    LongBreakVisible = false;
                    PauseVisible = true;
                    ResumeVisible = false;
                    SkipBreakVisible = true;
                    StopVisible = true;
                    PlusOneVisible = true;
                    WorkIndicatorVisible = true;
                    BreakIndicatorVisible = false;
                    InteruptionVisible = true;
                    IsHelpVisible = true;
                }
            }
            else if (isBreakStarted || isLongBreakStarted)
            {
                StartVisible = true;
                BreakVisible = false;
                LongBreakVisible = false;
                PauseVisible = false;
                ResumeVisible = false;
                SkipBreakVisible = false;
                StopVisible = true;
                PlusOneVisible = false;
                WorkIndicatorVisible = true;
                BreakIndicatorVisible = false;
                InteruptionVisible = false;
                IsHelpVisible = true;
                MinuteCounter = SettingsService.LoadCurrentSetting("PomodoroDuration", "25");
                SecondCounter = "00";
                TimerProgress = 0;
            }
            else if (isPomodoroStarted)
            {
                var numberOfPomodoro = ConfigurationService.LoadConfiguration("CurrentNumberOfPomodoro", "0");
                // Compares the two values as text, so they must match exactly. For example, "04"
                // does not equal "4". A match offers the long break, and any other value offers
                // the short break.
                if (numberOfPomodoro == SettingsService.LoadCurrentSetting("NumberOfPomodoroBeforeLongBreak", "4"))
                {
                    StartVisible = false;
                    BreakVisible = false;
                    LongBreakVisible = true;
                    PauseVisible = false;
                    ResumeVisible = false;
                    SkipBreakVisible = true;
                    StopVisible = true;
                    PlusOneVisible = false;
                    WorkIndicatorVisible = false;
                    BreakIndicatorVisible = true;
                    InteruptionVisible = false;
                    IsHelpVisible = true;

                    // Shows the configured long break length, default 20, with the progress at 0
                    // until the break starts.
                    MinuteCounter = SettingsService.LoadCurrentSetting("LongBreakDuration", "20");
                    SecondCounter = "00";
                    TimerProgress = 0;
                }
                else
                {
                    StartVisible = false;
                    BreakVisible = true;
                    LongBreakVisible = false;
                    PauseVisible = false;
                    ResumeVisible = false;
                    SkipBreakVisible = true;
                    StopVisible = true;
                    PlusOneVisible = false;
                    WorkIndicatorVisible = false;
                    BreakIndicatorVisible = true;
                    InteruptionVisible = false;
                    IsHelpVisible = true;
                    // Shows the configured short break length, default 5.
                    MinuteCounter = SettingsService.LoadCurrentSetting("BreakDuration", "5");
                    SecondCounter = "00";
                    TimerProgress = 0;
                }
            }
            else
            {
                // Fully idle: Start and Break are offered, with the work duration shown.
                StartVisible = true;
                BreakVisible = true;
                LongBreakVisible = false;
                PauseVisible = false;
                ResumeVisible = false;
                SkipBreakVisible = false;
                StopVisible = false;
                PlusOneVisible = false;
                WorkIndicatorVisible = true;
                BreakIndicatorVisible = false;
                InteruptionVisible = false;
                IsHelpVisible = true;

                MinuteCounter = SettingsService.LoadCurrentSetting("PomodoroDuration", "25");
                SecondCounter = "00";
                TimerProgress = 0;
            }

            // Hides the ad only while a work period is running. It is shown when nothing runs and
            // during any break, whether the break is running or paused.
            ShowAd = !isRunning || isBreakStarted || isLongBreakStarted;
        }


        /// <summary>
        /// Passes the id straight to TaskSwitchService and changes no display state here.
        /// </summary>
        public void SwitchTask(string taskId)
        {
            TaskSwitchService.SwitchTask(taskId);
        }

        /// <summary>
        /// Backing fields. The pause, resume, plus-one, skip and interruption fields hold only what
        /// Update last set, and their getters combine these with the configuration switches.
        /// </summary>
        private string _minuteCounter;
        private string _secondCounter;
        private bool _startVisible;
        private bool _stopVisible;
        private bool _breakVisible;
        private bool _longbreakVisible;
        private bool _skipBreakVisible;
        private bool _pauseVisible;
        private bool _resumeVisible;
        private float _timerProgress;
        private bool _showAd;
        private bool _plusOneVisible;
        private bool _breakIndicatorVisible;
        private bool _workIndicatorVisible;
        private bool _interuptionVisible;
        private bool isHelpVisible;

        /// <summary>
        /// CallerMemberName fills in the calling property's name. The null-conditional call means
        /// nothing happens when there are no subscribers.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
