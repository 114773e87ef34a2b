/*
 * Builds the proposal inbox. The fragment inflates frm_proposal_inbox, takes its title from
 * ProposalInboxViewModel, feeds the list through CustomEditAdapter and adds a filter action to the
 * action bar. Choosing the filter runs FilterBtnCommand, then invalidates the menu so that Android
 * builds it again.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V4;
using Android.Support.V7.App;
using Android.Support.V4.App;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Android.Widget;

namespace Briletia.Droid
{
    public class ProposalInboxView : MvxFragment
    {
        private View view;
        private ProposalInboxViewModel proposalInboxViewModel;
        private MvxListView mListView;
        private BaseActivity activity;
        private CustomEditAdapter mAdapter;

        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Opts this fragment into the options menu callbacks below.
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            view = this.BindingInflate(Resource.Layout.frm_proposal_inbox, null);
            proposalInboxViewModel = ViewModel as ProposalInboxViewModel;

            // Cast to BaseActivity for its UpdateTitle method; any other host activity throws
            // here.
            activity = (BaseActivity)Activity;
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
            activity.UpdateTitle(proposalInboxViewModel.ViewTitle);

            // Relies on frm_proposal_inbox giving its list the id lv_tension_inbox.
            mListView = view.FindViewById<MvxListView>(Resource.Id.lv_tension_inbox);
            mAdapter = new CustomEditAdapter(Activity, (MvvmCross.Binding.Droid.BindingContext.IMvxAndroidBindingContext)BindingContext, proposalInboxViewModel, proposalInboxViewModel.FilterItemSource);
            mListView.Adapter = mAdapter;
            // Allows focusable widgets inside rows to receive focus.
            mListView.ItemsCanFocus = true;
            return view;

        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Removing existing items first keeps each rebuild from adding a second copy of
            // homemenu.
            menu.Clear();
            inflater.Inflate(Resource.Menu.homemenu, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int id = item.ItemId;
            switch (id)
            {
                case Resource.Id.action_home_filter:
                    proposalInboxViewModel.FilterBtnCommand.Execute();
                    // Invalidation triggers a fresh OnCreateOptionsMenu after the filter command
                    // has run.
                    activity.SupportInvalidateOptionsMenu();
                    break;

                default:
                    return base.OnOptionsItemSelected(item);
            }
            // True tells Android the tap was consumed.
            return true;
        }
    }
}
