/*
 * The suggestions zone: every suggestion posted, newest first, and a button to post one. It takes
 * its title from SuggestionsViewModel and shows no options-menu items.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;

namespace Briletia.Droid
{
    /// <summary>
    /// Pushed onto the back stack by ViewPresenter, so back or a "pop" request returns to the
    /// screen before it.
    /// </summary>
    public class SuggestionsView : MvxFragment
    {
        private View view;
        private SuggestionsViewModel suggestionsViewModel;
        private BaseActivity activity;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Needed for OnCreateOptionsMenu to be called and clear the menu.
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // BindingInflate binds frm_suggestions to the view model, so the list of suggestions
            // and the post button come from its bindings.
            view = this.BindingInflate(Resource.Layout.frm_suggestions, null);
            suggestionsViewModel = ViewModel as SuggestionsViewModel;
            activity = (BaseActivity)Activity;
            // Shows the up arrow, since this screen opens over another.
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
            activity.UpdateTitle(suggestionsViewModel.ViewTitle);
            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Clears any items left in the menu by an earlier screen.
            menu.Clear();
        }
    }
}
