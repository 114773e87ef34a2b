/*
 * Covers start-up and sign-in through Phone, covering the refusals, the network switch, an HTML
 * page in place of a reply, and sign-out with its confirming sheet. The assembly attribute turns
 * off parallel tests for every class, because each TestService binds the same loopback URL picked
 * once per run. The last test uses AndroidUserPreferences directly, building Application twice on
 * one folder to act as a restart.
 */
using System;
using System.IO;
using Android.App;
using Briletia.Droid;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Briletia.Tests
{
    public class StartTests
    {
        [Fact]
        public void Signing_in_shows_home_and_the_side_menu_with_the_user()
        {
            using (var phone = new Phone())
            {
                Assert.StartsWith("# Sign In", phone.Screen);
                Assert.StartsWith("# Tension-Proposal Management", phone.SignIn());
                Assert.Contains("btn_tension_inbox: <TENSION INBOX>", phone.Screen);

                phone.Do("drawer");
                // Line matches on the start after trimming, so the whole drawer line is compared.
                Assert.Equal("tv_user_name: asha", phone.Line("tv_user_name"));
                Assert.Equal("tv_designation: Dept: Quality, Location: Pune", phone.Line("tv_designation"));
                Assert.Contains("[12] (res:proposals) | Proposal Resp Person", phone.Screen);
            }
        }

        [Fact]
        public void A_wrong_password_or_kind_is_refused()
        {
            using (var phone = new Phone())
            {
                // A wrong password leaves the phone on Sign In.
                Assert.Contains("! Invalid User Name/Password", phone.SignIn("asha", "wrong"));
                Assert.StartsWith("# Sign In", phone.Screen);
                // A GLOBALID signs in only under the Global ID kind.
                Assert.Contains("! Invalid User Name/Password", phone.SignIn("0001001", "asha123"));
                // Option 1 of rg_login_type is the Global ID kind, under which the same id is
                // accepted.
                phone.Do("pick rg_login_type 1");
                Assert.StartsWith("# Tension-Proposal Management", phone.SignIn("0001001", "asha123"));
            }
        }

        [Fact]
        public void Without_a_network_sign_in_alerts_and_stays()
        {
            using (var phone = new Phone())
            {
                phone.Do("network off");
                // The alert text comes straight from Constants.NO_NETWORK.
                Assert.Contains("! " + Constants.NO_NETWORK, phone.SignIn());
                Assert.StartsWith("# Sign In", phone.Screen);
                phone.Do("network on");
                Assert.StartsWith("# Tension-Proposal Management", phone.SignIn());
            }
        }

        [Fact]
        public void A_page_in_place_of_the_services_reply_is_shown_as_its_error()
        {
            using (var phone = new Phone(replies: TestService.Replies("NllIS_UserLogin", "<html><body>Service Unavailable</body></html>", "text/html")))
            {
                // The HTML page from the login method ends in a general error, and sign-in stays
                // put.
                Assert.Contains("! Something wrong happened, please try again.", phone.SignIn());
                Assert.StartsWith("# Sign In", phone.Screen);
            }
        }

        [Fact]
        public void Signing_out_asks_first_and_the_next_start_shows_sign_in()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                // Restart keeps the data folder, so a signed-in user goes straight to home.
                Assert.StartsWith("# Tension-Proposal Management", phone.Restart());

                Assert.Contains("sheet SIGN OUT: 0 CANCEL | 1 SIGN OUT", phone.Do("drawer", "tap btn_sign_out"));
                // Sheet option 0 cancels and leaves the drawer open with the user.
                Assert.Contains("tv_user_name: asha", phone.Do("sheet 0"));
                Assert.StartsWith("# Sign In", phone.Do("tap btn_sign_out", "sheet 1"));
                // After sign-out has been confirmed, a restart goes back to Sign In.
                Assert.StartsWith("# Sign In", phone.Restart());
            }
        }

        [Fact]
        public void Settings_keep_each_type_across_starts_and_default_when_missing()
        {
            var folder = Path.Combine(Path.GetTempPath(), "briletia-" + Guid.NewGuid().ToString("N"));
            new Application(typeof(Setup).Assembly, folder);
            var preferences = new AndroidUserPreferences();
            preferences.SetInt("i", 7);
            preferences.SetLong("l", 1L << 40);
            preferences.SetBool("b", true);
            preferences.SetString("s", "text");

            // A second Application on the same folder plays a new start, so the values must come
            // from storage.
            new Application(typeof(Setup).Assembly, folder);
            var again = new AndroidUserPreferences();
            Assert.Equal(7, again.GetInt("i"));
            Assert.Equal(1L << 40, again.GetLong("l"));
            Assert.True(again.GetBool("b"));
            Assert.Equal("text", again.GetString("s"));
            // Missing keys read as the type's default: 0, 0L, false and an empty string.
            Assert.Equal(0, again.GetInt("none"));
            Assert.Equal(0L, again.GetLong("none"));
            Assert.False(again.GetBool("none"));
            Assert.Equal("", again.GetString("none"));
            Directory.Delete(folder, true);
        }
    }
}
