/*
 * Turns the view models' dialog calls into calls on the IDialogService in the Mvx container,
 * resolved again on every call, so a service must be registered before the first dialog is shown;
 * each method passes its arguments on unchanged.
 */
using System;
using Briletia.Code.Interfaces;
using MvvmCross.Platform;

namespace Briletia
{
    /// <summary>
    /// The dialogs the view models show, each handed to the platform's registered IDialogService.
    /// </summary>
    public static class UserDialog
    {
        static IDialogService Service
        {
            get { return Mvx.Resolve<IDialogService>(); }
        }

        public static void ShowAlert(string message)
        {
            // The returned task is not awaited, so ShowAlert returns before the alert is
            // dismissed.
            Service.ShowAlertAsync(message, null, "OK");
        }

        public static void ShowDialog(string text = null)
        {
            Service.ShowLoading(text);
        }

        public static void HideDialog()
        {
            Service.HideLoading();
        }

        public static void ShowActionSheetAlert(string title, string cancelstr, string item1, string item2, Action item1Clicked = null, Action item2Clicked = null)
        {
            Service.ShowActionSheetAlert(title, cancelstr, item1, item2, item1Clicked, item2Clicked);
        }
    }
}
