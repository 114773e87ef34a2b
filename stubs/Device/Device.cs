// Stand-in for the phone: plays the host's part for the Android app and no more. It starts the
// app's launcher activity, waits until the app's work has ended, lays the screen out as Android
// would when it draws, and shows it as text; it takes touches one a line:
//   tap ID | type ID TEXT | type LIST N TEXT | row LIST N | pick LIST N ITEM | pick ID ITEM |
//   date LIST N dd MMM yyyy | menu ID | sheet N | back | drawer | network on | network off | quit
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Acr.UserDialogs;
using Android.App;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Droid.Views;
using Plugin.Connectivity;
using Looper = Android.OS.Looper;

namespace Briletia.Device
{
    public sealed class Device : IDisposable
    {
        readonly Assembly app = Assembly.Load("BriletiaDroid");
        readonly Application application;
        readonly Dialogs dialogs = new Dialogs();

        /// <summary>
        /// The words each touch takes at the least.
        /// </summary>
        static readonly Dictionary<string, int> WordsTaken = new Dictionary<string, int> { { "tap", 2 }, { "type", 2 }, { "row", 3 }, { "pick", 3 }, { "date", 6 }, { "menu", 2 }, { "sheet", 2 }, { "network", 2 } };

        public Device(string dataDirectory)
        {
            AppWork.Listen();
            UserDialogs.Instance = dialogs;
            Network.IsConnected = true;
            application = new Application(app, dataDirectory);
        }

        /// <summary>
        /// Starts the launcher activity and shows the first screen.
        /// </summary>
        public string Start()
        {
            var launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            AppWork.Run(() => application.StartActivity(launcher));
            return Screen();
        }

        /// <summary>
        /// Carries out one touch and shows the screen after it.
        /// </summary>
        public string Touch(string line)
        {
            string refused = null;
            OnMainThread(() =>
            {
                try
                {
                    refused = Act(line.Trim().Split(' '));
                }
                catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is ArgumentException)
                {
                    refused = e.Message;
                }
            });
            return (refused == null ? "" : "? " + refused + "\n") + Screen();
        }

        /// <summary>
        /// Runs code of the app's on its main thread, as a caller in the app would, and shows the
        /// screen after it.
        /// </summary>
        public string Run(Action action)
        {
            OnMainThread(action);
            return Screen();
        }

        public void Dispose()
        {
            AppWork.WaitEnd();
        }

        /// <summary>
        /// Whether the app has closed its last screen.
        /// </summary>
        public bool Closed => Activity == null;

        Activity Activity => application.TopActivity;

        static ConnectivityImplementation Network => (ConnectivityImplementation)CrossConnectivity.Current;

        /// <summary>
        /// Runs an action on the app's main thread, as the app's work.
        /// </summary>
        static void OnMainThread(Action action)
        {
            AppWork.Run(() => Looper.MainLooper.Run(action));
        }

        string Act(string[] words)
        {
            var rest = string.Join(" ", words.Skip(2));
            int taken;
            if (WordsTaken.TryGetValue(words[0], out taken) && words.Length < taken)
                return words[0] + " lacks its words";
            switch (words[0])
            {
                case "tap":
                    return Find(words[1]).PerformClick() ? null : "nothing happens";
                case "type":
                    var field = Find(words[1]);
                    int row;
                    if (field is ListView && words.Length > 2 && int.TryParse(words[2], out row))
                        return Type(Row(field, row).Descendants().OfType<EditText>().FirstOrDefault(v => v.IsShown), string.Join(" ", words.Skip(3)));
                    return Type(field as EditText, rest);
                case "row":
                    var list = Find(words[1]);
                    var position = int.Parse(words[2]);
                    if (list is TabLayout)
                    {
                        ((TabLayout)list).SelectTab(position);
                        return null;
                    }
                    if (list is MvxListView && ((MvxListView)list).PerformItemClick(position))
                        return null;
                    return Row(list, position).Descendants().Any(v => v.IsShown && v.PerformClick()) ? null : "nothing happens";
                case "pick":
                    var target = Find(words[1]);
                    if (target is ListView)
                        return Pick(Row(target, int.Parse(words[2])).Descendants().OfType<MvxSelectionView>().FirstOrDefault(v => v.IsShown), string.Join(" ", words.Skip(3)));
                    return Pick(target as MvxSelectionView, rest);
                case "date":
                    var date = DateTime.ParseExact(string.Join(" ", words.Skip(3)), "dd MMM yyyy", CultureInfo.InvariantCulture);
                    if (!Row(Find(words[1]), int.Parse(words[2])).Descendants().Any(v => v.IsShown && v.PerformClick() && DatePickerDialog.Showing != null))
                        return "no date to pick there";
                    DatePickerDialog.Showing.Pick(date);
                    return null;
                case "menu":
                    var item = Activity.OptionsMenu.FindItem(Id(words[1])) ?? throw new InvalidOperationException("no menu item " + words[1]);
                    Activity.OnOptionsItemSelected(item);
                    return null;
                case "sheet":
                    return dialogs.Choose(int.Parse(words[1])) ? null : "no such sheet option";
                case "back":
                    Activity.OnBackPressed();
                    return null;
                case "drawer":
                    Activity.ContentView.Descendants().OfType<DrawerLayout>().Single().OpenDrawer(GravityCompat.Start);
                    return null;
                case "network":
                    if (words[1] != "on" && words[1] != "off")
                        return "the network is on or off";
                    Network.IsConnected = words[1] == "on";
                    return null;
                default:
                    return "unknown touch " + words[0];
            }
        }

        static string Type(EditText field, string text)
        {
            return field != null && field.EnterText(text) ? null : "no field to type in";
        }

        static string Pick(MvxSelectionView selector, string item)
        {
            if (selector == null)
                return "nothing to pick there";
            int index;
            if (!int.TryParse(item, out index))
                index = Enumerable.Range(0, selector.ChildCount).FirstOrDefault(i => Text(selector.GetChildAt(i)) == item, -1);
            return selector.Select(index) ? null : "cannot pick " + item;
        }

        static View Row(View list, int position)
        {
            var rows = list as ViewGroup;
            if (rows == null || position < 0 || position >= rows.ChildCount)
                throw new InvalidOperationException("no row " + position);
            return rows.GetChildAt(position);
        }

        int Id(string name)
        {
            var id = application.Resources.GetIdentifier(name, "id");
            return id != 0 ? id : throw new InvalidOperationException("no id " + name);
        }

        View Find(string name)
        {
            var id = Id(name);
            return ShownViews(Activity.ContentView).FirstOrDefault(v => v.Id == id) ?? throw new InvalidOperationException(name + " is not on screen");
        }

        /// <summary>
        /// The views on screen: the shown ones, and of a drawer layout the drawer when it is open,
        /// else the content.
        /// </summary>
        static IEnumerable<View> ShownViews(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                yield break;
            yield return view;
            foreach (var child in ShownChildren(view))
                foreach (var shown in ShownViews(child))
                    yield return shown;
        }

        static IEnumerable<View> ShownChildren(View view)
        {
            var drawer = view as DrawerLayout;
            return drawer == null ? view.Children.ToList() : new List<View> { drawer.GetChildAt(drawer.IsOpen ? 1 : 0) };
        }

        /// <summary>
        /// Lays the screen out until it settles, then shows it.
        /// </summary>
        string Screen()
        {
            for (var pass = 0; pass < 20; pass++)
            {
                AppWork.WaitEnd();
                var changed = false;
                OnMainThread(() => changed = Activity?.ContentView != null && Activity.ContentView.Layout());
                if (!changed)
                    break;
            }
            string screen = null;
            OnMainThread(() => screen = Print());
            return screen;
        }

        string Print()
        {
            if (Activity == null)
                return "(the app is closed)\n";
            var lines = new List<string>();
            var compat = Activity as AppCompatActivity;
            lines.Add("# " + (compat?.SupportActionBar.Title ?? Activity.Title) + (compat?.SupportActionBar.DisplayHomeAsUp == true ? "  (up)" : ""));
            var menu = Activity.OptionsMenu.Items;
            if (menu.Count > 0)
                lines.Add("menu: " + string.Join(", ", menu.Select(i => Name(i.ItemId) + " \"" + i.Title + "\"")));
            Describe(Activity.ContentView, lines, "");
            lines.AddRange(dialogs.DismissAlerts().Select(a => "! " + a));
            var sheet = dialogs.Sheet;
            if (sheet != null)
                lines.Add("sheet " + sheet.Title + ": 0 " + sheet.Cancel.Text + string.Concat(sheet.Options.Select((o, i) => " | " + (i + 1) + " " + o.Text)));
            if (DatePickerDialog.Showing != null)
                lines.Add("date picker: " + DatePickerDialog.Showing.Date.ToString("dd MMM yyyy", CultureInfo.InvariantCulture));
            if (dialogs.Loading)
                lines.Add("(loading)");
            return string.Join("\n", lines) + "\n";
        }

        string Name(int id)
        {
            return id > 0 ? application.Resources.GetResourceEntryName(id) : null;
        }

        void Describe(View view, List<string> lines, string indent)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                return;
            var name = Name(view.Id);
            var label = name == null ? "" : name + ": ";
            if (view is ListView || view is TabLayout)
            {
                var group = (ViewGroup)view;
                lines.Add(indent + label + (group.ChildCount == 0 ? "(empty)" : ""));
                for (var i = 0; i < group.ChildCount; i++)
                    lines.Add(indent + "  [" + i + "] " + (view is TabLayout && ((TabLayout)view).SelectedTabPosition == i ? "* " : "") + Text(group.GetChildAt(i)));
            }
            else if (view is MvxSelectionView || !(view is ViewGroup))
            {
                var text = Text(view);
                if (name != null || text.Length > 0)
                    lines.Add(indent + label + text);
            }
            else
            {
                foreach (var child in ShownChildren(view))
                    Describe(child, lines, indent);
            }
        }

        /// <summary>
        /// A view as one line: the texts of what it shows, buttons in angle brackets, fields in
        /// square brackets, images by name, choices with the chosen one starred.
        /// </summary>
        static string Text(View view)
        {
            if (view.Visibility != ViewStates.Visible)
                return "";
            var selector = view as MvxSelectionView;
            if (selector != null && selector.ChildCount > 0)
                return "{" + string.Join(" | ", Enumerable.Range(0, selector.ChildCount).Select(i => (i == selector.SelectedPosition ? "*" : "") + Text(selector.GetChildAt(i)))) + "}" + (view.Enabled ? "" : " (off)");
            if (selector != null)
                return "";
            if (view is Button)
                return "<" + ((Button)view).Text + ">";
            if (view is EditText)
            {
                var field = (EditText)view;
                return "[" + (string.IsNullOrEmpty(field.Text) ? field.Hint ?? "" : field.Text) + "]" + (field.Enabled && field.Focusable ? "" : field.Enabled ? " (pick)" : " (off)");
            }
            if (view is TextView)
                return ((TextView)view).Text ?? "";
            if (view is ImageView)
            {
                var image = (ImageView)view;
                return "(" + (image.DrawableId != 0 ? Application.Current.Resources.GetResourceEntryName(image.DrawableId) : image.ImageUrl) + ")";
            }
            return string.Join(" | ", view.Children.Select(Text).Where(t => t.Length > 0));
        }
    }

    /// <summary>
    /// The app's work, from the runtime's own events: the app runs in an execution context of its
    /// own, which flows into all it starts. Its work lasts while a thread runs in that context, a
    /// task scheduled from it has not run, or a request or connection it opened is still open.
    /// </summary>
    sealed class AppWork : EventListener
    {
        static readonly AsyncLocal<object> App = new AsyncLocal<object>(OnContextChanged);
        static readonly ManualResetEventSlim Changed = new ManualResetEventSlim();
        static readonly HashSet<string> Open = new HashSet<string>();
        static readonly ExecutionContext Context = NewContext();
        static int running;
        static int requests;
        static AppWork instance;

        public static void Listen()
        {
            instance = instance ?? new AppWork();
        }

        /// <summary>
        /// Runs an action as the app's work.
        /// </summary>
        public static void Run(Action action)
        {
            ExecutionContext.Run(Context, _ => action(), null);
        }

        /// <summary>
        /// Waits until the app's work has ended and the thread pool has no work queued; the queue
        /// has no signal of its own, so it is looked at again while it holds work.
        /// </summary>
        public static void WaitEnd()
        {
            while (true)
            {
                Changed.Reset();
                var queued = ThreadPool.PendingWorkItemCount > 0;
                if (!queued && Ended)
                    return;
                Changed.Wait(queued ? 10 : Timeout.Infinite);
            }
        }

        static bool Ended
        {
            get
            {
                lock (Open)
                    return Volatile.Read(ref running) == 0 && Volatile.Read(ref requests) == 0 && Open.Count == 0;
            }
        }

        static ExecutionContext NewContext()
        {
            ExecutionContext context = null;
            ExecutionContext.Run(ExecutionContext.Capture(), _ =>
            {
                App.Value = new object();
                context = ExecutionContext.Capture();
            }, null);
            return context;
        }

        static void OnContextChanged(AsyncLocalValueChangedArgs<object> change)
        {
            if ((change.PreviousValue == null) != (change.CurrentValue == null))
                Change(ref running, change.CurrentValue != null ? 1 : -1);
        }

        static void Change(ref int count, int by)
        {
            Interlocked.Add(ref count, by);
            Changed.Set();
        }

        protected override void OnEventSourceCreated(EventSource eventSource)
        {
            if (eventSource.Name == "System.Net.Http")
                EnableEvents(eventSource, EventLevel.Informational);
            else if (eventSource.Name == "System.Threading.Tasks.TplEventSource")
                EnableEvents(eventSource, EventLevel.Informational, TaskKeywords);
        }

        /// <summary>
        /// The task source's keywords Tasks (0x2) and TaskStops (0x40): tasks scheduled and run.
        /// </summary>
        const EventKeywords TaskKeywords = (EventKeywords)0x42;

        protected override void OnEventWritten(EventWrittenEventArgs eventData)
        {
            switch (eventData.EventName)
            {
                case "RequestStart":
                    Change(ref requests, 1);
                    break;
                case "RequestStop":
                    Change(ref requests, -1);
                    break;
                case "TaskScheduled":
                    Opened(eventData, "task ", "TaskID");
                    break;
                case "TaskCompleted":
                    Closed(eventData, "task ", "TaskID");
                    break;
                case "ConnectionEstablished":
                    Opened(eventData, "connection ", "connectionId");
                    break;
                case "ConnectionClosed":
                    Closed(eventData, "connection ", "connectionId");
                    break;
            }
        }

        static string Key(EventWrittenEventArgs eventData, string kind, string idName)
        {
            return kind + eventData.Payload[eventData.PayloadNames.IndexOf(idName)];
        }

        /// <summary>
        /// Keeps what the app opens; events come on the thread that writes them, so the app's
        /// context tells its own.
        /// </summary>
        static void Opened(EventWrittenEventArgs eventData, string kind, string idName)
        {
            if (App.Value == null)
                return;
            lock (Open)
                Open.Add(Key(eventData, kind, idName));
            Changed.Set();
        }

        static void Closed(EventWrittenEventArgs eventData, string kind, string idName)
        {
            bool removed;
            lock (Open)
                removed = Open.Remove(Key(eventData, kind, idName));
            if (removed)
                Changed.Set();
        }
    }
}
