/*
 * Exercises the categories screen and the data behind it. Category and task managers are resolved
 * from the IoC container and filled directly, then CategoriesActivity is driven through its
 * dialogs and recycler rows. Assertions compare two views of the same list: Rows, read from the
 * on-screen name labels, and Names, read back from CategoryManager; Restart checks that both
 * survive a relaunch. Dialog always means the dialog currently open on Device, so Press and Enter
 * act on whichever prompt the previous step raised. Later tests show that a category's settings
 * and statistics flow into the timer and the details screen.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Preferences;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Autofac;
using Droid.PomodoroTimer.Services;
using Shared.PomodoroTimer;
using Xunit;

namespace Droid.PomodoroTimer.Tests
{
    public class CategoriesTests : AppTest
    {
        static AlertDialog Dialog => (AlertDialog)Device.OpenDialog;

        static CategoryManager Categories => IoCService.Container.Resolve<CategoryManager>();

        /// <summary>
        /// Uses the application context rather than Screen, so it works before any activity is
        /// shown; the CategoryId extra is added even when it is null.
        /// </summary>
        static void Open(System.Type type, string categoryId = null)
        {
            lock (Device.UiLock)
            {
                Application.Context.StartActivity(new Intent(Application.Context, type).PutExtra("CategoryId", categoryId));
            }
        }

        // Opens the categories screen with the first-visit message already dismissed.
        static void OpenCategories(params string[] names)
        {
            // Categories are created through the manager before the screen opens, so they are
            // already listed when it first draws.
            foreach (var name in names)
            {
                Categories.AddCategory(name);
            }
            Open(typeof(CategoriesActivity));
            // The first-visit message appears only once, so the dismissal is conditional and later
            // calls find no dialog.
            if (Dialog != null)
            {
                Press(true);
            }
        }

        static void Press(bool ok)
        {
            lock (Device.UiLock)
            {
                Dialog.Press(ok);
            }
        }

        static void Enter(string text)
        {
            // The field is either the dialog's content view itself or the first child of a
            // container around it, as in the rename prompt.
            var field = Dialog.ContentView as EditText ?? (EditText)((ViewGroup)Dialog.ContentView).GetChildAt(0);
            field.Text = text;
            Press(true);
        }

        static void TapRow(int row, string id)
        {
            lock (Device.UiLock)
            {
                Find<RecyclerView>("categoriesRecyclerView").Rows[row].ItemView.FindViewById<View>(Device.Id(id)).PerformClick();
            }
        }

        /// <summary>
        /// Names are read in adapter row order, which the drag test relies on.
        /// </summary>
        static string[] Rows => Find<RecyclerView>("categoriesRecyclerView").Rows
            .Select(r => r.ItemView.FindViewById<TextView>(Device.Id("categoryNameTextView")).Text).ToArray();

        static string[] Names => Categories.RetrieveCategories().Select(c => c.Name).ToArray();

        static Task AddTask(string name, string categoryId)
        {
            // AddTask gives no id back, so the new task is taken as the last one retrieved;
            // TaskChanged is then called after the category is set on that object.
            var tasks = IoCService.Container.Resolve<TaskManager>();
            tasks.AddTask(name);
            var task = tasks.RetrieveTasks().Last();
            task.CategoryId = categoryId;
            tasks.TaskChanged();
            return task;
        }

        [Fact]
        public void InfoMessageShownOnFirstVisitOnly()
        {
            Open(typeof(CategoriesActivity));
            Assert.Equal("Tap a category to see its statistics. Drag a category to reorder the list.", Dialog.Message);
            Press(true);
            // The message must not come back on a second visit nor after Restart, so having shown
            // it is remembered in persisted state.
            Device.Back();
            Open(typeof(CategoriesActivity));
            Assert.Null(Dialog);
            Restart();
            Open(typeof(CategoriesActivity));
            Assert.Null(Dialog);
        }

        [Fact]
        public void AddListsSavesAndOffersDonation()
        {
            OpenCategories();
            Tap("addCategoryButton");
            Enter("Work");
            Assert.Equal(new[] { "Work" }, Rows);
            // Adding a category leaves a follow-up dialog whose positive button leads to
            // DonateActivity.
            Assert.Equal("Donate", Dialog.PositiveText);
            Press(true);
            Assert.IsType<DonateActivity>(Screen);
            Restart();
            Assert.Equal(new[] { "Work" }, Names);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FourthCategoryNeedsDonation(bool donated)
        {
            // Three categories is the free limit. Without a purchase, the add button shows a
            // refusal whose OK opens DonateActivity, and nothing is added. With the donation
            // recorded, the fourth is added and no follow-up dialog appears.
            OpenCategories("A", "B", "C");
            if (donated)
            {
                Billing.Store.MarkPurchased("donation");
            }
            Tap("addCategoryButton");
            if (!donated)
            {
                Assert.Equal("Without a donation you can create up to three categories.", Dialog.Message);
                Press(true);
                Assert.IsType<DonateActivity>(Screen);
                Assert.Equal(3, Names.Length);
                return;
            }
            Enter("D");
            Assert.Null(Dialog);
            Assert.Equal(new[] { "A", "B", "C", "D" }, Rows);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EmptyNameIsRefused(bool adding)
        {
            OpenCategories("A");
            if (adding)
            {
                Tap("addCategoryButton");
            }
            else
            {
                TapRow(0, "categoryRenameButton");
            }
            // An empty name keeps a warning dialog open and changes neither the stored list nor
            // the rows, for add and rename alike.
            Enter("");
            Assert.Equal("Please enter a category name.", Dialog.Message);
            Assert.Equal(new[] { "A" }, Names);
            Assert.Equal(new[] { "A" }, Rows);
        }

        [Fact]
        public void RenameStartsFromOldName()
        {
            OpenCategories("A", "B");
            TapRow(1, "categoryRenameButton");
            Assert.Equal("B", ((EditText)((ViewGroup)Dialog.ContentView).GetChildAt(0)).Text);
            Enter("Books");
            Assert.Equal(new[] { "A", "Books" }, Rows);
            Restart();
            Assert.Equal(new[] { "A", "Books" }, Names);
        }

        [Fact]
        public void DeleteAfterConfirmationClearsActiveTasks()
        {
            OpenCategories("A", "B");
            var a = Categories.RetrieveCategories()[0].Id;
            var b = Categories.RetrieveCategories()[1].Id;
            var inA = AddTask("x", a);
            var inB = AddTask("y", b);
            // Cancelling the confirmation keeps both rows; confirming removes A and clears the
            // category only on A's task, leaving B's task untouched.
            TapRow(0, "categoryDeleteButton");
            Press(false);
            Assert.Equal(new[] { "A", "B" }, Rows);
            TapRow(0, "categoryDeleteButton");
            Press(true);
            Assert.Equal(new[] { "B" }, Rows);
            Assert.Null(inA.CategoryId);
            Assert.Equal(b, inB.CategoryId);
        }

        [Fact]
        public void DragReordersAndOrderSurvivesRestart()
        {
            OpenCategories("A", "B", "C");
            // Dragging row 2 to position 0 turns A, B, C into C, A, B, and a fresh screen after
            // Restart shows the same order, so it is stored.
            Find<RecyclerView>("categoriesRecyclerView").Drag(2, 0);
            Assert.Equal(new[] { "C", "A", "B" }, Rows);
            Restart();
            OpenCategories();
            Assert.Equal(new[] { "C", "A", "B" }, Rows);
        }

        [Fact]
        public void DetailsShowCategorySessions()
        {
            OpenCategories("Other", "Work");
            var work = Categories.RetrieveCategories()[1].Id;
            // Two 1500 s pomodoros go to Work and one to Other, so Work totals 2 × 25 = 50 min.
            // Today is the first of seven day lines. The average 2/7 ≈ 0.29 shows as 0.3, and 50/7
            // ≈ 7.1 min shows as 7.
            foreach (var category in new[] { work, work, Categories.RetrieveCategories()[0].Id })
            {
                TaskSwitchService.SwitchTask(AddTask("t", category).Id);
                ServicesRepository.StatisticService.RecordPomodoro(1500, true, 0);
            }
            OpenCategories();
            TapRow(1, "categoryNameTextView");
            Assert.IsType<CategoryDetailsActivity>(Screen);
            Assert.Equal("Work", Find<TextView>("nameTextView").Text);
            Assert.Equal("All time: 2 pomodoros, 50min, 0 breaks", Find<TextView>("totalTextView").Text);
            var days = Find<TextView>("daysTextView").Text.Split('\n');
            Assert.Equal(7, days.Length);
            Assert.EndsWith(": 2, 50min", days[0]);
            Assert.EndsWith(": 0, 0min", days[6]);
            Assert.Equal("Average: 0.3 pomodoros, 7min", Find<TextView>("averageTextView").Text);
        }

        [Fact]
        public void CategorySettingsDriveItsCurrentTask()
        {
            OpenCategories("Work");
            TaskSwitchService.SwitchTask(AddTask("t", Categories.RetrieveCategories()[0].Id).Id);
            // The category's PomodoroDuration of 1 must win over the global value of 10 for its
            // current task. The global setting stores 10 and the current setting resolves to 1, so
            // a pomodoro started afterwards runs at most one minute.
            TapRow(0, "categorySettingsButton");
            ((PreferenceActivity)Screen).FindPreference("PomodoroDuration").PerformClick();
            Enter("1");
            Open(typeof(SettingsActivity));
            ((PreferenceActivity)Screen).FindPreference("PomodoroDuration").PerformClick();
            Enter("10");
            Assert.Equal("10", SettingsService.LoadGlobalSetting(Application.Context, "PomodoroDuration", "25"));
            Assert.Equal("1", SettingsService.LoadCurrentSetting("PomodoroDuration", "25"));
            Send(PomodoroTimerService.PomodoroAction);
            Assert.True(Timer.Counter.TotalMinutes <= 1);
        }

        [Fact]
        public void HomeClosesScreen()
        {
            OpenCategories();
            lock (Device.UiLock)
            {
                // Home must bring MainActivity2 back as the current screen.
                Screen.OnOptionsItemSelected(new MenuItem(Android.Resource.Id.Home));
            }
            Assert.IsType<MainActivity2>(Screen);
        }

        [Fact]
        public void StoredDataSurvivesRestart()
        {
            // Category, current task and a statistic record are written without opening any screen
            // and read back after Restart; 600 and 30 in the record come straight from the
            // RecordPomodoro arguments.
            Categories.AddCategory("Work");
            var task = AddTask("t", Categories.RetrieveCategories()[0].Id);
            TaskSwitchService.SwitchTask(task.Id);
            ServicesRepository.StatisticService.RecordPomodoro(600, true, 30);
            Restart();
            Assert.Equal(new[] { "Work" }, Names);
            Assert.Equal(Categories.RetrieveCategories()[0].Id, ServicesRepository.TaskManager.RetrieveCurrentTask().CategoryId);
            var record = ServicesRepository.StatisticService.GetAllStatistics().Single();
            Assert.Equal((task.Id, 600, 30), (record.TaskId, record.NumberOfSeconds, record.InteruptionTime));
        }
    }
}
