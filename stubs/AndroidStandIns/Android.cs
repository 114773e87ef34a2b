// Stand-in for the Android platform: the application and its context, activities with their
// options menu, resources read from the app's Resources folder by the ids of its generated
// Resource class, SharedPreferences kept in an XML file per name, the main thread, colours and
// the date picker dialog.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.OS
{
    /// <summary>
    /// Holds nothing and has no members, unlike Android's Bundle, which is a map of saved values;
    /// StartActivity always passes null for it.
    /// </summary>
    public class Bundle
    {
    }

    /// <summary>
    /// The main thread: actions handed to it run one at a time, on whichever thread hands them.
    /// </summary>
    public sealed class Looper
    {
        public static Looper MainLooper { get; } = new Looper();

        public void Run(Action action)
        {
            lock (this)
            {
                action();
            }
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceName, string attribute);
    }

    /// <summary>
    /// The attributes of one layout element, by local name.
    /// </summary>
    public class XmlAttributeSet : IAttributeSet
    {
        readonly Dictionary<string, string> _values;

        public XmlAttributeSet(XElement element)
        {
            _values = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToDictionary(a => a.Name.LocalName, a => a.Value);
        }

        public string GetAttributeValue(string namespaceName, string attribute)
        {
            string value;
            return _values.TryGetValue(attribute, out value) ? value : null;
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public byte A, R, G, B;

        public static Color ParseColor(string colorString)
        {
            // Any leading '#' is dropped and a string without one is still read as hex, and colour
            // names such as "red" fail to parse, unlike Android's ParseColor, which needs the '#'
            // for hex and accepts those names.
            var hex = colorString.TrimStart('#');
            var argb = Convert.ToUInt32(hex.Length == 6 ? "FF" + hex : hex, 16);
            return new Color { A = (byte)(argb >> 24), R = (byte)(argb >> 16), G = (byte)(argb >> 8), B = (byte)argb };
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// Maps the ids of the app's generated Resource class to the files of its Resources folder.
    /// </summary>
    public class Resources
    {
        readonly string _folder;
        readonly Dictionary<int, string> _names = new Dictionary<int, string>();
        readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

        public Resources(Assembly app)
        {
            _folder = Path.Combine(Path.GetDirectoryName(app.Location), "Resources");
            var resource = app.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            foreach (var kind in resource.GetNestedTypes())
            {
                foreach (var field in kind.GetFields().Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                {
                    var type = kind.Name.ToLowerInvariant();
                    var id = (int)field.GetRawConstantValue();
                    _names[id] = type + "/" + field.Name;
                    _ids[type + "/" + field.Name] = id;
                }
            }
        }

        public string GetResourceEntryName(int id)
        {
            string name;
            // An id that is not known gives null in this stub, unlike Android, which throws a
            // not-found exception.
            return _names.TryGetValue(id, out name) ? name.Substring(name.IndexOf('/') + 1) : null;
        }

        public int GetIdentifier(string name, string defType)
        {
            int id;
            return _ids.TryGetValue(defType + "/" + name, out id) ? id : 0;
        }

        /// <summary>
        /// Reads "@+id/name", "@id/name" or "@layout/name" into its id.
        /// </summary>
        public int ReadReference(string reference)
        {
            var parts = reference.TrimStart('@', '+').Split('/');
            return GetIdentifier(parts[1], parts[0]);
        }

        public XElement GetXml(int id)
        {
            return XDocument.Load(Path.Combine(_folder, _names[id] + ".xml")).Root;
        }
    }
}

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public class Context
    {
        public virtual Resources Resources => Android.App.Application.Current.Resources;

        public string FilesDir => Android.App.Application.Current.FilesDir;

        public Context ApplicationContext => Android.App.Application.Current;

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return Android.App.Application.Current.Preferences(name);
        }

        public void StartActivity(Type type)
        {
            Android.App.Application.Current.StartActivity(type);
        }
    }

    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        bool GetBoolean(string key, bool defValue);
        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    /// <summary>
    /// One preferences file, kept as Android does: an XML map of typed entries.
    /// </summary>
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string _path;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public SharedPreferences(string path)
        {
            _path = path;
            if (!File.Exists(path))
                return;
            foreach (var entry in XDocument.Load(path).Root.Elements())
            {
                var key = (string)entry.Attribute("name");
                switch (entry.Name.LocalName)
                {
                    case "int": _values[key] = (int)entry.Attribute("value"); break;
                    case "long": _values[key] = (long)entry.Attribute("value"); break;
                    case "boolean": _values[key] = (bool)entry.Attribute("value"); break;
                    default: _values[key] = entry.Value; break;
                }
            }
        }

        T Get<T>(string key, T defValue)
        {
            lock (_values)
            {
                object value;
                // A key that holds a value of another type gives the default here, unlike Android,
                // whose typed getters throw a class cast exception for it.
                return _values.TryGetValue(key, out value) && value is T ? (T)value : defValue;
            }
        }

        ISharedPreferencesEditor Put(string key, object value)
        {
            lock (_values)
                _values[key] = value;
            return this;
        }

        /// <summary>
        /// The editor is the preferences object itself, so each Put is readable at once and Commit
        /// only writes the file; on Android, edits made through an editor are seen only after
        /// commit or apply.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public long GetLong(string key, long defValue) => Get(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public string GetString(string key, string defValue) => Get(key, defValue);
        public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
        public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
        public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
        public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

        public bool Commit()
        {
            lock (_values)
            {
                var map = new XElement("map", _values.Select(v => v.Value is string
                    ? new XElement("string", new XAttribute("name", v.Key), v.Value)
                    : new XElement(v.Value is bool ? "boolean" : v.Value is long ? "long" : "int", new XAttribute("name", v.Key), new XAttribute("value", v.Value.ToString().ToLowerInvariant()))));
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                new XDocument(map).Save(_path);
            }
            return true;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    /// <summary>
    /// The running app: its resources, its private files folder, its preferences and its stack of
    /// activities, the top one on screen.
    /// </summary>
    public class Application : Context
    {
        readonly Dictionary<string, ISharedPreferences> _preferences = new Dictionary<string, ISharedPreferences>();
        readonly List<Activity> _activities = new List<Activity>();
        readonly Resources _resources;

        public Application(Assembly app, string dataDirectory)
        {
            _resources = new Resources(app);
            DataDirectory = dataDirectory;
            Directory.CreateDirectory(Path.Combine(dataDirectory, "files"));
            Current = this;
        }

        public static Application Current { get; private set; }

        public static Context Context => Current;

        public string DataDirectory { get; private set; }

        public new string FilesDir => Path.Combine(DataDirectory, "files");

        public override Resources Resources => _resources;

        public Activity TopActivity => _activities.LastOrDefault();

        internal ISharedPreferences Preferences(string name)
        {
            lock (_preferences)
            {
                ISharedPreferences preferences;
                if (!_preferences.TryGetValue(name, out preferences))
                    _preferences[name] = preferences = new SharedPreferences(Path.Combine(DataDirectory, "shared_prefs", name + ".xml"));
                return preferences;
            }
        }

        public new void StartActivity(Type type)
        {
            // The activity is built and its OnCreate runs at once, with no saved state; Android
            // starts an activity later and also runs OnStart and OnResume.
            var activity = (Activity)Activator.CreateInstance(type);
            _activities.Add(activity);
            activity.OnCreate(null);
        }

        internal void Finished(Activity activity)
        {
            _activities.Remove(activity);
        }
    }

    public class Activity : Context
    {
        IMenu _menu;

        public View ContentView { get; private set; }

        public string Title { get; set; }

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public MenuInflater MenuInflater => new MenuInflater(this);

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public void SetContentView(int layoutResID)
        {
            ContentView = LayoutInflater.Inflate(layoutResID, null);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return ContentView?.FindViewById<T>(id);
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        /// <summary>
        /// The options menu as it stands, built anew after each invalidation.
        /// </summary>
        public IMenu OptionsMenu
        {
            get
            {
                if (_menu == null)
                {
                    var menu = new Menu();
                    OnCreateOptionsMenu(menu);
                    _menu = menu;
                }
                return _menu;
            }
        }

        public void InvalidateOptionsMenu()
        {
            _menu = null;
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void Finish()
        {
            // Only takes the activity off the stack, and no OnPause, OnStop or OnDestroy runs, as
            // it would on Android.
            Application.Current.Finished(this);
        }
    }

    /// <summary>
    /// Shows a date to pick; the date chosen is handed to the callback when the user confirms.
    /// </summary>
    public class DatePickerDialog
    {
        readonly EventHandler<DateSetEventArgs> _callBack;

        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth)
        {
            _callBack = callBack;
            Date = new DateTime(year, monthOfYear + 1, dayOfMonth);
        }

        /// <summary>
        /// The dialog on screen, if any.
        /// </summary>
        public static DatePickerDialog Showing { get; private set; }

        public DateTime Date { get; private set; }

        public void Show()
        {
            Showing = this;
        }

        public void Pick(DateTime date)
        {
            Showing = null;
            Date = date;
            _callBack(this, new DateSetEventArgs(date));
        }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DateTime date)
            {
                Date = date;
            }

            public DateTime Date { get; private set; }
        }
    }
}
