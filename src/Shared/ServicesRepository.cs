/*
 * Static registry of the app's service instances, reached by static code such as SettingsService
 * and the widgets without passing references around. Every property starts null and has a public
 * setter, so startup code must assign them before use. SettingsService reads TaskManager and the
 * widgets read ConfigurationService, and an unassigned one there throws NullReferenceException.
 */
using Droid.PomodoroTimer.Services;
using Shared.PomodoroTimer.Interfaces;
using Shared.PomodoroTimer.Services;

namespace Shared.PomodoroTimer
{
    public static class ServicesRepository
    {
        public static LocalizationService LocalizationService { get; set; }
        public static IConfigurationService ConfigurationService { get; set; }
        public static IAnalyticsService AnalyticsService { get; set; }
        public static PersistenceService PersistenceService { get; set; }
        public static StatisticService StatisticService { get; set; }
        public static CategoryManager CategoryManager { get; set; }
        public static TaskManager TaskManager { get; set; }
        public static InteruptionService InteruptionService { get; set; }
        public static PurchaseService PurchaseService { get; set; }
        public static NotificationService NotificationService { get; set; }
        public static VibrationService VibrationService { get; set; }
        public static SoundPlayer SoundPlayer { get; set; }
        public static AndroidBrainFocusWorkflowController WorkFlowController { get; set; }
        public static SessionStateService SessionStateService { get; set; }
        public static LogService LogService { get; set; }
    }
}
