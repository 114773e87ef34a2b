/*
 * Supplies three pieces of the Android shell: a side-menu fragment, a menu-row adapter, and a
 * settings store. The fragment inflates its layout, fills a list from the view model's
 * HomeScreenMenuItems and loads the user's photo cropped to a circle. The adapter renders each
 * menu row from one fixed template and sets its text colour. The store keeps int, long, bool and
 * string settings in SharedPreferences. The fragment tells the adapter to refresh whenever the
 * view model reports that HomeScreenMenuItems changed.
 * All preference methods share one private preferences file, so a key written by a Set call is
 * read back by the matching Get call.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Bumptech.Glide;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Briletia;
using ModernHttpClient;

namespace Briletia.Droid
{
    public class SideMenuView : MvxFragment
    {
        private SideMenuViewModel currentVM;
        private MenuAdapter adapter;
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflating with a null root makes the layout's own root the fragment view, and that
            // view is what OnCreateView returns.
            var view = this.BindingInflate(Resource.Layout.frm_side_menu, null);
            // The view model is cast to SideMenuViewModel and then used without a null check, so a
            // view model of any other type throws further down.
            currentVM = ViewModel as SideMenuViewModel;
            var menuListView = view.FindViewById<MvvmCross.Binding.Droid.Views.MvxListView>(Resource.Id.menuListView);
            // The adapter's rows come from the items the layout binds, HomeScreenMenuItems.
            adapter = new MenuAdapter(Activity, (MvvmCross.Binding.Droid.BindingContext.IMvxAndroidBindingContext)BindingContext);
            menuListView.Adapter = adapter;
            ImageView imageView = view.FindViewById<ImageView>(Resource.Id.iv_profile_image);
            // Glide loads UserImageUrl asynchronously and applies a circle crop before placing the
            // picture in the profile image view.
            Glide.With(Activity).Load(currentVM.UserImageUrl).Apply(Com.Bumptech.Glide.Request.RequestOptions.CircleCropTransform()).Into(imageView);
            // Subscribing here lets a later change to HomeScreenMenuItems redraw the rows through
            // the PropertyChanged handler below.
            currentVM.PropertyChanged += PropertyChanged;
            return view;
        }

        public override void OnDestroyView()
        {
            // The handler is removed with the view it redraws; OnCreateView adds it again for the
            // next view.
            currentVM.PropertyChanged -= PropertyChanged;
            base.OnDestroyView();
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property names are ignored; only HomeScreenMenuItems triggers a redraw of the
            // menu rows.
            if (e.PropertyName.Equals("HomeScreenMenuItems"))
            {
                if (adapter != null)
                {
                    adapter.NotifyDataSetChanged();
                }
            }
        }
    }

    /// <summary>
    /// Menu list adapter whose GetView inspects each row's MenuViewItem.
    /// </summary>
    public class MenuAdapter : MvvmCross.Binding.Droid.Views.MvxAdapter
    {
        public MenuAdapter(Android.Content.Context context, MvvmCross.Binding.Droid.BindingContext.IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var itemview = base.GetView(position, convertView, parent);

            var title = itemview.FindViewById<TextView>(Resource.Id.tv_tension_name);
            // The row is looked up among the base adapter's own items, which follow the bound
            // HomeScreenMenuItems; an entry that is not a MenuViewItem leaves item null, and the
            // next line then throws.
            var item = GetRawItem(position) as MenuViewItem;
            if (item.ShowAsHighlated)
            {
                title.SetTextColor(Android.Graphics.Color.ParseColor(ColorCodes.DARK_BLUE_COLOR));
            }
            else
            {
                title.SetTextColor(Android.Graphics.Color.ParseColor(ColorCodes.DARK_BLUE_COLOR));
            }

            return itemview;
        }

        protected override View GetBindableView(View convertView, object dataContext, int templateId)
        {
            // Every row uses cv_navigation_item, whatever templateId is passed in.
            return base.GetBindableView(convertView, dataContext, Resource.Layout.cv_navigation_item);
        }
    }

    /// <summary>
    /// Settings store over Android SharedPreferences in the private file named
    /// AndroidUserPreferences; each call opens the file by name, and within the process Android
    /// returns the same instance for the same name.
    /// </summary>
    public class AndroidUserPreferences : IUserPreferences
    {
        public void SetInt(string key, int value)
        {
            var pref = Application.Context.GetSharedPreferences(Constants.USER_PREFS_FILE, FileCreationMode.Private);
            var editor = pref.Edit();
            editor.PutInt(key, value);
            // Commit writes synchronously before the method returns, so a following Get sees the
            // new value.
            editor.Commit();
        }

        public int GetInt(string key)
        {
            var pref = Application.Context.GetSharedPreferences(Constants.USER_PREFS_FILE, FileCreationMode.Private);
            // A missing key returns 0, so a caller cannot tell an unset key from a stored zero.
            return pref.GetInt(key, 0);
        }

        public void SetLong(string key, long value)
        {
            var pref = Application.Context.GetSharedPreferences(Constants.USER_PREFS_FILE, FileCreationMode.Private);
            var editor = pref.Edit();
            editor.PutLong(key, value);
            editor.Commit();
        }

        public long GetLong(string key)
        {
            var pref = Application.Context.GetSharedPreferences(Constants.USER_PREFS_FILE, FileCreationMode.Private);
            // A missing key returns 0 here as well.
            return pref.GetLong(key, 0);
        }

        public void SetBool(string key, bool value)
        {
            var pref = Application.Context.GetSharedPreferences(Constants.USER_PREFS_FILE, FileCreationMode.Private);
            var editor = pref.Edit();
            editor.PutBoolean(key, value);
            editor.Commit();
        }

        public bool GetBool(string key)
        {
            var pref = Application.Context.GetSharedPreferences(Constants.USER_PREFS_FILE, FileCreationMode.Private);
            // A missing key reads as false.
            return pref.GetBoolean(key, false);
        }

        public void SetString(string key, string value)
        {
            var pref = Application.Context.GetSharedPreferences(Constants.USER_PREFS_FILE, FileCreationMode.Private);
            var editor = pref.Edit();
            editor.PutString(key, value);
            editor.Commit();
        }

        public string GetString(string key)
        {
            var pref = Application.Context.GetSharedPreferences(Constants.USER_PREFS_FILE, FileCreationMode.Private);
            // A missing key reads as an empty string, not null.
            return pref.GetString(key, "");
        }
    }
}
