// Stand-in for Android's widgets and web view (Android.Widget, Android.Webkit): plain .NET views holding their state,
// no screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        string text = "";

        public TextView(Context context) : base(context) { }

        public string Text
        {
            get => text;
            set => text = value ?? "";
        }

        public int CurrentTextColor { get; private set; } = Color.ParseColor("#000000");
        public void SetTextColor(Color color) => CurrentTextColor = color;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        public InputTypes InputType { get; set; }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public Color? ColorFilter { get; private set; }

        public void SetColorFilter(Color color) => ColorFilter = color;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        int progress;

        public ProgressBar(Context context) : base(context) { }
        /// <summary>
        /// Setting Max does not re-clamp a current Progress above it, as Android's setMax does.
        /// </summary>
        public int Max { get; set; } = 100;

        public int Progress
        {
            get => progress;
            set => progress = Math.Clamp(value, 0, Max);
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public interface IListAdapter
    {
        int Count { get; }

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public class ArrayAdapter<T> : Java.Lang.Object, IListAdapter
    {
        readonly Context context;
        readonly IList<T> objects;

        /// <summary>
        /// textViewResourceId is ignored; rows are always plain TextViews.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects)
        {
            this.context = context;
            this.objects = objects;
        }

        public int Count => objects.Count;

        // Android's simple_list_item_1 row is a single TextView showing the item's text.
        public View GetView(int position, View convertView, ViewGroup parent) => new TextView(context) { Text = objects[position]?.ToString() };
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }
        public event EventHandler<ItemClickEventArgs> ItemClick;

        public bool PerformItemClick(int position)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(GetChildAt(position), position));
            return ItemClick != null;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(View view, int position)
            {
                View = view;
                Position = position;
            }

            public View View { get; }
            public int Position { get; }
        }
    }

    public class ListView : AdapterView
    {
        IListAdapter adapter;
        bool rowsStale;

        public ListView(Context context) : base(context) { }

        // One row per item, made by the adapter.
        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                rowsStale = true;
            }
        }

        private protected override void LayoutRows()
        {
            if (!rowsStale)
            {
                return;
            }
            rowsStale = false;
            RemoveAllViews();
            for (int i = 0; i < (adapter?.Count ?? 0); i++)
            {
                AddView(adapter.GetView(i, null, this));
            }
        }
    }

    public class RemoteViews : Java.Lang.Object
    {
        readonly Dictionary<int, string> texts = new();

        /// <summary>
        /// packageName is ignored and the layout is never inflated; only texts set through
        /// SetTextViewText are kept.
        /// </summary>
        public RemoteViews(string packageName, int layoutId)
        {
            LayoutId = layoutId;
        }

        public int LayoutId { get; }
        public IReadOnlyDictionary<int, string> Texts => texts;
        public void SetTextViewText(int viewId, string text) => texts[viewId] = text;
    }
}

namespace Android.Webkit
{
    public class WebView : View
    {
        public WebView(Context context) : base(context) { }

        public string Url { get; private set; }

        // The page's <title>, else its text.
        public string Title { get; private set; }

        public void LoadUrl(string url)
        {
            Url = url;
            const string assets = "file:///android_asset/";
            var file = url.StartsWith(assets) ? Path.Combine(AppContext.BaseDirectory, "Assets", url.Substring(assets.Length)) : null;
            if (file == null || !File.Exists(file))
            {
                Title = "Webpage not available";
                return;
            }
            var html = File.ReadAllText(file);
            var title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var text = title.Success ? title.Groups[1].Value : Regex.Replace(html, "<[^>]*>", " ");
            Title = WebUtility.HtmlDecode(Regex.Replace(text, @"\s+", " ").Trim());
        }
    }
}
