/*
 * The sign-in screen: the sign-in kind, user name, password and the sign-in button. It takes its
 * title from LoginViewModel and shows no options-menu items.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;

namespace Briletia.Droid
{
    public class LoginView : MvxFragment
    {
        private View view;
        private LoginViewModel loginViewModel;
        private BaseActivity activity;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            view = this.BindingInflate(Resource.Layout.frm_login, null);
            loginViewModel = ViewModel as LoginViewModel;
            activity = (BaseActivity)Activity;
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(false);
            activity.UpdateTitle(loginViewModel.ViewTitle);
            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            menu.Clear();
        }
    }
}
