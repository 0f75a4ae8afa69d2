/*
 * Builds one Autofac container the first time Container is read. Each registration is a lambda
 * that reads a ServicesRepository property.
 */
using System;
using Autofac;
using Shared.PomodoroTimer;

namespace Droid.PomodoroTimer.Services
{
    /// <summary>
    /// Resolves the instances ServicesRepository holds at the moment of each call.
    /// </summary>
    public static class IoCService
    {
        /// <summary>
        /// Lazy runs Build only once; by default, concurrent first reads wait for that single
        /// build.
        /// </summary>
        private static readonly Lazy<IContainer> container = new Lazy<IContainer>(Build);

        public static IContainer Container
        {
            get { return container.Value; }
        }

        private static IContainer Build()
        {
            var builder = new ContainerBuilder();
            builder.Register(c => ServicesRepository.CategoryManager);
            builder.Register(c => ServicesRepository.TaskManager);
            builder.Register(c => ServicesRepository.StatisticService);
            // The cast sets the registered service type to AnalyticsService, so Resolve calls must
            // ask for that type.
            builder.Register(c => (AnalyticsService)ServicesRepository.AnalyticsService);
            builder.Register(c => ServicesRepository.PurchaseService);
            return builder.Build();
        }
    }
}
