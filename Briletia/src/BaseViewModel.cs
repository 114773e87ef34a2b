using MvvmCross.Core.ViewModels;

namespace Briletia
{
    /// <summary>
    /// Base of every screen's view model; the fragments show ViewTitle in the action bar.
    /// </summary>
    public class BaseViewModel : MvxViewModel
    {
        string _ViewTitle;
        public string ViewTitle
        {
            get { return _ViewTitle; }
            set
            {
                _ViewTitle = value;
                RaisePropertyChanged(() => ViewTitle);
            }
        }
    }
}
