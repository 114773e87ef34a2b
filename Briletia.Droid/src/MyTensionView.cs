/*
 * Lists the tensions the user raised. The fragment inflates frm_my_tension, sets the up button and
 * title from MyTensionsViewModel, and binds the list through CustomEditAdapter. It places
 * homemenu's filter button in the action bar. A filter tap executes FilterBtnCommand and then has
 * the activity recreate the menu.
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
    public class MyTensionView : MvxFragment
    {
        private View view;
        private MyTensionsViewModel myTensionsViewModel;
        private MvxListView mListView;
        private BaseActivity activity;
        private CustomEditAdapter mAdapter;

        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Required for Android to route menu creation and taps to this fragment.
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            view = this.BindingInflate(Resource.Layout.frm_my_tension, null);
            myTensionsViewModel = ViewModel as MyTensionsViewModel;

            // The host must derive from BaseActivity, or this cast throws.
            activity = (BaseActivity)Activity;
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
            activity.UpdateTitle(myTensionsViewModel.ViewTitle);
            
            // frm_my_tension must contain a list with the lv_tension_inbox id, or the next lines
            // fail on null.
            mListView = view.FindViewById<MvxListView>(Resource.Id.lv_tension_inbox);
            mAdapter = new CustomEditAdapter(Activity, (MvvmCross.Binding.Droid.BindingContext.IMvxAndroidBindingContext)BindingContext, myTensionsViewModel, myTensionsViewModel.FilterItemSource);
            mListView.Adapter = mAdapter;
            // Lets edit fields within rows take focus ahead of the row.
            mListView.ItemsCanFocus = true;

            return view;

        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Starting from an empty menu avoids duplicate entries when the menu is rebuilt.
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
                    myTensionsViewModel.FilterBtnCommand.Execute();
                    // Causes OnCreateOptionsMenu to run again once the command has finished.
                    activity.SupportInvalidateOptionsMenu();
                    break;

                default:
                    // Items other than the filter, including the up button, fall back to the base
                    // behaviour.
                    return base.OnOptionsItemSelected(item);
            }
            return true;
        }
    }
}
