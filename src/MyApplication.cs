/*
 * Fills the static ServicesRepository with one instance of each service when the Android
 * application object is created. The localization and shared-preferences configuration services
 * get the application context, and the statistic, category and task managers share one persistence
 * service.
 */
using System;
using Android.App;
using Android.Runtime;
using Shared.PomodoroTimer;
using Shared.PomodoroTimer.Interfaces;
using Shared.PomodoroTimer.Services;
using Droid.PomodoroTimer.Services;

namespace Droid.PomodoroTimer
{
    [Application]
    public class MyApplication: Application
    {
        /// <summary>
        /// Xamarin.Android needs this handle-and-ownership constructor to create the managed
        /// wrapper for the Java application object.
        /// </summary>
        public MyApplication(IntPtr handle, JniHandleOwnership ownerShip)
            : base (handle, ownerShip)
        {
        }

        public override void OnCreate()
        {
            ServicesRepository.LocalizationService = new LocalizationService(Android.App.Application.Context);
            ServicesRepository.ConfigurationService = new SharedPreferencesService(Android.App.Application.Context);
            ServicesRepository.AnalyticsService = new AnalyticsService();
            // Keep this assignment above the next three lines, because each of them reads the
            // PersistenceService property at the moment it runs and passes that instance on.
            ServicesRepository.PersistenceService = new PersistenceService();
            ServicesRepository.StatisticService = new StatisticService(ServicesRepository.PersistenceService);
            ServicesRepository.CategoryManager = new CategoryManager(ServicesRepository.PersistenceService);
            ServicesRepository.TaskManager = new TaskManager(ServicesRepository.PersistenceService);
            ServicesRepository.InteruptionService = new InteruptionService();
            ServicesRepository.PurchaseService = new PurchaseService();
            ServicesRepository.NotificationService = new NotificationService();
            ServicesRepository.VibrationService = new VibrationService();
            ServicesRepository.SoundPlayer = new SoundPlayer();
            ServicesRepository.WorkFlowController = new AndroidBrainFocusWorkflowController();
            ServicesRepository.SessionStateService = new SessionStateService();
            ServicesRepository.LogService = new LogService();

            base.OnCreate();
        }
    }
}
