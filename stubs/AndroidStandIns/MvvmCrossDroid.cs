// Stand-in for MvvmCross on Android: the binding context that inflates layouts and applies each
// local:MvxBind ("Target Source[, Converter=Name[, ConverterParameter=Value]]", several joined by
// ';'), bound lists, spinners and radio groups with item templates, fragments with a view model,
// the view-pager fragment adapter, the platform setup and the splash screen that runs it and
// starts the app.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.IoC;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    /// <summary>
    /// One "Target Source" binding of a view to a property of its data context. Values flow from
    /// the source on each change; Text and SelectedItem also flow back when the user changes them;
    /// Click runs the source command; Visible and Hidden show or hide the view by the truth of
    /// the source (null, false, 0 and empty text are false).
    /// </summary>
    public class MvxViewBinding
    {
        readonly View _target;
        readonly string _targetName;
        readonly string _path;
        readonly IMvxValueConverter _converter;
        readonly string _converterParameter;
        object _source;
        object _value;

        public MvxViewBinding(View target, string description)
        {
            _target = target;
            var parts = description.Split(',').Select(p => p.Trim()).ToList();
            var head = parts[0].Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            _targetName = head[0];
            _path = head.Length > 1 ? head[1].Trim() : ".";
            // Options other than Converter and ConverterParameter, such as Mode or FallbackValue,
            // are split off and ignored, where MvvmCross applies them.
            foreach (var option in parts.Skip(1).Select(p => p.Split('=')))
            {
                if (option[0].Trim() == "Converter")
                    _converter = Mvx.Resolve<IMvxValueConverterLookup>().Find(option[1].Trim()) ?? throw new InvalidOperationException("No converter " + option[1]);
                else if (option[0].Trim() == "ConverterParameter")
                    _converterParameter = option[1].Trim().Trim('\'');
            }

            if (_targetName == "Click")
            {
                // A command that cannot run makes the tap do nothing, but the view stays enabled;
                // MvvmCross's click binding also sets the view's Enabled from CanExecute and
                // follows its changes.
                target.Click += (sender, e) =>
                {
                    var command = _value as ICommand;
                    if (command != null && command.CanExecute(null))
                        command.Execute(null);
                };
            }
            var changed = target.GetType().GetEvent(_targetName + "Changed");
            if (changed != null)
                changed.AddEventHandler(target, new EventHandler((sender, e) => WriteBack()));
        }

        public void SetSource(object source)
        {
            Clear();
            _source = source;
            var notifying = source as INotifyPropertyChanged;
            if (notifying != null && _path != ".")
                notifying.PropertyChanged += OnSourceChanged;
            Update();
        }

        public void Clear()
        {
            var notifying = _source as INotifyPropertyChanged;
            if (notifying != null)
                notifying.PropertyChanged -= OnSourceChanged;
            _source = null;
        }

        void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change named exactly as the path updates the view; MvvmCross also refreshes
            // the binding when the change has an empty or null name, which means every property
            // changed.
            if (e.PropertyName == _path && sender == _source)
                Looper.MainLooper.Run(Update);
        }

        void Update()
        {
            // The path is read as one property name, so a dotted path such as A.B finds no
            // property and gives null, where MvvmCross follows each step of the path.
            var value = _path == "." ? _source : _source?.GetType().GetProperty(_path)?.GetValue(_source);
            if (_converter != null)
                value = _converter.Convert(value, typeof(object), _converterParameter, CultureInfo.CurrentUICulture);
            _value = value;
            switch (_targetName)
            {
                case "Click":
                    break;
                case "Visible":
                    _target.Visibility = IsTrue(value) ? ViewStates.Visible : ViewStates.Gone;
                    break;
                case "Hidden":
                    _target.Visibility = IsTrue(value) ? ViewStates.Gone : ViewStates.Visible;
                    break;
                default:
                    var property = _target.GetType().GetProperty(_targetName) ?? throw new InvalidOperationException("No target " + _targetName + " on " + _target.GetType().Name);
                    property.SetValue(_target, Coerce(value, property.PropertyType));
                    break;
            }
        }

        void WriteBack()
        {
            var property = _source?.GetType().GetProperty(_path);
            if (property == null || !property.CanWrite)
                return;
            property.SetValue(_source, Coerce(_target.GetType().GetProperty(_targetName).GetValue(_target), property.PropertyType));
        }

        static bool IsTrue(object value)
        {
            if (value == null)
                return false;
            if (value is bool)
                return (bool)value;
            if (value is string)
                return ((string)value).Length > 0;
            if (value is int)
                return (int)value != 0;
            return true;
        }

        static object Coerce(object value, Type type)
        {
            if (type == typeof(string))
                return value == null ? null : Convert.ToString(value, CultureInfo.CurrentCulture);
            if (type == typeof(bool))
                return IsTrue(value);
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            return Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
        }
    }
}

namespace MvvmCross.Binding.Droid.BindingContext
{
    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        View BindingInflate(int resourceId, ViewGroup viewGroup);
    }

    public class MvxAndroidBindingContext : IMvxAndroidBindingContext
    {
        readonly Context _context;
        readonly List<MvxViewBinding> _bindings = new List<MvxViewBinding>();
        object _dataContext;

        public MvxAndroidBindingContext(Context context, object dataContext = null)
        {
            _context = context;
            _dataContext = dataContext;
        }

        public object DataContext
        {
            get { return _dataContext; }
            set
            {
                _dataContext = value;
                foreach (var binding in _bindings)
                    binding.SetSource(value);
            }
        }

        public View BindingInflate(int resourceId, ViewGroup viewGroup)
        {
            var inflater = LayoutInflater.From(_context);
            inflater.ViewCreated = (view, attrs) =>
            {
                var description = attrs.GetAttributeValue(null, "MvxBind");
                if (description == null)
                    return;
                foreach (var part in description.Split(';').Where(p => p.Trim().Length > 0))
                {
                    var binding = new MvxViewBinding(view, part.Trim());
                    _bindings.Add(binding);
                    binding.SetSource(_dataContext);
                }
            };
            return inflater.Inflate(resourceId, viewGroup);
        }

        public void ClearAllBindings()
        {
            foreach (var binding in _bindings)
                binding.Clear();
            _bindings.Clear();
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
        {
            return ((IMvxAndroidBindingContext)owner.BindingContext).BindingInflate(resourceId, viewGroup);
        }
    }
}

namespace MvvmCross.Binding.Droid.Views
{
    /// <summary>
    /// Gives a bound row view per item of its items source, each inflated from the item template
    /// with the item as its data context.
    /// </summary>
    public class MvxAdapter : BaseAdapter
    {
        IEnumerable _itemsSource;
        List<object> _items = new List<object>();

        public MvxAdapter(Context context, IMvxAndroidBindingContext bindingContext)
        {
            // The binding context passed in is not kept; each row builds its own context in
            // MvxListItemView, unlike MvvmCross's adapter, which stores the context it is given.
            Context = context;
        }

        public Context Context { get; private set; }

        public int ItemTemplateId { get; set; }

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                var old = _itemsSource as INotifyCollectionChanged;
                if (old != null)
                    old.CollectionChanged -= OnCollectionChanged;
                _itemsSource = value;
                var notifying = value as INotifyCollectionChanged;
                if (notifying != null)
                    notifying.CollectionChanged += OnCollectionChanged;
                OnCollectionChanged(null, null);
            }
        }

        /// <summary>
        /// The items are read when the source changes, on the thread that changed it.
        /// </summary>
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            lock (this)
                _items = _itemsSource == null ? new List<object>() : _itemsSource.Cast<object>().ToList();
            NotifyDataSetChanged();
        }

        public override int Count
        {
            get { lock (this) return _items.Count; }
        }

        public object GetRawItem(int position)
        {
            lock (this)
                return _items[position];
        }

        public int GetPosition(object item)
        {
            lock (this)
                return _items.IndexOf(item);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return GetBindableView(convertView, GetRawItem(position), ItemTemplateId);
        }

        protected virtual View GetBindableView(View convertView, object dataContext, int templateId)
        {
            var itemView = convertView as MvxListItemView;
            if (itemView != null && itemView.TemplateId == templateId)
            {
                itemView.DataContext = dataContext;
                return itemView;
            }
            return new MvxListItemView(Context, templateId, dataContext);
        }
    }

    public class MvxListItemView : FrameLayout
    {
        readonly MvxAndroidBindingContext _bindingContext;

        public MvxListItemView(Context context, int templateId, object dataContext) : base(context)
        {
            TemplateId = templateId;
            _bindingContext = new MvxAndroidBindingContext(context, dataContext);
            _bindingContext.BindingInflate(templateId, this);
        }

        public int TemplateId { get; private set; }

        public object DataContext
        {
            get { return _bindingContext.DataContext; }
            set { _bindingContext.DataContext = value; }
        }
    }

    public class MvxListView : ListView
    {
        IEnumerable _itemsSource;

        public MvxListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var template = attrs?.GetAttributeValue(null, "MvxItemTemplate");
            ItemTemplateId = template == null ? 0 : context.Resources.ReadReference(template);
            Adapter = new MvxAdapter(context, null);
        }

        public int ItemTemplateId { get; set; }

        public ICommand ItemClick { get; set; }

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                _itemsSource = value;
                ((MvxAdapter)Adapter).ItemsSource = value;
            }
        }

        /// <summary>
        /// A new adapter gets the list's items and item template.
        /// </summary>
        public override BaseAdapter Adapter
        {
            get { return base.Adapter; }
            set
            {
                var adapter = value as MvxAdapter;
                if (adapter != null)
                {
                    adapter.ItemTemplateId = ItemTemplateId;
                    adapter.ItemsSource = _itemsSource;
                }
                base.Adapter = value;
            }
        }

        /// <summary>
        /// Taps row position: runs ItemClick with the row's item.
        /// </summary>
        public bool PerformItemClick(int position)
        {
            var item = ((MvxAdapter)Adapter).GetRawItem(position);
            if (ItemClick == null || !ItemClick.CanExecute(item))
                return false;
            ItemClick.Execute(item);
            return true;
        }
    }

    /// <summary>
    /// A choice among the items of its items source, each shown through the item template; the
    /// user's choice is raised through SelectedItemChanged.
    /// </summary>
    public abstract class MvxSelectionView : ViewGroup
    {
        readonly MvxAdapter _adapter;
        bool _dirty;

        protected MvxSelectionView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var template = attrs?.GetAttributeValue(null, "MvxItemTemplate");
            _adapter = new MvxAdapter(context, null) { ItemTemplateId = template == null ? 0 : context.Resources.ReadReference(template) };
            _adapter.DataSetChanged += (sender, e) => _dirty = true;
        }

        public IEnumerable ItemsSource
        {
            get { return _adapter.ItemsSource; }
            set { _adapter.ItemsSource = value; }
        }

        public object SelectedItem { get; set; }

        public int SelectedPosition => SelectedItem == null ? -1 : _adapter.GetPosition(SelectedItem);

        public event EventHandler SelectedItemChanged;

        public bool Select(int position)
        {
            if (!Enabled || position < 0 || position >= _adapter.Count)
                return false;
            SelectedItem = _adapter.GetRawItem(position);
            SelectedItemChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        protected int Count => _adapter.Count;

        public override bool Layout()
        {
            var changed = _dirty;
            if (_dirty)
            {
                _dirty = false;
                RemoveAllViews();
                for (var i = 0; i < _adapter.Count; i++)
                    AddView(_adapter.GetView(i, null, this));
            }
            return base.Layout() | changed;
        }
    }

    /// <summary>
    /// Like Android's spinner, one with items and no valid selection selects its first item when
    /// it is laid out.
    /// </summary>
    public class MvxSpinner : MvxSelectionView
    {
        public MvxSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override bool Layout()
        {
            var changed = base.Layout();
            if (Count > 0 && SelectedPosition < 0)
            {
                Select(0);
                changed = true;
            }
            return changed;
        }
    }

    public class MvxRadioGroup : MvxSelectionView
    {
        public MvxRadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace MvvmCross.Droid.Support.V4
{
    public class MvxFragment : Fragment, IMvxBindingContextOwner
    {
        IMvxBindingContext _bindingContext;
        IMvxViewModel _viewModel;

        public IMvxBindingContext BindingContext
        {
            get { return _bindingContext ?? (_bindingContext = new MvxAndroidBindingContext(Activity, ViewModel)); }
            set { _bindingContext = value; }
        }

        public IMvxViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                if (_bindingContext != null)
                    _bindingContext.DataContext = value;
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            _bindingContext?.ClearAllBindings();
        }
    }

    public class MvxViewPagerFragmentAdapter : FragmentPagerAdapter
    {
        readonly List<FragmentInfo> _fragments;

        public MvxViewPagerFragmentAdapter(Context context, FragmentManager fragmentManager, IEnumerable<FragmentInfo> fragments) : base(fragmentManager)
        {
            _fragments = fragments.ToList();
        }

        public override int Count => _fragments.Count;

        public override Fragment GetItem(int position)
        {
            var fragment = (MvxFragment)Activator.CreateInstance(_fragments[position].FragmentType);
            fragment.ViewModel = _fragments[position].ViewModel;
            return fragment;
        }

        public class FragmentInfo
        {
            public Type FragmentType { get; set; }
            public IMvxViewModel ViewModel { get; set; }
        }
    }
}

namespace MvvmCross.Droid.Platform
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    class CurrentTopActivity : IMvxAndroidCurrentTopActivity
    {
        public Activity Activity => Application.Current.TopActivity;
    }

    class MvxAndroidMainThreadDispatcher : IMvxMainThreadDispatcher
    {
        public bool RequestMainThreadAction(Action action)
        {
            // Runs the action at once on the calling thread, under the looper's lock; MvvmCross
            // posts it to the Android UI thread when it is called from another thread.
            Looper.MainLooper.Run(action);
            return true;
        }
    }

    /// <summary>
    /// Starts a new IoC container with the platform's services (main thread, messenger, file
    /// store, view-model loader, converters, top activity), then lets the app's setup add its
    /// own, its presenter and its converters, and initializes the app.
    /// </summary>
    public abstract class MvxAndroidSetup
    {
        protected MvxAndroidSetup(Context applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        public Context ApplicationContext { get; private set; }

        public void Initialize()
        {
            MvxSimpleIoCContainer.Initialize();
            MvxMainThreadDispatcher.Instance = new MvxAndroidMainThreadDispatcher();
            Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            Mvx.RegisterSingleton<IMvxFileStore>(new MvxFileStore(ApplicationContext.FilesDir));
            Mvx.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new CurrentTopActivity());
            var converters = new MvxValueConverterRegistry();
            Mvx.RegisterSingleton<IMvxValueConverterLookup>(converters);
            InitializeFirstChance();
            FillValueConverters(converters);
            Mvx.RegisterSingleton<IMvxViewPresenter>(CreateViewPresenter());
            CreateApp().Initialize();
            InitializeLastChance();
        }

        protected virtual void InitializeFirstChance()
        {
        }

        protected virtual void InitializeLastChance()
        {
        }

        protected abstract IMvxApplication CreateApp();

        protected abstract IMvxViewPresenter CreateViewPresenter();

        protected virtual void FillValueConverters(IMvxValueConverterRegistry registry)
        {
        }
    }
}

namespace MvvmCross.Droid.Views
{
    using MvvmCross.Droid.Platform;

    /// <summary>
    /// The launcher: runs the app's Setup (the MvxAndroidSetup of the activity's assembly), then
    /// the app start.
    /// </summary>
    public class MvxSplashScreenActivity : Activity
    {
        protected const int NoContent = 0;
        readonly int _resourceId;

        protected MvxSplashScreenActivity(int resourceId = NoContent)
        {
            _resourceId = resourceId;
        }

        protected internal override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (_resourceId != NoContent)
                SetContentView(_resourceId);
            var setupType = GetType().Assembly.GetTypes().Single(t => typeof(MvxAndroidSetup).IsAssignableFrom(t) && !t.IsAbstract);
            var setup = (MvxAndroidSetup)Activator.CreateInstance(setupType, ApplicationContext);
            // Setup and the app start run at once inside OnCreate, on the calling thread;
            // MvvmCross's splash screen runs setup on a background thread and starts the app only
            // when setup has finished.
            Looper.MainLooper.Run(() =>
            {
                setup.Initialize();
                Mvx.Resolve<IMvxAppStart>().Start();
            });
        }
    }
}
