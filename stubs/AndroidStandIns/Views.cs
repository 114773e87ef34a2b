// Stand-in for Android's views and widgets: a view tree with ids, visibility and clicks, the
// layout inflater that builds it from the app's layout XML, menus read from its menu XML, and the
// text, edit, button, image, list and layout widgets. A layout pass (Layout) lets lists build
// their rows, as Android does when it draws.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
            var id = attrs?.GetAttributeValue(null, "id");
            if (id != null)
                Id = context.Resources.ReadReference(id);
            var visibility = attrs?.GetAttributeValue(null, "visibility");
            if (visibility != null)
                Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
        }

        public Context Context { get; private set; }

        public int Id { get; set; } = -1;

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Focusable { get; set; } = true;

        public ViewGroup Parent { get; internal set; }

        public event EventHandler Click;

        /// <summary>
        /// Clicks the view as a touch would; false when it is disabled or nothing listens.
        /// </summary>
        public bool PerformClick()
        {
            // Android's PerformClick calls the listener even on a disabled view, whereas this stub
            // returns false for one.
            if (!Enabled || Click == null)
                return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// True when this view and every view above it is visible.
        /// </summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public View FindViewById(int id)
        {
            return Descendants().FirstOrDefault(v => v.Id == id);
        }

        public IEnumerable<View> Descendants()
        {
            yield return this;
            foreach (var child in Children)
                foreach (var view in child.Descendants())
                    yield return view;
        }

        public virtual IEnumerable<View> Children => Enumerable.Empty<View>();

        /// <summary>
        /// The layout pass over the shown views; true when it changed anything.
        /// </summary>
        public virtual bool Layout()
        {
            var changed = false;
            foreach (var child in Children.ToList().Where(c => c.Visibility == ViewStates.Visible))
                changed |= child.Layout();
            return changed;
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override IEnumerable<View> Children => _children;

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => _children[index];

        public void AddView(View child)
        {
            // Android throws when the child already has a parent, whereas this stub sets the new
            // parent without taking the child out of its old parent's children.
            child.Parent = this;
            _children.Add(child);
        }

        public void RemoveView(View child)
        {
            child.Parent = null;
            _children.Remove(child);
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children)
                child.Parent = null;
            _children.Clear();
        }
    }

    /// <summary>
    /// Builds views from the app's layout XML: element names are Android's widget names or full
    /// class names, Java-style lower-case namespaces included.
    /// </summary>
    public class LayoutInflater
    {
        static readonly ConcurrentDictionary<string, Type> _types = new ConcurrentDictionary<string, Type>();
        readonly Context _context;

        LayoutInflater(Context context)
        {
            _context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        /// <summary>
        /// Told of each view built with its attributes, as a factory would be; bindings hook here.
        /// </summary>
        public Action<View, IAttributeSet> ViewCreated { get; set; }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Build(_context.Resources.GetXml(resource));
            if (root != null && attachToRoot)
                root.AddView(view);
            // Android returns root when the view is attached to it, whereas this stub always
            // returns the inflated view.
            return view;
        }

        View Build(XElement element)
        {
            var attrs = new XmlAttributeSet(element);
            var view = (View)Activator.CreateInstance(TypeOf(element.Name.LocalName), _context, attrs);
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Build(child));
            ViewCreated?.Invoke(view, attrs);
            return view;
        }

        static Type TypeOf(string name)
        {
            return _types.GetOrAdd(name, n =>
            {
                var candidates = n.Contains('.')
                    ? new[] { n, string.Join(".", n.Split('.').Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1))) }
                    : new[] { "Android.Widget." + n, "Android.Views." + n };
                return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => candidates.Select(a.GetType)).FirstOrDefault(t => t != null)
                    ?? throw new InvalidOperationException("Unknown view " + n);
            });
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
    }

    public interface IMenu
    {
        void Clear();
        IMenuItem FindItem(int id);
        IList<IMenuItem> Items { get; }
    }

    class MenuItem : IMenuItem
    {
        public int ItemId { get; set; }
        public string Title { get; set; }
    }

    class Menu : IMenu
    {
        public IList<IMenuItem> Items { get; } = new List<IMenuItem>();
        public void Clear() => Items.Clear();
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
    }

    public class MenuInflater
    {
        readonly Context _context;

        public MenuInflater(Context context)
        {
            _context = context;
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (var item in _context.Resources.GetXml(menuRes).Elements().Where(e => e.Name.LocalName == "item"))
            {
                var attrs = new XmlAttributeSet(item);
                // Titles are taken as written, so a resource reference stays unresolved, unlike
                // Android; only top-level item elements become items.
                menu.Items.Add(new MenuItem { ItemId = _context.Resources.ReadReference(attrs.GetAttributeValue(null, "id")), Title = attrs.GetAttributeValue(null, "title") });
            }
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class TextView : View
    {
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Text and hint are taken as written, so a resource reference stays unresolved, unlike
            // Android.
            Text = attrs?.GetAttributeValue(null, "text");
            Hint = attrs?.GetAttributeValue(null, "hint");
        }

        /// <summary>
        /// Setting Text from code raises no TextChanged in this stub, whereas Android's text
        /// watchers also fire on text set from code.
        /// </summary>
        public string Text { get; set; }

        public string Hint { get; set; }

        public Color TextColor { get; private set; }

        public void SetTextColor(Color color)
        {
            TextColor = color;
        }

        /// <summary>
        /// Raised when the user changes the text.
        /// </summary>
        public event EventHandler TextChanged;

        protected void OnTextChanged()
        {
            TextChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// The user types the text in; false when the field takes no typing.
        /// </summary>
        public bool EnterText(string text)
        {
            if (!Enabled || !Focusable)
                return false;
            Text = text;
            OnTextChanged();
            return true;
        }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// The address or resource the image shows ("res:name" for a drawable).
        /// </summary>
        public string ImageUrl { get; set; }

        public int DrawableId { get; set; }
    }

    public abstract class BaseAdapter
    {
        public abstract int Count { get; }

        public virtual int ViewTypeCount { get => 1; }

        public virtual int GetItemViewType(int position) => 0;

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public event EventHandler DataSetChanged;

        public void NotifyDataSetChanged()
        {
            DataSetChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Builds a row view for each of its adapter's items at the next layout pass after the
    /// adapter or its data changed.
    /// </summary>
    public class ListView : ViewGroup
    {
        BaseAdapter _adapter;
        bool _dirty;

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual BaseAdapter Adapter
        {
            get { return _adapter; }
            set
            {
                if (_adapter != null)
                    _adapter.DataSetChanged -= OnDataSetChanged;
                _adapter = value;
                // Android accepts a null adapter, whereas this stub throws on one.
                _adapter.DataSetChanged += OnDataSetChanged;
                InvalidateViews();
            }
        }

        /// <summary>
        /// This stub only stores the value, and it changes nothing in how rows are built.
        /// </summary>
        public bool ItemsCanFocus { get; set; }

        void OnDataSetChanged(object sender, EventArgs e)
        {
            InvalidateViews();
        }

        public void InvalidateViews()
        {
            _dirty = true;
        }

        public override bool Layout()
        {
            var changed = _dirty;
            if (_dirty && _adapter != null)
            {
                _dirty = false;
                RemoveAllViews();
                for (var i = 0; i < _adapter.Count; i++)
                {
                    if (_adapter.GetItemViewType(i) >= _adapter.ViewTypeCount)
                        throw new IndexOutOfRangeException("View type out of range at row " + i);
                    // Android builds only the rows on screen and passes recycled rows as
                    // convertView, whereas this stub builds every row and always passes null.
                    AddView(_adapter.GetView(i, null, this));
                }
            }
            return base.Layout() | changed;
        }
    }
}
