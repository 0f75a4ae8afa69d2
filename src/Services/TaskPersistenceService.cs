using Autofac;
using Newtonsoft.Json;
using PCLStorage;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Droid.PomodoroTimer.Services
{
	public class TaskPersistenceService
    {
		private object LockFile = new object();

		public Collection<Task> LoadItems()
		{
			try
			{
				// Blocks on the async check; a missing file yields an empty collection rather than
				// an error.
				if (FileSystem.Current.LocalStorage.CheckExistsAsync("tasks").Result == ExistenceCheckResult.NotFound)
				{
					return new Collection<Task>();
				}

				lock (LockFile)
				{
					IFile taskFile = FileSystem.Current.LocalStorage.GetFileAsync("tasks").Result;

					if (taskFile != null)
					{
						return JsonConvert.DeserializeObject<Collection<Task>>(taskFile.ReadAllTextAsync().Result);
					}
				}
			}
			catch (Exception e)
			{
				// Any read or parse failure is reported and falls through to an empty collection,
				// so callers never see an exception.
				IoCService.Container.Resolve<AnalyticsService>().TrackException("TaskPersistenceService_LoadItems: " + e.ToString());
			}

			return new Collection<Task>();
		}

		public void SaveTasks(Collection<Task> tasks)
		{
			try
			{
				// Serializes a copy of the list outside the lock, so the file lock is held only
				// for the write.
				string output = JsonConvert.SerializeObject(new Collection<Task>(tasks.ToArray()));

				lock (LockFile)
				{
					// ReplaceExisting overwrites the whole file each save.
					IFile taskFile = FileSystem.Current.LocalStorage.CreateFileAsync("tasks",
						CreationCollisionOption.ReplaceExisting).Result;

					taskFile.WriteAllTextAsync(output).Wait();
				}
			}
			catch (Exception e)
			{
				IoCService.Container.Resolve<AnalyticsService>().TrackException("TaskPersistenceService_SaveItems: " + e.ToString());
			}
		}
	}
}
