using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Briletia
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            RegisterAppStart(new AppStart());
        }
    }

    /// <summary>
    /// A user still signed in from an earlier start gets the side menu and home; anyone else the
    /// sign-in screen.
    /// </summary>
    public class AppStart : MvxNavigatingObject, IMvxAppStart
    {
        public void Start(object hint = null)
        {
            if (Mvx.Resolve<IUserPreferences>().GetBool(Constants.USER_PREFS_USER_LOGGED_IN))
            {
                ShowViewModel<SideMenuViewModel>();
                ShowViewModel<HomeViewModel>();
            }
            else
            {
                ShowViewModel<LoginViewModel>();
            }
        }
    }
}
