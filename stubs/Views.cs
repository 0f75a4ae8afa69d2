// Stand-in for Android's view classes and layout inflation (Android.Views): plain .NET, no screen; layouts are read
// from Resources/layout beside the app.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Resources Resources => Context.Resources;
        public int Id { get; set; } = NoId;
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public ViewGroup Parent { get; internal set; }

        public event EventHandler Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>
        /// Padding is ignored; nothing here measures or lays out views.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public T FindViewById<T>(int id) where T : View => id == NoId ? null : (T)Find(id);
        internal virtual View Find(int id) => Id == id ? this : null;
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount
        {
            get
            {
                LayoutRows();
                return children.Count;
            }
        }

        public View GetChildAt(int index)
        {
            LayoutRows();
            return index >= 0 && index < children.Count ? children[index] : null;
        }

        public void AddView(View child)
        {
            if (child.Parent != null)
            {
                throw new InvalidOperationException("The specified child already has a parent.");
            }
            child.Parent = this;
            children.Add(child);
        }

        public void RemoveAllViews()
        {
            children.ForEach(c => c.Parent = null);
            children.Clear();
        }

        // Lists build their rows on the next layout pass (here: the next read of the children), as Android lays
        // out on the next frame; a search sees the rows of the last pass, as findViewById does.
        private protected virtual void LayoutRows() { }
        internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
    }

    public interface IMenu
    {
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    // An action bar item the user taps (stand-in), e.g. new MenuItem(Android.Resource.Id.Home) for Up.
    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int itemId)
        {
            ItemId = itemId;
        }

        public int ItemId { get; }
    }

    public class LayoutInflater
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static Dictionary<string, Type> viewTypes;
        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var name = Device.ResourceName("Layout", resource);
            var file = Device.ResourceFile("layout", name) ?? throw new Resources.NotFoundException("layout " + (name ?? resource.ToString()));
            var view = Build(XDocument.Load(file).Root);
            // A root with attachToRoot false is ignored, where Android uses it for the inflated
            // view's layout parameters.
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        // The element's last dotted segment names the stand-in class ("android.support.v7.widget.Toolbar" -> Toolbar).
        View Build(XElement element)
        {
            viewTypes ??= typeof(View).Assembly.GetTypes().Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract)
                .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
            var tag = element.Name.LocalName;
            if (!viewTypes.TryGetValue(tag.Substring(tag.LastIndexOf('.') + 1), out var type))
            {
                // An unknown tag becomes a plain ViewGroup if it has children, else a View, where
                // Android's inflater throws.
                type = element.HasElements ? typeof(ViewGroup) : typeof(View);
            }
            var view = (View)Activator.CreateInstance(type, context);
            string Attribute(string attribute) => (string)element.Attribute(AndroidNs + attribute);
            if (Attribute("id") is string id)
            {
                view.Id = Device.Id(id.Substring(id.IndexOf('/') + 1));
            }
            // Of the layout's attributes only id, visibility, text and max are read; the rest are
            // dropped.
            view.Visibility = Attribute("visibility") switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => ViewStates.Visible };
            if (view is TextView textView && Attribute("text") is string text)
            {
                textView.Text = Resources.Resolve(text);
            }
            if (view is ProgressBar progressBar && Attribute("max") is string max)
            {
                progressBar.Max = int.Parse(max);
            }
            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements())
                {
                    group.AddView(Build(child));
                }
            }
            return view;
        }
    }
}
