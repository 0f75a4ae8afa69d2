/*
 * Manages the user's categories. A RecyclerView driven by CategoryAdapter lists them, and the
 * adapter's events open the details or settings screen, confirm deletion, rename through a text
 * dialog, or report a reorder to CategoryManager. Every change made here is followed by
 * UpdateCategories, which reloads the whole list from CategoryManager, and OnResume does the same
 * so that edits made on other screens appear on return. Adding goes through a floating button
 * whose dialog blocks users who have not donated once they have three or more categories, offering
 * the donate screen instead.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Support.Design.Widget;
using Autofac;
using Droid.PomodoroTimer.Services;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Droid.PomodoroTimer
{
	[Activity]
	public class CategoriesActivity : BaseActivity
	{
		RecyclerView categoriesRecyclerView;
		RecyclerView.LayoutManager categoriesRecyclerViewLayoutManager;
		CategoryAdapter categoryAdapter;
		/// <summary>
		/// Resolved from the container in OnCreate before any handler is wired, since every dialog
		/// callback and UpdateCategories use it.
		/// </summary>
		CategoryManager categoryManager;
		FloatingActionButton addCategoryButton;
		IMenu menu;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.CategoriesLayout);

			SetTitle(Resource.String.applicationCategories);

			var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

			categoryManager = IoCService.Container.Resolve<CategoryManager>();

			try
			{
				SetSupportActionBar(toolbar);    
			}
			catch
			{
				cl.TrackException("WTF SAMSUNG!");
			}     
			SupportActionBar.SetDisplayHomeAsUpEnabled (true);

			cl.TrackScreen ("Categories");
	
			categoriesRecyclerView = FindViewById<RecyclerView>(Resource.Id.categoriesRecyclerView);

			categoriesRecyclerViewLayoutManager = new LinearLayoutManager(this);
			categoriesRecyclerView.SetLayoutManager(categoriesRecyclerViewLayoutManager);

			addCategoryButton = FindViewById<FloatingActionButton>(Resource.Id.addCategoryButton);
			addCategoryButton.Click += AddCategoryButtonClicked;

			categoryAdapter = new CategoryAdapter(this);
			categoriesRecyclerView.SetAdapter(categoryAdapter);
			categoryAdapter.CategoryStatisticClick += OnCategoryClicked;
			categoryAdapter.CategorySettingClick += OnCategorySettingClicked;
			// A drag reorder only notifies CategoryManager through CategoryChanged, and the list
			// is not reloaded here.
			categoryAdapter.CategoryMoved += () => { categoryManager.CategoryChanged(); };
			categoryAdapter.CategoryDeleteClick += OnCategoryDeleteClicked;
			categoryAdapter.CategoryRenameClick += OnCategoryRenameClicked;

			var infoTitle = this.Resources.GetString(Resource.String.managingCategoriesTitle);
			var infoText = this.Resources.GetString(Resource.String.tapCategoryInformation);

			MessageService.ShowMessage(this, infoTitle, infoText, "CategoryInfoMessageWasDisplayed");
		}

		void OnCategoryClicked(object sender, Category e)
		{
			Intent intent = new Intent(this, typeof(CategoryDetailsActivity));
			// Only the category's Id is passed, under the "CategoryId" extra, not the Category
			// object.
			intent.PutExtra("CategoryId", e.Id);
			this.StartActivity(intent);
		}

		void OnCategorySettingClicked(object sender, Category e)
		{
			Intent intent = new Intent(this, typeof(SettingsActivity));
			// Uses the same "CategoryId" extra as the details screen, carrying the Id of the
			// category whose settings are opened.
			intent.PutExtra("CategoryId", e.Id);
			this.StartActivity(intent);
		}

		void OnCategoryDeleteClicked(object sender, Category category)
		{
			// Deletion happens only after OK, and a successful delete reloads the list. Cancel,
			// the back key or a tap outside (SetCancelable) close the dialog with no change.
			AlertDialog.Builder alertDeleteCategory = new AlertDialog.Builder(this);
			alertDeleteCategory.SetMessage(this.Resources.GetString(Resource.String.deleteCategoryQuestion));
			alertDeleteCategory.SetCancelable(true);
			alertDeleteCategory.SetPositiveButton(this.Resources.GetString(Resource.String.buttonOk), (s, e) => { cl.TrackAction("DeleteCategory");
				categoryManager.DeleteCategory(category.Id); 
				UpdateCategories(); });
			alertDeleteCategory.SetNegativeButton(this.Resources.GetString(Resource.String.buttonCancel), (s, e) => { });
			alertDeleteCategory.Create().Show();
		}

		void OnCategoryRenameClicked(object sender, Category category)
		{
			AlertDialog.Builder alert = new AlertDialog.Builder(this);

			FrameLayout container = new FrameLayout(this);
			// Padding is in pixels, so the field's inset from the dialog edge varies with screen
			// density.
			container.SetPadding(40, 40, 40, 40);

			EditText input = new EditText(this);
			// TextFlagCapWords makes the keyboard capitalize the first letter of each word, and
			// the field starts with the current name so the user edits it rather than retyping it.
			input.InputType = Android.Text.InputTypes.TextFlagCapWords;
			input.Text = category.Name;
			container.AddView(input);

			alert.SetTitle(this.Resources.GetString(Resource.String.enterCategoryName));
			alert.SetView(container);
			alert.SetCancelable(true);

			// An empty field opens a second alert and returns without renaming. The rename dialog
			// has already closed by then, so the user must tap rename again. Only length is
			// checked, so a name made of spaces is accepted.
			alert.SetPositiveButton(this.Resources.GetString(Resource.String.buttonOk), (s, ev) => { if (input.Text.Length == 0)
					{
						AlertDialog.Builder emptyAlert = new AlertDialog.Builder(this);
						emptyAlert.SetMessage(this.Resources.GetString(Resource.String.pleaseEnterCategoryName));
						emptyAlert.SetPositiveButton(this.Resources.GetString(Resource.String.buttonOk), (s2, ev2) => { });
						emptyAlert.Create().Show(); 
						return; 
					} cl.TrackAction("RenameCategory");
				categoryManager.RenameCategory(category.Id, input.Text); 
				UpdateCategories(); });
			alert.SetNegativeButton(this.Resources.GetString(Resource.String.buttonCancel), (s, ev) => { });
			alert.Create().Show();
		}

		protected override void OnResume()
		{
			base.OnResume();

			UpdateCategories();
		}

		/// <summary>
		/// Reads the full category list and hands it to the adapter on the UI thread. When called
		/// from OnResume or a dialog button it is already on that thread, so the action runs at
		/// once.
		/// </summary>
		void UpdateCategories()
		{
			RunOnUiThread(() => 
			{ 
				var categories = this.categoryManager.RetrieveCategories (); 
				this.categoryAdapter.Update(categories); 
			});
		}

		private void AddCategoryButtonClicked(object sender, EventArgs e)
		{
			ShowCreateCategoryDialog();
		}

		void ShowCreateCategoryDialog()
		{
			// Counts categories before showing the dialog. For example, three existing categories
			// and no donation reach the upsell alert below, while two still get the name dialog.
			int numberOfCategories = IoCService.Container.Resolve<CategoryManager>().RetrieveCategories().Count;

			if(numberOfCategories >= 3 && !IoCService.Container.Resolve<PurchaseService>().UserAlreadyDonated())
			{
				AlertDialog.Builder alert = new AlertDialog.Builder(this);
				alert.SetTitle("NorreRix");
				alert.SetMessage(this.Resources.GetString(Resource.String.maximumCategoriesForUnregisteredUser));
				alert.SetPositiveButton(this.Resources.GetString(Resource.String.donate), (s2, ev2) =>
					{
						Intent intent = new Intent(this, typeof(DonateActivity));
						this.StartActivity(intent);
					});
				alert.SetNegativeButton(this.Resources.GetString(Resource.String.buttonCancel), (s2, ev2) => { });
				alert.Create().Show();
				return;
			}

			AlertDialog.Builder addCategoryAlert = new AlertDialog.Builder(this);

			FrameLayout container = new FrameLayout(this);
			container.SetPadding(40, 40, 40, 40);

			EditText input = new EditText(this);
			input.InputType = Android.Text.InputTypes.TextFlagCapWords;
			container.AddView(input);

			addCategoryAlert.SetTitle(this.Resources.GetString(Resource.String.enterCategoryName));
			addCategoryAlert.SetView(container);
			addCategoryAlert.SetCancelable(true);

			addCategoryAlert.SetPositiveButton(this.Resources.GetString(Resource.String.buttonOk), (s, ev) => { 
				
				// Follows the same empty-name rule as rename: the alert is shown and nothing is
				// added.
				if (input.Text.Length == 0)
				{
					AlertDialog.Builder emptyAlert = new AlertDialog.Builder(this);
					emptyAlert.SetMessage(this.Resources.GetString(Resource.String.pleaseEnterCategoryName));
					emptyAlert.SetPositiveButton(this.Resources.GetString(Resource.String.buttonOk), (s2, ev2) => { });
					emptyAlert.Create().Show();
					return;
				}

				cl.TrackAction("AddCategory");
				categoryManager.AddCategory(input.Text);
				UpdateCategories();

				// After any successful add by a non-donor the limit message appears again, even
				// when the new count is still under three; for example, adding a first category
				// shows it.
				if (!IoCService.Container.Resolve<PurchaseService>().UserAlreadyDonated())
				{
					AlertDialog.Builder donateAlert = new AlertDialog.Builder(this);
					donateAlert.SetTitle("NorreRix");
					donateAlert.SetMessage(this.Resources.GetString(Resource.String.maximumCategoriesForUnregisteredUser));
					donateAlert.SetPositiveButton(this.Resources.GetString(Resource.String.donate), (s2, ev2) =>
						{
							Intent intent = new Intent(this, typeof(DonateActivity));
							this.StartActivity(intent);
						});
					donateAlert.SetNegativeButton(this.Resources.GetString(Resource.String.buttonCancel), (s2, ev2) => { });
					donateAlert.Create().Show();
				}
			});

			addCategoryAlert.SetNegativeButton(this.Resources.GetString(Resource.String.buttonCancel), (s, ev) => { });
			addCategoryAlert.Create().Show();
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
			// Up closes this screen, and other items go to the base class.
			case Android.Resource.Id.Home:
				// app icon in action bar clicked; goto parent activity.
				Finish();
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}
	}
}
