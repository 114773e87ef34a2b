/*
 * A smart proposal on one page: its tension's rows, then the proposal's own rows, each listed
 * through CustomEditAdapter so that the editable ones can be changed, with update and comments.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Support.V4;

namespace Briletia.Droid
{
    /// <summary>
    /// Pushed onto the back stack by ViewPresenter, so back or a "pop" request returns to the
    /// screen that opened it.
    /// </summary>
    public class ProposalDetailsView : MvxFragment
    {
        private View view;
        private ProposalDetailsViewModel proposalDetailsViewModel;
        private BaseActivity activity;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Needed for OnCreateOptionsMenu to be called.
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Both lists live in frm_proposal_details, so they can be found only after this
            // inflate.
            view = this.BindingInflate(Resource.Layout.frm_proposal_details, null);
            proposalDetailsViewModel = ViewModel as ProposalDetailsViewModel;
            activity = (BaseActivity)Activity;
            // Shows the up arrow, since this screen sits over another.
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
            activity.UpdateTitle(proposalDetailsViewModel.ViewTitle);

            // Two separate adapters share one binding context and view model: this one lists
            // TensionDetailsItemSource, the next one ProposalDetailsItemSource.
            var tensionList = view.FindViewById<MvxListView>(Resource.Id.lv_tension_rows);
            tensionList.Adapter = new CustomEditAdapter(Activity, (IMvxAndroidBindingContext)BindingContext, proposalDetailsViewModel, proposalDetailsViewModel.TensionDetailsItemSource);
            // Set on each list, so fields in either one can take focus and be edited.
            tensionList.ItemsCanFocus = true;

            var proposalList = view.FindViewById<MvxListView>(Resource.Id.lv_proposal_rows);
            proposalList.Adapter = new CustomEditAdapter(Activity, (IMvxAndroidBindingContext)BindingContext, proposalDetailsViewModel, proposalDetailsViewModel.ProposalDetailsItemSource);
            proposalList.ItemsCanFocus = true;

            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Clearing leaves no items from an earlier screen in the menu.
            menu.Clear();
        }
    }
}
