/*
 * Drives the timer screen. Buttons send actions to PomodoroTimerService as started-service
 * intents, while the activity also binds to that same service to receive its events. Every refresh
 * runs through Update: it asks the view model for fresh values, then copies the counters, progress
 * and visibilities onto the views. Service events only reach the activity after OnServiceConnected
 * runs, and each one schedules Update on the UI thread. OnDestroy removes those handlers before
 * unbinding.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Droid.PomodoroTimer.Services;
using Droid.PomodoroTimer.ViewModel;
using Shared.PomodoroTimer;

namespace Droid.PomodoroTimer
{
	/// <summary>
	/// The timer screen: counters, progress and the buttons the view model shows.
	/// </summary>
	[Activity(MainLauncher = true)]
	public class MainActivity2 : BaseActivity, IServiceConnection
	{
		MainActivityViewModel viewModel;
		PomodoroTimerService timerService;
		TextView minutesTextView;
		TextView secondsTextView;
		TextView workIndicatorTextView, breakIndicatorTextView;
		ProgressBar timerProgressBar;
		Button startButton, breakButton, longBreakButton, stopButton, pauseButton, resumeButton, skipButton, plusOneButton, interruptionButton;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.MainLayout);

			SetTitle(Resource.String.app_name);

			cl.TrackScreen("Main");

			// Created before any button is wired, because clicks and Update both read it.
			viewModel = new MainActivityViewModel();

			minutesTextView = FindViewById<TextView>(Resource.Id.minutesTextView);
			secondsTextView = FindViewById<TextView>(Resource.Id.secondsTextView);
			timerProgressBar = FindViewById<ProgressBar>(Resource.Id.timerProgressBar);
			workIndicatorTextView = FindViewById<TextView>(Resource.Id.workIndicatorTextView);
			breakIndicatorTextView = FindViewById<TextView>(Resource.Id.breakIndicatorTextView);

			startButton = TimerButton(Resource.Id.startButton, PomodoroTimerService.PomodoroAction);
			breakButton = TimerButton(Resource.Id.breakButton, PomodoroTimerService.BreakAction);
			longBreakButton = TimerButton(Resource.Id.longBreakButton, PomodoroTimerService.LongBreakAction);
			stopButton = TimerButton(Resource.Id.stopButton, PomodoroTimerService.StopAction);
			pauseButton = TimerButton(Resource.Id.pauseButton, PomodoroTimerService.PauseAction);
			resumeButton = TimerButton(Resource.Id.resumeButton, PomodoroTimerService.ResumeAction);
			skipButton = TimerButton(Resource.Id.skipButton, PomodoroTimerService.SkipAction);
			plusOneButton = TimerButton(Resource.Id.plusOneButton, PomodoroTimerService.PlusOneAction);

			interruptionButton = FindViewById<Button>(Resource.Id.interruptionButton);
			// This button calls the interruption service directly rather than sending an intent.
			interruptionButton.Click += (s, e) => ServicesRepository.InteruptionService.ToggleInteruption();

			// AutoCreate creates the service if it is not running. The event handlers are attached
			// only once OnServiceConnected is called.
			BindService(new Intent(this, typeof(PomodoroTimerService)), this, Bind.AutoCreate);
		}

		/// <summary>
		/// Each tap sends the action as the Action extra through StartService and then refreshes at
		/// once, without waiting for a service event.
		/// </summary>
		Button TimerButton(int id, string action)
		{
			var button = FindViewById<Button>(id);
			button.Click += (s, e) =>
			{
				var intent = new Intent(this, typeof(PomodoroTimerService));
				intent.PutExtra("Action", action);
				StartService(intent);
				Update();
			};
			return button;
		}

		protected override void OnResume()
		{
			base.OnResume();

			// Refreshes on every return to the screen, so the views are current even if no event
			// arrived.
			Update();
		}

		void Update()
		{
			viewModel.Update();

			minutesTextView.Text = viewModel.MinuteCounter;
			secondsTextView.Text = viewModel.SecondCounter;
			// The progress value is truncated: 42.9 is shown as 42.
			timerProgressBar.Progress = (int)viewModel.TimerProgress;

			Show(startButton, viewModel.StartVisible);
			Show(breakButton, viewModel.BreakVisible);
			Show(longBreakButton, viewModel.LongBreakVisible);
			Show(stopButton, viewModel.StopVisible);
			Show(pauseButton, viewModel.PauseVisible);
			Show(resumeButton, viewModel.ResumeVisible);
			Show(skipButton, viewModel.SkipBreakVisible);
			Show(plusOneButton, viewModel.PlusOneVisible);
			Show(interruptionButton, viewModel.InteruptionVisible);
			Show(workIndicatorTextView, viewModel.WorkIndicatorVisible);
			Show(breakIndicatorTextView, viewModel.BreakIndicatorVisible);
		}

		static void Show(View view, bool visible)
		{
			// Gone rather than Invisible, so hidden buttons take no layout space.
			view.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
		}

		public void OnServiceConnected(ComponentName name, IBinder service)
		{
			// The binder must be PomodoroTimerServiceBinder for this cast. StatusChanged and
			// Completed share one handler.
			timerService = ((PomodoroTimerServiceBinder)service).GetPomodoroTimerService();
			timerService.StatusChanged += OnTimerChanged;
			timerService.SecondPassed += OnSecondPassed;
			timerService.Completed += OnTimerChanged;
			timerService.Stopped += OnStopped;
		}

		/// <summary>
		/// A subscriber to Stopped stops the timer itself (a sent STOP raises no StatusChanged).
		/// </summary>
		void OnStopped(object sender, EventArgs e)
		{
			timerService.Stop();
			RunOnUiThread(Update);
		}

		void OnTimerChanged(object sender, EventArgs e)
		{
			// Service events are moved onto the UI thread before any view is touched.
			RunOnUiThread(Update);
		}

		void OnSecondPassed(object sender, TimeSpan e)
		{
			RunOnUiThread(Update);
		}

		protected override void OnDestroy()
		{
			// timerService is still null if the connection never completed. Removing the handlers
			// stops the service from holding on to this destroyed activity.
			if (timerService != null)
			{
				timerService.StatusChanged -= OnTimerChanged;
				timerService.SecondPassed -= OnSecondPassed;
				timerService.Completed -= OnTimerChanged;
				timerService.Stopped -= OnStopped;
			}
			UnbindService(this);
			base.OnDestroy();
		}

		public void OnServiceDisconnected(ComponentName name)
		{
		}
	}
}
