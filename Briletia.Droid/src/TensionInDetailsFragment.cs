/*
 * The first tab of a tension's details: its rows, listed through CustomEditAdapter so that the
 * editable ones can be changed, with the update and add-proposal buttons.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Support.V4;

namespace Briletia.Droid
{
    public class TensionInDetailsFragment : MvxFragment
    {
        private View view;
        private TensionDetailsViewModel tensionDetailsViewModel;
        private MvxListView mListView;
        private CustomEditAdapter mAdapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            view = this.BindingInflate(Resource.Layout.frm_tension_in_details, null);
            tensionDetailsViewModel = ViewModel as TensionDetailsViewModel;

            mListView = view.FindViewById<MvxListView>(Resource.Id.lv_tension_in_details);
            mAdapter = new CustomEditAdapter(Activity, (IMvxAndroidBindingContext)BindingContext, tensionDetailsViewModel, tensionDetailsViewModel.TensionDetailsItemSource);
            mListView.Adapter = mAdapter;
            mListView.ItemsCanFocus = true;
            return view;
        }
    }
}
