/*
 * Loads every task once at construction and splits them by the Archived flag into an active list
 * and an archived list, which together form the stored set. Each change edits one or both
 * in-memory lists, then SaveTask writes their concatenation back through PersistenceService.
 * TaskChanged serves callers who edited a Task object directly: it saves and raises TasksChanged,
 * which the other mutators here do not raise. Lookups by ID search active tasks before archived
 * ones.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Android.App;

namespace Droid.PomodoroTimer.Services
{
    public class TaskManager
    {
        private PersistenceService taskPersistenceService;
        private Collection<Task> activeTasks;
        private Collection<Task> archivedTasks;
        public event EventHandler TasksChanged;

        public TaskManager(PersistenceService taskPersistenceService)
        {
            this.taskPersistenceService = taskPersistenceService;
            var allTasks = this.taskPersistenceService.LoadTasks();
            this.activeTasks = new Collection<Task>(allTasks.Where(t => t.Archived != true).ToList());
            this.archivedTasks = new Collection<Task>(allTasks.Where(t => t.Archived == true).ToList());
        }

        public Collection<Task> RetrieveTasks()
        {
            // Same live collection as RetrieveActiveTasks; changes made through it are written by
            // the next SaveTask.
            return activeTasks;
        }

        public Collection<Task> RetrieveActiveTasks()
        {
            return this.activeTasks;
        }

        public Collection<Task> RetrieveArchivedTasks()
        {
            return this.archivedTasks;
        }

        public void AddTask(string name)
        {
            this.activeTasks.Add(new Task{Name = name, Id =Guid.NewGuid().ToString()});
            this.SaveTask();
        }

        public Task GetTask(string id)
        {
            // Same lookup as RetrieveTask; returns null when neither list holds the ID.
            var result = activeTasks.FirstOrDefault( i=> i.Id == id);
            if (result == null)
            {
                result = archivedTasks.FirstOrDefault(i => i.Id == id);
            }
            return result;
        }

        public void TaskChanged()
        {
            this.SaveTask();
            if (TasksChanged != null)
            {
                TasksChanged(this, new EventArgs());
            }
        }

        public void Remove(Task task)
        {
            this.activeTasks.Remove(task);
            // Removes from both lists, so the caller need not know the task's archive state; a
            // null or unknown task removes nothing but still saves.
            this.archivedTasks.Remove(task);
            this.SaveTask();
        }

        public Task RetrieveCurrentTask()
        {
            var currentTaskId = SharedPreferencesService.LoadPreference(Application.Context, "CurrentTaskId", null);
            // Only active tasks match, so an archived or deleted current task gives null.
            return this.activeTasks.FirstOrDefault(t => t.Id == currentTaskId);
        }

        public Task RetrieveTask(string id)
        {
            var task = activeTasks.FirstOrDefault(i => i.Id == id);
            if (task == null)
            {
                task = archivedTasks.FirstOrDefault(i => i.Id == id);
            }
            return task;
        }

        internal void DeleteTask(string id)
        {
            this.Remove(this.RetrieveTask(id));
        }

        internal void RenameTask(string taskId, string name)
        {
            // An unknown ID makes RetrieveTask return null and this assignment throw before
            // saving.
            this.RetrieveTask(taskId).Name = name;
            this.SaveTask();
        }

        /// <summary>
        /// If the ID is not an active task, the Archived assignment throws before either list
        /// changes.
        /// </summary>
        internal void ArchiveTask(string taskId)
        {
            var taskToArchive = this.activeTasks.FirstOrDefault(t => t.Id == taskId);
            taskToArchive.Archived = true;
            this.activeTasks.Remove(taskToArchive);
            this.archivedTasks.Add(taskToArchive);
            this.SaveTask();
        }

        internal void RestoreTask(string taskId)
        {
            var taskToRestore = this.archivedTasks.FirstOrDefault(t => t.Id == taskId);
            // As with ArchiveTask, an ID not in the archived list throws here before either list
            // changes.
            taskToRestore.Archived = false;
            this.activeTasks.Add(taskToRestore);
            this.archivedTasks.Remove(taskToRestore);
            this.SaveTask();
        }

        internal void UpdateCategory(string taskId, string categoryId)
        {
            var task = this.RetrieveTask(taskId);
            // Throws NullReferenceException for an unknown task ID; a null categoryId leaves the
            // task uncategorized.
            task.CategoryId = categoryId;
            this.SaveTask();
        }

        private void SaveTask()
        {
            // Active tasks are written first, so archiving or restoring a task moves it within the
            // stored order.
            var allTask = activeTasks.Concat(archivedTasks).ToArray();
            this.taskPersistenceService.SaveTasks(new Collection<Task>(allTask));
        }
    }
}
