/*
 * MvvmCross fragment that binds a list to the view model's FilterItemSource through a
 * CustomEditAdapter and adds a filter item to the action bar. The view model and the host activity
 * are kept in fields during OnCreateView and read later by OnOptionsItemSelected, so a menu
 * selection depends on the view already existing. Selecting the filter item executes
 * FilterBtnCommand on the view model and then has the activity rebuild its options menu.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Support.V4;

namespace Briletia.Droid{
    public class TensionSecretaryCircleFragment:MvxFragment{
        private View view;
        private TensionSecretaryCircleViewModel tensionSecretaryCircleViewModel;
		private MvxListView mListView;
        private BaseActivity activity;
        private CustomEditAdapter mAdapter;

        public override void OnCreate(Bundle savedInstanceState){
			base.OnCreate(savedInstanceState);
            // Opts in to options-menu callbacks; without it the filter item is never inflated.
            HasOptionsMenu = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState){
			base.OnCreateView(inflater, container, savedInstanceState);
			view = this.BindingInflate(Resource.Layout.fragment_tension_secretary_circle, null);
            // If ViewModel is not this type, the "as" cast gives null and reading ViewTitle below
            // throws.
            tensionSecretaryCircleViewModel = ViewModel as TensionSecretaryCircleViewModel;
            // Throws InvalidCastException when hosted by an activity that does not derive from
            // BaseActivity.
            activity = (BaseActivity)Activity;
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
            activity.UpdateTitle(tensionSecretaryCircleViewModel.ViewTitle);
			mListView = view.FindViewById<MvxListView>(Resource.Id.typeSelectListView);
            mAdapter = new CustomEditAdapter(Activity, BindingContext as IMvxAndroidBindingContext,tensionSecretaryCircleViewModel, tensionSecretaryCircleViewModel.FilterItemSource);
			mListView.Adapter = mAdapter;
            // Allows focusable views inside rows to take focus instead of the row consuming it.
            mListView.ItemsCanFocus = true;
			return view;
		}

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater){
			// Clearing drops any items already contributed by the activity or other fragments
			// before the filter menu is added.
			menu.Clear();
			inflater.Inflate(Resource.Menu.menu_filter_bubble, menu);
			base.OnCreateOptionsMenu(menu, inflater);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			var itemId = item.ItemId;
			if (itemId == Resource.Id.menuFilter_filter)
			{
				tensionSecretaryCircleViewModel.FilterBtnCommand.Execute();
                // Triggers a fresh OnCreateOptionsMenu pass so the menu is rebuilt after the
                // filter command runs.
                activity.SupportInvalidateOptionsMenu();
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}
	}
}
