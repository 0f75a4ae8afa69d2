/*
 * Keeps the category list in memory, loaded once from PersistenceService at construction, and
 * writes the whole list back after each change through this class. Callers edit Category objects
 * from RetrieveCategories or GetCategory directly and then call CategoryChanged to save and notify
 * listeners. Deleting a category also clears its ID from tasks, using the TaskManager resolved
 * from the IoC container.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autofac;
using Android.App;
using Droid.PomodoroTimer.Services;
using System.Collections.ObjectModel;

namespace Droid.PomodoroTimer.Services
{
    public class CategoryManager
    {
        private PersistenceService persistenceService;
        private Collection<Category> categories;
        public event EventHandler CategoriesChanged;

        public CategoryManager(PersistenceService persistenceService)
        {
            this.persistenceService = persistenceService;
            // The same collection instance is handed out by RetrieveCategories, so callers see and
            // change the live list.
            this.categories = this.persistenceService.LoadCategories();
        }

        public Collection<Category> RetrieveCategories()
        {
            return this.categories;
        }

        public void AddCategory(string name)
        {
            this.categories.Add(new Category { Name = name, Id = Guid.NewGuid().ToString() });
            this.persistenceService.SaveCategories(this.categories);
        }

        public Category RetrieveCategory(string id)
        {
            return this.categories.FirstOrDefault(i => i.Id == id);
        }

        public void CategoryChanged()
        {
            this.persistenceService.SaveCategories(this.categories);
            if (CategoriesChanged != null)
            {
                CategoriesChanged(this, new EventArgs());
            }
        }

        public void Remove(Category category)
        {
            this.categories.Remove(category);
            this.persistenceService.SaveCategories(this.categories);
        }

        internal void DeleteCategory(string id)
        {
            // An unknown ID gives FirstOrDefault null; removing null finds nothing, and the tasks
            // are still scanned and the categories saved.
            this.categories.Remove(this.categories.FirstOrDefault(t => t.Id == id));
            var taskManager = IoCService.Container.Resolve<TaskManager>();
            // RetrieveTasks yields only active tasks, so archived tasks keep the deleted
            // category's ID.
            foreach (var task in taskManager.RetrieveTasks())
            {
                if (task.CategoryId == id)
                {
                    task.CategoryId = null;
                }
                // Sits inside the loop, so tasks are saved and TasksChanged raised once per active
                // task, whether or not that task referenced the category.
                taskManager.TaskChanged();
            }
            this.persistenceService.SaveCategories(this.categories);
        }

        internal void RenameCategory(string id, string name)
        {
            // Throws NullReferenceException for an unknown ID, before anything is saved.
            this.GetCategory(id).Name = name;
            this.persistenceService.SaveCategories(this.categories);
        }

        internal List<string> GetCategoryNames()
        {
            return new List<string>(this.categories.Select(c => c.Name));
        }

        internal string GetCategoryId(int position)
        {
            // Positions follow list order, the same order GetCategoryNames returns, so a picker
            // index maps straight to an ID.
            return this.categories[position].Id;
        }

        internal int IndexOf(string categoryId)
        {
            // Returns -1 when the ID is unknown, because IndexOf(null) finds no entry.
            return this.categories.IndexOf(this.GetCategory(categoryId));
        }

        internal Category GetCategory(string categoryId)
        {
            return this.categories.FirstOrDefault(c => c.Id == categoryId);
        }
    }
}
