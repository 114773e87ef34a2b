// Stand-in for the Android support libraries: fragments with their lifecycle, a fragment manager
// with transactions and a back stack, the app-compat activity and its action bar, the view
// pager with fragment pages, the tab layout and the drawer layout.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class Fragment
    {
        FragmentManager _childFragmentManager;
        internal bool Created;

        public FragmentActivity Activity { get; internal set; }

        public bool HasOptionsMenu { get; set; }

        public View View { get; internal set; }

        public FragmentManager ChildFragmentManager => _childFragmentManager ?? (_childFragmentManager = new FragmentManager(Activity, () => View));

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }
    }

    public class FragmentTransaction
    {
        readonly FragmentManager _manager;
        readonly List<Tuple<int, Fragment>> _replacements = new List<Tuple<int, Fragment>>();
        bool _addToBackStack;

        internal FragmentTransaction(FragmentManager manager)
        {
            _manager = manager;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            _replacements.Add(Tuple.Create(containerViewId, fragment));
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            // The name is ignored in this stub, whereas Android keeps it so the entry can be found
            // or popped by name.
            _addToBackStack = true;
            return this;
        }

        /// <summary>
        /// This stub runs the replacements at once and always returns 0, whereas Android schedules
        /// them for later and returns the back stack entry's id, or a negative number when the
        /// transaction was not added to the back stack.
        /// </summary>
        public int Commit()
        {
            _manager.Execute(_replacements, _addToBackStack);
            return 0;
        }
    }

    /// <summary>
    /// Keeps the fragment shown in each container; a transaction added to the back stack is
    /// undone by popping it, which shows the fragments it replaced again with new views.
    /// </summary>
    public class FragmentManager
    {
        readonly FragmentActivity _activity;
        readonly Func<View> _root;
        readonly Dictionary<int, Fragment> _shown = new Dictionary<int, Fragment>();
        readonly List<Fragment> _pages = new List<Fragment>();
        readonly Stack<List<Tuple<int, Fragment, Fragment>>> _backStack = new Stack<List<Tuple<int, Fragment, Fragment>>>();

        internal FragmentManager(FragmentActivity activity, Func<View> root)
        {
            _activity = activity;
            _root = root;
        }

        public int BackStackEntryCount => _backStack.Count;

        public IList<Fragment> Fragments => _shown.Values.Concat(_pages).ToList();

        internal void Keep(Fragment page)
        {
            _pages.Add(page);
        }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        internal void Execute(List<Tuple<int, Fragment>> replacements, bool addToBackStack)
        {
            var record = new List<Tuple<int, Fragment, Fragment>>();
            foreach (var replacement in replacements)
            {
                Fragment old;
                _shown.TryGetValue(replacement.Item1, out old);
                Show(replacement.Item1, old, replacement.Item2);
                record.Add(Tuple.Create(replacement.Item1, old, replacement.Item2));
            }
            if (addToBackStack)
                _backStack.Push(record);
        }

        public bool PopBackStackImmediate()
        {
            if (_backStack.Count == 0)
                return false;
            foreach (var step in _backStack.Pop().AsEnumerable().Reverse())
                Show(step.Item1, step.Item3, step.Item2);
            return true;
        }

        void Show(int containerId, Fragment old, Fragment fragment)
        {
            var container = (ViewGroup)_root().FindViewById(containerId);
            if (old != null)
            {
                container.RemoveView(old.View);
                old.OnDestroyView();
                old.View = null;
                _shown.Remove(containerId);
            }
            if (fragment != null)
            {
                Attach(fragment, container);
                _shown[containerId] = fragment;
            }
            _activity.InvalidateOptionsMenu();
        }

        /// <summary>
        /// Creates the fragment once and its view each time it is shown, inside the container.
        /// </summary>
        internal void Attach(Fragment fragment, ViewGroup container)
        {
            fragment.Activity = _activity;
            if (!fragment.Created)
            {
                fragment.Created = true;
                fragment.OnCreate(null);
            }
            fragment.View = fragment.OnCreateView(LayoutInflater.From(_activity), container, null);
            container.AddView(fragment.View);
        }
    }

    public class FragmentActivity : Activity
    {
        FragmentManager _fragmentManager;

        public FragmentManager SupportFragmentManager => _fragmentManager ?? (_fragmentManager = new FragmentManager(this, () => ContentView));

        /// <summary>
        /// The fragments on screen, pages of pagers included, for the options menu.
        /// </summary>
        IEnumerable<Fragment> ShownFragments(FragmentManager manager)
        {
            foreach (var fragment in manager.Fragments.Where(f => f.View != null && f.View.Visibility == ViewStates.Visible))
            {
                yield return fragment;
                foreach (var child in ShownFragments(fragment.ChildFragmentManager))
                    yield return child;
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            foreach (var fragment in ShownFragments(SupportFragmentManager).Where(f => f.HasOptionsMenu).ToList())
                fragment.OnCreateOptionsMenu(menu, MenuInflater);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            return ShownFragments(SupportFragmentManager).Where(f => f.HasOptionsMenu).ToList().Any(f => f.OnOptionsItemSelected(item));
        }

        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
                base.OnBackPressed();
        }
    }

    /// <summary>
    /// A pager page for each fragment the adapter gives, created in the adapter's fragment
    /// manager.
    /// </summary>
    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        readonly FragmentManager _fragmentManager;

        protected FragmentPagerAdapter(FragmentManager fragmentManager)
        {
            _fragmentManager = fragmentManager;
        }

        public abstract Fragment GetItem(int position);

        public override View InstantiateItem(ViewGroup container, int position)
        {
            var fragment = GetItem(position);
            _fragmentManager.Attach(fragment, container);
            _fragmentManager.Keep(fragment);
            return fragment.View;
        }
    }
}

namespace Android.Support.V4.View
{
    using Android.Views;
    using View = Android.Views.View;

    public abstract class PagerAdapter
    {
        public abstract int Count { get; }

        public abstract Android.Views.View InstantiateItem(ViewGroup container, int position);
    }

    /// <summary>
    /// Holds a page for each item of its adapter and shows the current one.
    /// </summary>
    public class ViewPager : ViewGroup
    {
        PagerAdapter _adapter;
        int _currentItem;

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public PagerAdapter Adapter
        {
            get { return _adapter; }
            // Android's ViewPager accepts a null adapter and creates only the current page and its
            // neighbours, whereas this stub throws on null and creates every page at once.
            set
            {
                _adapter = value;
                RemoveAllViews();
                for (var i = 0; i < value.Count; i++)
                    value.InstantiateItem(this, i);
                CurrentItem = 0;
            }
        }

        public int CurrentItem
        {
            get { return _currentItem; }
            set
            {
                // Android clamps the item to the adapter's range, whereas this stub stores any
                // value, and one out of range hides every page.
                _currentItem = value;
                for (var i = 0; i < ChildCount; i++)
                    GetChildAt(i).Visibility = i == value ? ViewStates.Visible : ViewStates.Gone;
            }
        }
    }
}

namespace Android.Support.Design.Widget
{
    using Android.Support.V4.View;
    using Android.Views;

    /// <summary>
    /// A tab for each page of a view pager; selecting a tab shows its page.
    /// </summary>
    public class TabLayout : ViewGroup
    {
        readonly List<Tab> _tabs = new List<Tab>();
        ViewPager _pager;

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int TabCount => _tabs.Count;

        public Tab GetTabAt(int index) => _tabs[index];

        public event EventHandler<TabSelectedEventArgs> TabSelected;

        /// <summary>
        /// Unlike Android, the tabs get no text from the pager's page titles, and moving the pager
        /// itself selects no tab.
        /// </summary>
        public void SetupWithViewPager(ViewPager viewPager)
        {
            _pager = viewPager;
            _tabs.Clear();
            RemoveAllViews();
            for (var i = 0; i < viewPager.Adapter.Count; i++)
                _tabs.Add(new Tab(this, i));
        }

        public int SelectedTabPosition => _pager?.CurrentItem ?? 0;

        public void SelectTab(int position)
        {
            _pager.CurrentItem = position;
            // Android raises TabReselected rather than TabSelected when the tab is already
            // selected, whereas this stub always raises TabSelected.
            TabSelected?.Invoke(this, new TabSelectedEventArgs(_tabs[position]));
        }

        public sealed class Tab
        {
            readonly TabLayout _layout;

            internal Tab(TabLayout layout, int position)
            {
                _layout = layout;
                Position = position;
            }

            public int Position { get; private set; }

            public bool IsSelected => _layout.SelectedTabPosition == Position;

            public Android.Views.View CustomView { get; private set; }

            public Tab SetCustomView(Android.Views.View view)
            {
                if (CustomView != null)
                    _layout.RemoveView(CustomView);
                CustomView = view;
                _layout.AddView(view);
                return this;
            }
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab)
            {
                Tab = tab;
            }

            public Tab Tab { get; private set; }
        }
    }
}

namespace Android.Support.V4.Widget
{
    using Android.Views;

    public static class GravityCompat
    {
        public const int Start = 8388611;
    }

    /// <summary>
    /// Its first child is the content, its second the drawer, shown over the content when open.
    /// </summary>
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool IsOpen { get; private set; }

        /// <summary>
        /// This method and OpenDrawer ignore the gravity, whereas Android acts on the drawer with
        /// that gravity, and its OpenDrawer throws when there is none.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => IsOpen;

        public void OpenDrawer(int gravity)
        {
            IsOpen = true;
        }

        public void CloseDrawers()
        {
            IsOpen = false;
        }

        public override bool Layout()
        {
            return ChildCount > 0 && GetChildAt(IsOpen && ChildCount > 1 ? 1 : 0).Layout();
        }
    }
}

namespace Android.Support.V7.App
{
    using Android.Support.V4.App;

    public class ActionBar
    {
        public string Title { get; set; }

        public bool DisplayHomeAsUp { get; private set; }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            DisplayHomeAsUp = showHomeAsUp;
        }

        /// <summary>
        /// This method and SetHomeButtonEnabled have empty bodies here, whereas Android changes the
        /// action bar's display options.
        /// </summary>
        public void SetDisplayShowHomeEnabled(bool showHome)
        {
        }

        public void SetHomeButtonEnabled(bool enabled)
        {
        }
    }

    public class AppCompatActivity : FragmentActivity
    {
        /// <summary>
        /// There is always an action bar here, whereas Android's SupportActionBar is null when the
        /// theme has no action bar and no toolbar is set.
        /// </summary>
        public ActionBar SupportActionBar { get; } = new ActionBar();

        public void SupportInvalidateOptionsMenu()
        {
            InvalidateOptionsMenu();
        }
    }
}
