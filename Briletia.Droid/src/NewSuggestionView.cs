/*
 * The form that posts a suggestion or a comment, as NewSuggestionViewModel sets it up: the key
 * text, the text field with its hint and the post button.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;

namespace Briletia.Droid
{
    public class NewSuggestionView : MvxFragment
    {
        private View view;
        private NewSuggestionViewModel newSuggestionViewModel;
        private BaseActivity activity;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            view = this.BindingInflate(Resource.Layout.frm_new_suggestion, null);
            newSuggestionViewModel = ViewModel as NewSuggestionViewModel;
            activity = (BaseActivity)Activity;
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
            activity.UpdateTitle(newSuggestionViewModel.ViewTitle);
            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            menu.Clear();
        }
    }
}
