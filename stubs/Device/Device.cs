// Stand-in for the phone: plays the host's part for the Android app and no more. It starts the
// app's launcher activity, lets the app's background work settle, lays the screen out as Android
// would when it draws, and shows it as text; it takes touches one a line:
//   tap ID | type ID TEXT | type LIST N TEXT | row LIST N | pick LIST N ITEM | pick ID ITEM |
//   date LIST N dd MMM yyyy | menu ID | sheet N | back | drawer | quit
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
using Looper = Android.OS.Looper;

namespace Briletia.Device
{
    public sealed class Device : IDisposable
    {
        readonly Assembly app = Assembly.Load("BriletiaDroid");
        readonly Application application;
        readonly Dialogs dialogs = new Dialogs();

        public Device(string dataDirectory)
        {
            HttpWatch.Listen();
            UserDialogs.Instance = dialogs;
            application = new Application(app, dataDirectory);
        }

        /// <summary>
        /// Starts the launcher activity and shows the first screen.
        /// </summary>
        public string Start()
        {
            var launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            application.StartActivity(launcher);
            return Screen();
        }

        /// <summary>
        /// Carries out one touch and shows the screen after it.
        /// </summary>
        public string Touch(string line)
        {
            string refused = null;
            Looper.MainLooper.Run(() =>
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

        public void Dispose()
        {
            WaitIdle();
        }

        Activity Activity => application.TopActivity;

        string Act(string[] words)
        {
            var rest = string.Join(" ", words.Skip(2));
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
        /// Waits until the app has nothing loading, no request in flight, no work queued and no
        /// change on the main thread for a while.
        /// </summary>
        void WaitIdle()
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            long handled = -1;
            var quiet = 0;
            while (quiet < 6 && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(25);
                var busy = dialogs.Loading || HttpWatch.InFlight > 0 || ThreadPool.PendingWorkItemCount > 0 || Looper.MainLooper.Handled != handled;
                handled = Looper.MainLooper.Handled;
                quiet = busy ? 0 : quiet + 1;
            }
        }

        /// <summary>
        /// Lays the screen out until it settles, then shows it.
        /// </summary>
        public string Screen()
        {
            for (var pass = 0; pass < 20; pass++)
            {
                WaitIdle();
                var changed = false;
                Looper.MainLooper.Run(() => changed = Activity?.ContentView != null && Activity.ContentView.Layout());
                if (!changed)
                    break;
            }
            string screen = null;
            Looper.MainLooper.Run(() => screen = Print());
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
    /// Counts the app's HTTP requests in flight, from the runtime's own events.
    /// </summary>
    sealed class HttpWatch : EventListener
    {
        static int inFlight;
        static HttpWatch instance;

        public static void Listen()
        {
            instance = instance ?? new HttpWatch();
        }

        public static int InFlight => Volatile.Read(ref inFlight);

        protected override void OnEventSourceCreated(EventSource eventSource)
        {
            if (eventSource.Name == "System.Net.Http")
                EnableEvents(eventSource, EventLevel.Informational);
        }

        protected override void OnEventWritten(EventWrittenEventArgs eventData)
        {
            if (eventData.EventName == "RequestStart")
                Interlocked.Increment(ref inFlight);
            else if (eventData.EventName == "RequestStop")
                Interlocked.Decrement(ref inFlight);
        }
    }
}
