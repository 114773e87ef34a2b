/*
 * Shows the user's own proposals. The fragment binds frm_my_proposal, titles the action bar from
 * MyProposalViewModel and lists rows through CustomEditAdapter. It also offers a filter action,
 * which runs FilterBtnCommand and then forces the options menu to be rebuilt, in that order.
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
using Android.Content;
using Acr.UserDialogs;

namespace Briletia.Droid
{
    public class MyProposalView : MvxFragment
    {
        private View view;
        private MyProposalViewModel myProposalViewModel;
        private MvxListView mListView;
        private BaseActivity activity;
        private CustomEditAdapter mAdapter;

        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Needed so this fragment contributes the filter entry to the action bar.
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            view = this.BindingInflate(Resource.Layout.frm_my_proposal, null);
            myProposalViewModel = ViewModel as MyProposalViewModel;

            // Assumes a BaseActivity host, which is where UpdateTitle and SupportActionBar come
            // from.
            activity = (BaseActivity)Activity;
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
            activity.UpdateTitle(myProposalViewModel.ViewTitle);

            // The list is found by the lv_tension_inbox id, so frm_my_proposal must declare a list
            // with that id or FindViewById returns null.
            mListView = view.FindViewById<MvxListView>(Resource.Id.lv_tension_inbox);
            mAdapter = new CustomEditAdapter(Activity, (MvvmCross.Binding.Droid.BindingContext.IMvxAndroidBindingContext)BindingContext, myProposalViewModel, myProposalViewModel.FilterItemSource);
            mListView.Adapter = mAdapter;
            // Lets controls inside a row receive focus and touches.
            mListView.ItemsCanFocus = true;

            return view;

        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Clearing before inflating keeps the menu from piling up items each time it is
            // rebuilt.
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
                    myProposalViewModel.FilterBtnCommand.Execute();
                    // The menu rebuild follows the command, so any menu state the command changed
                    // is shown.
                    activity.SupportInvalidateOptionsMenu();
                    break;

                default:
                    // Other items, such as the up button, go to the base handling.
                    return base.OnOptionsItemSelected(item);
            }
            return true;
        }
    }
}
