/*
 * The second tab of a tension's details: its smart proposals, each row opening that proposal,
 * or a note that there are none.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;

namespace Briletia.Droid
{
    public class TensionDetailsSPFragment : MvxFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.frm_tension_details_sp, null);
        }
    }
}
