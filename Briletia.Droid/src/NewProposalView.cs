/*
 * The form that adds a smart proposal to a tension: its rows, listed through CustomEditAdapter,
 * with submit and close.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Support.V4;

namespace Briletia.Droid
{
    /// <summary>
    /// ViewPresenter adds this screen to the back stack, so back or a "pop" request returns to the
    /// screen that opened it.
    /// </summary>
    public class NewProposalView : MvxFragment
    {
        private View view;
        private NewProposalViewModel newProposalViewModel;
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
            view = this.BindingInflate(Resource.Layout.frm_new_proposal, null);
            newProposalViewModel = ViewModel as NewProposalViewModel;
            activity = (BaseActivity)Activity;
            // The up arrow is shown because the screen sits over another one.
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
            activity.UpdateTitle(newProposalViewModel.ViewTitle);

            // The list sits inside the inflated layout, so it is looked up after BindingInflate.
            var newProposalList = view.FindViewById<MvxListView>(Resource.Id.lv_new_proposal);
            // The view model must already be read, because the adapter takes both it and its
            // NewPropItemSource along with the fragment's binding context.
            newProposalList.Adapter = new CustomEditAdapter(Activity, (IMvxAndroidBindingContext)BindingContext, newProposalViewModel, newProposalViewModel.NewPropItemSource);
            // Lets the fields inside rows, such as AcCustomDateTextView, take focus and typing
            // instead of the row as a whole.
            newProposalList.ItemsCanFocus = true;

            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Clearing drops any items an earlier screen put in the menu.
            menu.Clear();
        }
    }
}
