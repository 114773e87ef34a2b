// Stand-ins for Acr.UserDialogs (alerts, the loading indicator and action sheets, kept for the
// device to show and answer) and for Glide (the image view is given the address; nothing is
// fetched).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Widget;

namespace Acr.UserDialogs
{
    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action)
        {
            Text = text;
            Action = action;
        }

        public string Text { get; private set; }
        public Action Action { get; private set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; private set; }
        public ActionSheetOption Cancel { get; private set; }
        public IList<ActionSheetOption> Options { get; } = new List<ActionSheetOption>();

        public ActionSheetConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public ActionSheetConfig SetCancel(string text = null, Action action = null)
        {
            Cancel = new ActionSheetOption(text ?? "Cancel", action);
            return this;
        }

        public ActionSheetConfig Add(string text, Action action = null)
        {
            Options.Add(new ActionSheetOption(text, action));
            return this;
        }
    }

    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null);
        void ShowLoading(string title = null);
        void HideLoading();
        IDisposable ActionSheet(ActionSheetConfig config);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new Dialogs();
    }

    /// <summary>
    /// The dialogs on screen: alerts waiting to be dismissed, the loading indicator and the
    /// action sheet waiting for a choice.
    /// </summary>
    public class Dialogs : IUserDialogs
    {
        readonly List<Tuple<string, TaskCompletionSource<bool>>> _alerts = new List<Tuple<string, TaskCompletionSource<bool>>>();

        public bool Loading { get; private set; }

        public ActionSheetConfig Sheet { get; private set; }

        /// <summary>
        /// The title and OK text are dropped, and the task completes only when DismissAlerts is
        /// called, not when a user closes an alert.
        /// </summary>
        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            var shown = new TaskCompletionSource<bool>();
            lock (_alerts)
                _alerts.Add(Tuple.Create(message, shown));
            return shown.Task;
        }

        /// <summary>
        /// The alerts shown since the last call, each dismissed.
        /// </summary>
        public IList<string> DismissAlerts()
        {
            var messages = new List<string>();
            lock (_alerts)
            {
                foreach (var alert in _alerts)
                {
                    messages.Add(alert.Item1);
                    alert.Item2.TrySetResult(true);
                }
                _alerts.Clear();
            }
            return messages;
        }

        public void ShowLoading(string title = null)
        {
            Loading = true;
        }

        public void HideLoading()
        {
            Loading = false;
        }

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            Sheet = config;
            // Returns null, unlike Acr.UserDialogs, whose result closes the sheet when disposed.
            return null;
        }

        /// <summary>
        /// Answers the sheet: 0 is its cancel button, 1 and on its options.
        /// </summary>
        public bool Choose(int option)
        {
            var sheet = Sheet;
            if (sheet == null || option < 0 || option > sheet.Options.Count)
                return false;
            Sheet = null;
            (option == 0 ? sheet.Cancel : sheet.Options[option - 1])?.Action?.Invoke();
            return true;
        }
    }
}

namespace Com.Bumptech.Glide.Request
{
    public class RequestOptions
    {
        public static RequestOptions CircleCropTransform()
        {
            return new RequestOptions();
        }
    }
}

namespace Com.Bumptech.Glide
{
    using Com.Bumptech.Glide.Request;

    public class Glide
    {
        public static RequestManager With(Context context)
        {
            return new RequestManager();
        }
    }

    public class RequestManager
    {
        public RequestBuilder Load(string url)
        {
            return new RequestBuilder(url);
        }
    }

    public class RequestBuilder
    {
        readonly string _url;

        internal RequestBuilder(string url)
        {
            _url = url;
        }

        public RequestBuilder Apply(RequestOptions options)
        {
            // The options, such as the circle crop, are ignored, where Glide applies them to the
            // image it loads.
            return this;
        }

        public void Into(ImageView view)
        {
            view.ImageUrl = _url;
        }
    }
}
