using Xunit;

namespace Briletia.Tests
{
    public class ScreenTests
    {
        [Fact]
        public void A_posted_suggestion_joins_the_list_and_an_empty_one_is_refused()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                Assert.Contains("[1] Send a weekly digest of due tensions | Ravi Kumar", phone.Do("tap btn_suggestions"));
                Assert.Contains("btn_post: <Post Suggestion>", phone.Do("tap btn_create"));
                Assert.Contains("! Please enter valid Suggestion", phone.Do("tap btn_post"));
                Assert.Contains("! Suggestions cannot exceed 200 characters", phone.Do("type edt_suggestion " + new string('x', 201), "tap btn_post"));

                var screen = phone.Do("type edt_suggestion More parking", "tap btn_post");
                Assert.StartsWith("# Suggestions Zone", screen);
                Assert.Contains("! Suggestion posted successfully", screen);
                Assert.Contains("[0] More parking | Asha Rao", screen);
            }
        }

        [Fact]
        public void Tension_analytics_counts_each_status_and_a_status_opens_the_inbox()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                var screen = phone.Do("tap btn_tension_analytics");
                Assert.StartsWith("# Tension Analytics", screen);
                Assert.Contains("[0] Not Due | 1 | 12 | 1.5 | <VIEW>", screen);
                Assert.Contains("[1] Due | 1 | 4 | 0.8 | <VIEW>", screen);
                Assert.Contains("[3] Dropped | 1 | 3 | 0.4 | <VIEW>", screen);

                Assert.StartsWith("# Tension Inbox", phone.Do("row lv_results 1"));
            }
        }
    }
}
