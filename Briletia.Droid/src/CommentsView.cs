/*
 * MvvmCross fragment for the comments screen: it inflates a bound layout, shows the up arrow in
 * the hosting activity's action bar, titles the screen from the view model and clears the options
 * menu so no menu items are shown.
 */
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;

namespace Briletia.Droid{
    public class CommentsView:MvxFragment{
        private View view;
        private CommentsViewModel commentsViewModel;
        private BaseActivity activity;
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
            // Required for OnCreateOptionsMenu below to be called at all, which is what empties
            // the menu.
            HasOptionsMenu = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
            view = this.BindingInflate(Resource.Layout.fragment_comments_view, null);
            // An "as" cast yields null for any other view model type, which then makes the title
            // line throw NullReferenceException.
            commentsViewModel = ViewModel as CommentsViewModel;
            // Hard cast throws InvalidCastException if the host activity is not a BaseActivity.
            activity = (BaseActivity)Activity;
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
            activity.UpdateTitle(commentsViewModel.ViewTitle);
            return view;
		}

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            menu.Clear();
        }
    }
}
