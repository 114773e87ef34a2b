/*
 * The app's one activity. It holds a drawer layout whose content frame shows the current screen
 * and whose drawer shows the side menu. Screens are fragments placed by the presenter; a root
 * screen (home, sign-in) clears the back stack, any other is added to it so that back or a "pop"
 * request returns to the screen before.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Support.V7.App;

namespace Briletia.Droid
{
    [Activity(Label = "Briletia")]
    public class BaseActivity : AppCompatActivity
    {
        private DrawerLayout drawerLayout;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_base);
            drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
        }

        public void UpdateTitle(string title)
        {
            SupportActionBar.Title = title;
        }

        public void ShowFragment(Fragment fragment, bool isRoot)
        {
            if (isRoot)
            {
                while (SupportFragmentManager.PopBackStackImmediate())
                {
                }
            }
            var transaction = SupportFragmentManager.BeginTransaction().Replace(Resource.Id.content_frame, fragment);
            if (!isRoot)
            {
                transaction.AddToBackStack(null);
            }
            transaction.Commit();
            drawerLayout.CloseDrawers();
        }

        /// <summary>
        /// Puts the side menu in the drawer; null empties the drawer.
        /// </summary>
        public void ShowMenu(Fragment fragment)
        {
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.navigation_frame, fragment).Commit();
        }

        public void CloseScreen()
        {
            SupportFragmentManager.PopBackStackImmediate();
        }

        public override void OnBackPressed()
        {
            if (drawerLayout.IsDrawerOpen(GravityCompat.Start))
            {
                drawerLayout.CloseDrawers();
            }
            else
            {
                base.OnBackPressed();
            }
        }
    }
}
