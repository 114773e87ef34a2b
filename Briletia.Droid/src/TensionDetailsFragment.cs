/*
 * Shows one tension in detail on two swipeable tabs. OnCreateView builds a ViewPager adapter
 * holding a details page and a smart-proposals page, both bound to the same
 * TensionDetailsViewModel. It links the TabLayout to the pager and replaces each tab's content
 * with a custom header view. It then copies the selected tab's position into the view model's
 * SelectedTabIndex. The options menu is cleared, so this screen shows no action items.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;
using Android.Support.V7.App;
using Android.Support.V4.App;
using MvvmCross.Binding.Droid.Views;
using Android.Widget;
using Android.Content;

namespace Briletia.Droid
{
    public class TensionDetailsFragment : MvxFragment
    {
        private TensionDetailsViewModel tensionDetailsViewModel;
        /// <summary>
        /// Header texts are indexed by tab position, so there must be one entry per page in the
        /// fragments list.
        /// </summary>
        private readonly string[] _tabHeader = { Constants.TENSION_DETAILS_STR, Constants.SMART_PROPOSALS_STR };
        private TabLayout _tabLayout;
        private BaseActivity activity;
        
        private TabAdapter _adapter;



        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            HasOptionsMenu = true;
        }
        
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Leaves the details screen with an empty action bar menu.
            menu.Clear();
        }
              

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.frm_tension_details, null);
            tensionDetailsViewModel = ViewModel as TensionDetailsViewModel;

            activity = (BaseActivity)Activity;
            activity.UpdateTitle(tensionDetailsViewModel.ViewTitle);
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetHomeButtonEnabled(true);

            // Both pages get the same view model instance, so a change made on one tab is visible
            // on the other.
            var fragments = new List<MvxViewPagerFragmentAdapter.FragmentInfo>
            {
                new MvxViewPagerFragmentAdapter.FragmentInfo {FragmentType = typeof(TensionInDetailsFragment), ViewModel = tensionDetailsViewModel},

                new MvxViewPagerFragmentAdapter.FragmentInfo {FragmentType = typeof(TensionDetailsSPFragment), ViewModel = tensionDetailsViewModel},
            };

           
            var pager = view.FindViewById<ViewPager>(Resource.Id.viewPager);

            // ChildFragmentManager is used because the pages are fragments nested inside this
            // fragment.
            _adapter = new TabAdapter(activity, ChildFragmentManager, fragments);
            _tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabLayout);
            pager.Adapter = _adapter;
            // SetupWithViewPager creates one tab per adapter page, so it must run before the loop
            // reads TabCount.
            _tabLayout.SetupWithViewPager(pager);
            for (int i = 0; i < _tabLayout.TabCount; i++)
            {
                TabLayout.Tab tab = _tabLayout.GetTabAt(i);
                // For example, the tab at position 1 gets the header "SMART PROPOSALS".
                tab.SetCustomView(_adapter.GetTabView(i, tab.IsSelected, _tabHeader[i]));
            }

            // Only positions 0 and 1 are copied into SelectedTabIndex; any other position leaves
            // it unchanged.
            _tabLayout.TabSelected += (sender, e) =>
            {
                switch (e.Tab.Position)
                {
                   case 0:
                        tensionDetailsViewModel.SelectedTabIndex = 0;
                         break;
                  case 1:
                        tensionDetailsViewModel.SelectedTabIndex = 1;
                        break;
                 }
            };
            return view;
        }

        private class TabAdapter : MvxViewPagerFragmentAdapter
        {
            private readonly Context _context;

            public TabAdapter(Context context, Android.Support.V4.App.FragmentManager fragmentManager, IEnumerable<FragmentInfo> fragments)
                : base(context, fragmentManager, fragments)
            {
                _context = context;
            }

            /// <summary>
            /// Inflates tab_layout from the adapter's context, sets the title on its header
            /// TextView, and returns that TextView.
            /// </summary>
            public View GetTabView(int position, bool isSelected, string title)
            {
                LinearLayout llTab = (LinearLayout)LayoutInflater.From(_context).Inflate(Resource.Layout.tab_layout, null);
                TextView textViewTabHeader = (TextView)llTab.FindViewById(Resource.Id.textViewTabHeader);
                textViewTabHeader.Text = title;
                return textViewTabHeader;
            }
        }
    }
}
