using Xunit;

namespace Briletia.Tests
{
    public class ListScreenTests
    {
        [Fact]
        public void Tension_inbox_lists_the_users_tensions_and_its_filter_opens()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                var screen = phone.Do("tap btn_tension_inbox");
                Assert.StartsWith("# Tension Inbox  (up)", screen);
                Assert.Contains("menu: action_home_filter \"Filter\"", screen);
                Assert.Contains("[1] (due) | TEN-0002 | Gearbox oil leak on line 3 | Assembly Line | Asha Rao", screen);
                Assert.DoesNotContain("lv_tension_inbox", screen);

                screen = phone.Do("menu action_home_filter");
                Assert.Contains("[0] Group | {*Select | Operations | Support}", screen);
                Assert.Contains("btn_filter_submit: <SUBMIT>", screen);
                Assert.DoesNotContain("lv_results", screen);
            }
        }
    }
}
