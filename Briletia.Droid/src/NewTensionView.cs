/*
 * Provides the form for raising a new tension, plus the list adapter shared by every list screen.
 * The fragment binds frm_new_tension, lists NewTensionItemSource through CustomEditAdapter and
 * hides all options-menu items. It redraws the visible rows whenever the view model reports a
 * change to NewTensionItemSource. CustomEditAdapter chooses a row layout from each ListViewItem's
 * CellType in GetBindableView and passes Date and EditText rows to their AcCustomDateTextView. It
 * also reports a view type per row so that Android recycles views only between rows of the same
 * type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.OS;
using Android.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V4;
using Android.Support.V7.App;
using Android.Support.V4.App;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Android.Widget;
using Android.App;
using Android.Content;
using Android.Util;
using Acr.UserDialogs;

namespace Briletia.Droid
{
    public class NewTensionView : MvxFragment
    {
        private View view;
        private NewTensionViewModel newTensionViewModel;
        private MvxListView mListView;
        private BaseActivity activity;
        private CustomEditAdapter mAdapter;

        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The subscription happens in OnCreate, so ViewModel must already be set and be an
            // MvxNotifyPropertyChanged, or the cast throws.
            HasOptionsMenu = true;
            ((MvxNotifyPropertyChanged)ViewModel).PropertyChanged += OnPropertyChanged;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            view = this.BindingInflate(Resource.Layout.frm_new_tension, null);
            newTensionViewModel = ViewModel as NewTensionViewModel;

            mListView = view.FindViewById<MvxListView>(Resource.Id.lv_new_tension);

            activity = (BaseActivity)Activity;
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
            activity.UpdateTitle(newTensionViewModel.ViewTitle);
            
            mAdapter = new CustomEditAdapter(Activity, (MvvmCross.Binding.Droid.BindingContext.IMvxAndroidBindingContext)BindingContext, newTensionViewModel, newTensionViewModel.NewTensionItemSource);
            mListView.Adapter = mAdapter;
            // Lets edit fields inside rows take focus so the user can type into them.
            mListView.ItemsCanFocus = true;
            
            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Clearing without inflating anything leaves the form screen with no options-menu
            // items.
            menu.Clear();
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only NewTensionItemSource triggers a redraw, and the handler relies on OnCreateView
            // having already set mListView.
            if (e.PropertyName.Equals("NewTensionItemSource"))
            {
                // InvalidateViews makes the list run GetView again for the visible rows, so they
                // pick up the new items.
                mListView.InvalidateViews();

            }
        }

    }

    /// <summary>
    /// Adapter used by the inbox, my-items and new-tension lists; every item it shows must be a
    /// ListViewItem, because GetBindableView and GetItemViewType cast without checks.
    /// </summary>
    internal class CustomEditAdapter : MvxAdapter
    {
        public CustomEditAdapter(Context context, MvvmCross.Binding.Droid.BindingContext.IMvxAndroidBindingContext bindingContext, BaseViewModel _baseViewModel, System.Collections.IList itemSource) : base(context, bindingContext)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return base.GetView(position, convertView, parent);
        }

        protected override View GetBindableView(View convertView, object dataContext, int templateId)
        {
            //The template id is what your current item will be, should it not already exist 
            //as a cached/recycled view, will be used to inflate from the regular Layout engine

            //Bindings etc. should still take affect
            var listItem = (ListViewItem)dataContext;

            // Cell types with no branch here, such as RoundImageCell, Date and EditDate, keep the
            // templateId the base adapter passed in; for example, a Drop row inflates
            // di_drop_tension and an ImageCell row inflates customtext.
            if (listItem.CellType == CellTypes.MultiImageCell || listItem.CellType == CellTypes.SecondaryHeaderCell)
            {
                templateId = Resource.Layout.customlabel;
            }
            else if (listItem.CellType == CellTypes.ImageCell || listItem.CellType == CellTypes.TertiaryHeaderCell)
            {
                templateId = Resource.Layout.customtext;
            }
            else if (listItem.CellType == CellTypes.IconTextCell)
            {
                templateId = Resource.Layout.customicontext;
            }
            else if (listItem.CellType == CellTypes.TensionNameAliasCell)
            {
                templateId = Resource.Layout.customtensionnamealiasview;
            }
            else if (listItem.CellType == CellTypes.EditText)
            {
                templateId = Resource.Layout.customedittext;
            }
            else if (listItem.CellType == CellTypes.Drop)
            {
                templateId = Resource.Layout.di_drop_tension;
            }

            // The base call reuses convertView when one is given, otherwise it inflates
            // templateId, and either way binds the view to dataContext.
            var cachedView = base.GetBindableView(convertView, dataContext, templateId);
            // Date and EditText rows must have a custdateview in their layout; its DataContext is
            // set to the row item on every call so that a reused view points at the current item.
            if (listItem.CellType == CellTypes.Date || listItem.CellType == CellTypes.EditText)
            {
                var textView = cachedView.FindViewById<AcCustomDateTextView>(Resource.Id.custdateview);
                textView.DataContext = listItem;
            }
            return cachedView;
        }

        /// <summary>
        /// Must be greater than every value GetItemViewType returns, which range from 0 to 5.
        /// </summary>
        public override int ViewTypeCount { get => 6; }

        /// <summary>
        /// Android hands a recycled convertView only to rows of the same type; cell types not
        /// listed here, including header, icon-text and tension-alias cells, fall into type 1
        /// alongside MultiImageCell.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var viewObject = (ListViewItem)GetRawItem(position);
            if (viewObject.CellType == CellTypes.RoundImageCell)
            {
                return 0;
            }
            else if (viewObject.CellType == CellTypes.MultiImageCell)
            {
                return 1;
            }
            else if (viewObject.CellType == CellTypes.ImageCell)
            {
                return 2;
            }
            else if (viewObject.CellType == CellTypes.EditDate)
            {
                return 3;
            }
            else if (viewObject.CellType == CellTypes.EditText)
            {
                return 4;
            }
            else if (viewObject.CellType == CellTypes.Drop)
            {
                return 5;
            }
            else
            {
                return 1;
            }
        }
    }
}
