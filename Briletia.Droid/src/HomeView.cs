/*
 * The home screen, a tile for each screen the app offers. It takes its title from HomeViewModel
 * and shows no options-menu items.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;

namespace Briletia.Droid
{
    /// <summary>
    /// ViewPresenter shows this screen as a root, clearing the back stack, and sets ViewModel
    /// before the fragment is placed, so OnCreateView can read it.
    /// </summary>
    public class HomeView : MvxFragment
    {
        private View view;
        private HomeViewModel homeViewModel;
        private BaseActivity activity;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without this, OnCreateOptionsMenu is never called, and items another screen added
            // would stay.
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // BindingInflate binds frm_home to the view model, so the tiles come from the layout's
            // bindings.
            view = this.BindingInflate(Resource.Layout.frm_home, null);
            homeViewModel = ViewModel as HomeViewModel;
            activity = (BaseActivity)Activity;
            // As a root screen it has nothing to go up to, so the up arrow is hidden.
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(false);
            activity.UpdateTitle(homeViewModel.ViewTitle);
            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            menu.Clear();
        }
    }
}
