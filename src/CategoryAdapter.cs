/*
 * Binds categories to RecyclerView rows, each showing a name and four clickable parts that raise
 * the adapter's events with that row's category. Nothing is listed until Update supplies a
 * collection, because the starting collection is empty. Vertical drags go through the attached
 * ItemTouchHelper to Move, which changes that same collection in place, tells the RecyclerView and
 * then raises CategoryMoved. Because of this, callers see the new order in their own collection
 * right after each step of a drag.
 */
using System;
using System.Collections.ObjectModel;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Views;
using Android.Widget;
using Droid.PomodoroTimer.Services;

namespace Droid.PomodoroTimer
{
	/// <summary>
	/// Category rows with their buttons; a drag reorders the collection given to Update.
	/// </summary>
	public class CategoryAdapter : RecyclerView.Adapter
	{
		Context context;
		Collection<Category> categories = new Collection<Category>();

		public event EventHandler<Category> CategoryStatisticClick;
		public event EventHandler<Category> CategorySettingClick;
		public event EventHandler<Category> CategoryRenameClick;
		public event EventHandler<Category> CategoryDeleteClick;
		public event Action CategoryMoved;

		public CategoryAdapter(Context context)
		{
			this.context = context;
		}

		public void Update(Collection<Category> categories)
		{
			this.categories = categories;

			NotifyDataSetChanged();
		}

		public override int ItemCount
		{
			get { return categories.Count; }
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var holder = new CategoryViewHolder(LayoutInflater.From(context).Inflate(Resource.Layout.CategoryItemView, parent, false));

			// Subscribed once per row view; the position is read at tap time, so a re-bound row
			// raises for its current category.
			Wire(holder, Resource.Id.categoryNameTextView, c => CategoryStatisticClick?.Invoke(this, c));
			Wire(holder, Resource.Id.categorySettingsButton, c => CategorySettingClick?.Invoke(this, c));
			Wire(holder, Resource.Id.categoryRenameButton, c => CategoryRenameClick?.Invoke(this, c));
			Wire(holder, Resource.Id.categoryDeleteButton, c => CategoryDeleteClick?.Invoke(this, c));
			return holder;
		}

		void Wire(RecyclerView.ViewHolder holder, int id, Action<Category> raise)
		{
			holder.ItemView.FindViewById<View>(id).Click += (s, e) => raise(categories[holder.AdapterPosition]);
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			holder.ItemView.FindViewById<TextView>(Resource.Id.categoryNameTextView).Text = categories[position].Name;
		}

		public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
		{
			base.OnAttachedToRecyclerView(recyclerView);

			// A new ItemTouchHelper is attached every time this adapter is attached to a
			// RecyclerView.
			new ItemTouchHelper(new MoveCallback(this)).AttachToRecyclerView(recyclerView);
		}

		/// <summary>
		/// Removes the item, then reinserts it at the target index: with A, B, C, Move(0, 2) gives
		/// B, C, A. OnMove calls this for each step of a drag, so one long drag can raise
		/// CategoryMoved several times.
		/// </summary>
		void Move(int from, int to)
		{
			var category = categories[from];
			categories.RemoveAt(from);
			categories.Insert(to, category);
			NotifyItemMoved(from, to);
			CategoryMoved?.Invoke();
		}

		class CategoryViewHolder : RecyclerView.ViewHolder
		{
			public CategoryViewHolder(View itemView) : base(itemView)
			{
			}
		}

		class MoveCallback : ItemTouchHelper.SimpleCallback
		{
			CategoryAdapter adapter;

			/// <summary>
			/// Up and down are the only drag directions and the swipe flags are 0, so rows can
			/// never be swiped away; this is why OnSwiped is empty.
			/// </summary>
			public MoveCallback(CategoryAdapter adapter) : base(ItemTouchHelper.Up | ItemTouchHelper.Down, 0)
			{
				this.adapter = adapter;
			}

			public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
			{
				adapter.Move(viewHolder.AdapterPosition, target.AdapterPosition);
				// Returning true tells the helper the move was already applied to the data.
				return true;
			}

			public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
			{
			}
		}
	}
}
