/*
 * Builds the tension inbox screen. The fragment inflates its bound layout, sets the action bar
 * title and up button from TensionInboxViewModel, and attaches a CustomEditAdapter to the inbox
 * list. It also puts a filter button in the options menu. Tapping that button runs the view
 * model's FilterBtnCommand and then asks the activity to rebuild the menu.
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
    public class TensionInboxView : MvxFragment
    {
        private View view;
        private TensionInboxViewModel tensionInboxViewModel;
        private MvxListView mListView;
        private BaseActivity activity;
        private CustomEditAdapter mAdapter;
        private EditText searchEditText;

        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Without this flag Android never calls OnCreateOptionsMenu or OnOptionsItemSelected
            // for this fragment.
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            view = this.BindingInflate(Resource.Layout.frm_tension_inbox, null);
            tensionInboxViewModel = ViewModel as TensionInboxViewModel;

            // The hosting activity must be a BaseActivity, or this cast throws.
            activity = (BaseActivity)Activity;
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
            activity.UpdateTitle(tensionInboxViewModel.ViewTitle);

            mListView = view.FindViewById<MvxListView>(Resource.Id.lv_tension_inbox);
            mAdapter = new CustomEditAdapter(Activity, (MvvmCross.Binding.Droid.BindingContext.IMvxAndroidBindingContext)BindingContext, tensionInboxViewModel, tensionInboxViewModel.FilterItemSource);
            mListView.Adapter = mAdapter;
            // Lets focusable children inside a row, such as edit fields, take focus instead of the
            // row itself.
            mListView.ItemsCanFocus = true;

            searchEditText = view.FindViewById<EditText>(Resource.Id.edt_search_text);
            return view;

        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Clearing first drops items left by the activity or a previous fragment, so only
            // homemenu's entries show.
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
                    tensionInboxViewModel.FilterBtnCommand.Execute();
                    // Invalidating makes Android call OnCreateOptionsMenu again, rebuilding the
                    // menu after the filter command has run.
                    activity.SupportInvalidateOptionsMenu();
                    break;
                default:
                    return base.OnOptionsItemSelected(item);
            }
            // Returning true marks the filter tap as handled, so it is not passed on.
            return true;
        }
    }
}
