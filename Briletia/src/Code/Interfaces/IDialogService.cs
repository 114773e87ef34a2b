/*
 * Declares a dialog contract: an awaitable alert, a loading indicator shown and hidden by separate
 * calls, and a two-option action sheet whose callbacks may be left null.
 */
using System;
using System.Threading.Tasks;

namespace Briletia.Code.Interfaces
{
    public interface IDialogService
    {
        Task ShowAlertAsync(string message, string title, string buttonText);
        void ShowLoading(string loadingText = null);
        void HideLoading();
        void ShowActionSheetAlert(string title, string cancelstr, string item1, string item2, Action item1Clicked = null, Action item2Clicked = null);
    }
}
