/*
 * Shows the view models' alerts, loading indicator and action sheets through Acr.UserDialogs.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Briletia.Code.Interfaces;

namespace Briletia.Droid
{
    /// <summary>
    /// Keeps no state of its own: each method forwards to the shared UserDialogs.Instance, and
    /// Setup registers one instance of this class for every view model.
    /// </summary>
    public class DialogService : IDialogService
    {
        public Task ShowAlertAsync(string message, string title, string buttonText)
        {
            // The library's task is returned as is, so a caller that awaits it resumes only once
            // the alert is dismissed.
            return UserDialogs.Instance.AlertAsync(message, title, buttonText);
        }

        /// <summary>
        /// A null loadingText is passed through to the library unchanged.
        /// </summary>
        public void ShowLoading(string loadingText = null)
        {
            UserDialogs.Instance.ShowLoading(loadingText);
        }

        public void HideLoading()
        {
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// An empty second item is left off the sheet.
        /// </summary>
        public void ShowActionSheetAlert(string title, string cancelstr, string item1, string item2, Action item1Clicked = null, Action item2Clicked = null)
        {
            // The first item is always added, even if empty; either callback may be null.
            var config = new ActionSheetConfig().SetTitle(title).SetCancel(cancelstr).Add(item1, item1Clicked);
            if (!string.IsNullOrEmpty(item2))
            {
                config.Add(item2, item2Clicked);
            }
            // Returns at once; the chosen item's action runs later, when the user taps it.
            UserDialogs.Instance.ActionSheet(config);
        }
    }
}
