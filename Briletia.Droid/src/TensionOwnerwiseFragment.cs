/*
 * MvvmCross fragment that lists the view model's FilterItemSource through a CustomEditAdapter and
 * offers a filter menu item. OnCreateView stores the view model and the hosting activity in
 * fields, and OnOptionsItemSelected reads both, so the menu handler relies on the view having been
 * created first. Choosing the filter item runs the view model's FilterBtnCommand and then asks the
 * activity to rebuild the options menu.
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
    public class TensionOwnerwiseFragment:MvxFragment{
        private View view;
        private TensionOwnerwiseViewModel tensionOwnerwiseViewModel;
		private MvxListView mListView;
        private BaseActivity activity;
        private CustomEditAdapter mAdapter;

        public override void OnCreate(Bundle savedInstanceState){
			base.OnCreate(savedInstanceState);
            // Without this the framework never calls OnCreateOptionsMenu, and the filter item
            // would not appear.
            HasOptionsMenu = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState){
			base.OnCreateView(inflater, container, savedInstanceState);
			view = this.BindingInflate(Resource.Layout.fragment_tension_ownerwise, null);
            tensionOwnerwiseViewModel = ViewModel as TensionOwnerwiseViewModel;
            activity = (BaseActivity)Activity;
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
            activity.UpdateTitle(tensionOwnerwiseViewModel.ViewTitle);
			mListView = view.FindViewById<MvxListView>(Resource.Id.typeSelectListView);
            // The adapter gets the binding context and view model as well as the items, so rows
            // are bound against this screen's view model.
            mAdapter = new CustomEditAdapter(Activity, BindingContext as IMvxAndroidBindingContext,tensionOwnerwiseViewModel, tensionOwnerwiseViewModel.FilterItemSource);
			mListView.Adapter = mAdapter;
            // Lets views inside list rows receive focus rather than only the rows themselves.
            mListView.ItemsCanFocus = true;
			return view;
		}

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater){
			// Clearing first removes items added by the activity or earlier fragments, so only the
			// filter menu remains.
			menu.Clear();
			inflater.Inflate(Resource.Menu.menu_filter_bubble, menu);
			base.OnCreateOptionsMenu(menu, inflater);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			var itemId = item.ItemId;
			if (itemId == Resource.Id.menuFilter_filter)
			{
				tensionOwnerwiseViewModel.FilterBtnCommand.Execute();
                // Invalidating makes the framework call OnCreateOptionsMenu again, rebuilding the
                // menu after the command has run.
                activity.SupportInvalidateOptionsMenu();
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}
	}
}
