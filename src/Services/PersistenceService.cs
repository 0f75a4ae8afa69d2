/*
 * Stores tasks, categories and statistics as JSON in the app's local storage, one named file per
 * kind. The public pairs hand off to generic Load and Save, whose file access shares this
 * instance's lock object. Errors are reported to the analytics service instead of thrown, and a
 * missing or failed load gives an empty collection.
 */
using Autofac;
using Newtonsoft.Json;
using PCLStorage;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Droid.PomodoroTimer.Services
{
	public class PersistenceService
    {
		private object LockFile = new object();

		public Collection<Task> LoadTasks()
		{
			return this.Load<Task>("tasks");
		}

		public void SaveTasks(Collection<Task> tasks)
		{
			this.Save("tasks", tasks);
		}

		public Collection<Category> LoadCategories()
		{
			return this.Load<Category>("categories");
		}

		public void SaveCategories(Collection<Category> categories)
		{
			this.Save("categories", categories);
		}

		public Collection<StatisticRecord> LoadStatistics()
		{
			return this.Load<StatisticRecord>("statistics");
		}

		public void SaveStatistics(Collection<StatisticRecord> statistics)
		{
			this.Save("statistics", statistics);
		}

		private Collection<T> Load<T>(string fileName)
		{
			try
			{
				// The async storage calls are blocked on with Result, and a missing file returns
				// early without taking the lock.
				if (FileSystem.Current.LocalStorage.CheckExistsAsync(fileName).Result == ExistenceCheckResult.NotFound)
				{
					return new Collection<T>();
				}

				lock (LockFile)
				{
					IFile file = FileSystem.Current.LocalStorage.GetFileAsync(fileName).Result;

					if (file != null)
					{
						return JsonConvert.DeserializeObject<Collection<T>>(file.ReadAllTextAsync().Result);
					}
				}
			}
			catch (Exception e)
			{
				// Because the exception is swallowed here, an unreadable file falls through to the
				// empty collection below.
				IoCService.Container.Resolve<AnalyticsService>().TrackException("PersistenceService_Load(" + fileName + "): " + e.ToString());
			}

			return new Collection<T>();
		}

		private void Save<T>(string fileName, Collection<T> items)
		{
			try
			{
				// The JSON is built before taking the lock, so the lock covers only replacing and
				// writing the file.
				string output = JsonConvert.SerializeObject(new Collection<T>(items.ToArray()));

				lock (LockFile)
				{
					IFile file = FileSystem.Current.LocalStorage.CreateFileAsync(fileName,
						CreationCollisionOption.ReplaceExisting).Result;

					file.WriteAllTextAsync(output).Wait();
				}
			}
			catch (Exception e)
			{
				IoCService.Container.Resolve<AnalyticsService>().TrackException("PersistenceService_Save(" + fileName + "): " + e.ToString());
			}
		}
	}
}
