/*
 * Checks which screen each row, tab and button opens and which records that screen then shows,
 * reading the screens through the same scripted `Phone` as the job tests. Analytics rows, whether
 * of tensions or proposals, open an inbox filtered to match the row. One test reads a new tension
 * straight back from the service through `HttpBase.GetHttpResponse` to confirm the owner stored
 * with it. Another shows that a proposal update validates the proposal's own quantity field.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Briletia.Tests
{
    public class NavigationTests
    {
        [Fact]
        public void Rows_open_the_tension_or_proposal_they_show()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                // Row 1 of My Tensions is TEN-0002, so its details carry that tension's name.
                Assert.Contains("[1] Tension Name | [Gearbox oil leak on line 3]", phone.Do("tap btn_my_tensions", "row lv_results 1"));

                // Tab 1 of the tension lists its proposal, which then opens by its row.
                Assert.Contains("[0] (due) | PROP-0002 | Replace the shaft seals", phone.Do("row tabLayout 1"));
                Assert.Contains("[1] Smart Proposal | [Replace the shaft seals]", phone.Do("row lv_smart_proposals 0"));

                // Three backs step from the proposal, through the tension and the list, to home.
                phone.Do("back", "back", "back");
                var screen = phone.Do("tap btn_my_proposals", "row lv_results 0");
                Assert.Contains("[0] Proposal No | [PROP-0002] (off)", screen);
                // The proposal's own value (the tension's is 0.8).
                Assert.Contains("[7] Value in Lac | [0.5]", screen);

                phone.Do("back", "back");
                // The inbox opens the same proposal as My Proposals does.
                Assert.Contains("[0] Proposal No | [PROP-0002] (off)", phone.Do("tap btn_proposal_inbox", "row lv_results 0"));
            }
        }

        [Fact]
        public void Add_proposal_opens_the_form_for_the_tensions_circle()
        {
            using (var phone = new Phone())
            {
                phone.SignIn("meera", "meera123");
                // The form opened from Meera's tension fixes the circle to the tension's "Stores"
                // and marks it "(off)". The Responsible list holds the same three Stores members
                // as the new-tension form.
                var screen = phone.Do("tap btn_my_tensions", "row lv_results 0", "tap btn_add_proposal");
                Assert.StartsWith("# Add Smart Proposal", screen);
                Assert.Contains("[1] Circle | [Stores] (off)", screen);
                Assert.Contains("[2] Responsible | {*Select | Meera Iyer | John Dsouza | Li Wen}", screen);
            }
        }

        [Fact]
        public void Tension_analytics_rows_open_the_inbox_filtered_as_the_row_says()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                var counts = phone.Do("tap btn_tension_analytics");
                Assert.Contains("[0] Not Due | 1 | 12 | 1.5 | <VIEW>", counts);
                Assert.Contains("[3] Dropped | 1 | 3 | 0.4 | <VIEW>", counts);
                // Row 1, "Due", opens the inbox showing due tensions only, so the not-due TEN-0001
                // is absent.
                var due = phone.Do("row lv_results 1");
                Assert.Contains("[0] (due) | TEN-0002", due);
                Assert.DoesNotContain("TEN-0001", due);

                // Row 2 of Secretary-Circle is Stores, so only the Stores tensions are listed.
                var stores = phone.Do("back", "back", "tap btn_tension_sec_circle", "row lv_results 2");
                Assert.Contains("TEN-0003", stores);
                Assert.Contains("TEN-0004", stores);
                Assert.DoesNotContain("TEN-0002", stores);

                // Row 1 of Owner Wise is Meera, so only her tension TEN-0003 remains.
                var meera = phone.Do("back", "back", "tap btn_tension_owner_wise", "row lv_results 1");
                Assert.Contains("[0] (none) | TEN-0003", meera);
                Assert.DoesNotContain("TEN-0004", meera);
            }
        }

        [Fact]
        public void Proposal_tiles_and_rows_open_in_proposal_mode_and_filter_the_inbox()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                Assert.Contains("[1] Due | 1 | 4 | 0.5 | <VIEW>", phone.Do("tap btn_proposal_analytics"));
                Assert.Contains("[2] Done | 0 | 0 | 0", phone.Screen);
                // The "Done" row has a count of 0, so the inbox it opens is empty.
                Assert.StartsWith("# Proposal Inbox", phone.Do("row lv_results 2"));
                Assert.Equal("lv_results: (empty)", phone.Line("lv_results"));

                Assert.StartsWith("# Proposal Secretary-Circle", phone.Do("back", "back", "tap btn_proposal_sec_circle"));
                Assert.Contains("[0] Assembly Line | Ravi Kumar | 1 |", phone.Screen);
                // The filter keeps to the proposals of the user.
                Assert.Contains("[0] Assembly Line | Ravi Kumar | 1 |", phone.Do("menu menuFilter_filter", "tap btn_filter_submit"));
                Assert.DoesNotContain("[1]", phone.Screen);
                Assert.Contains("[0] (due) | PROP-0002", phone.Do("row lv_results 0"));

                Assert.StartsWith("# Proposal Resp Person", phone.Do("back", "back", "tap btn_proposal_resp_person"));
                // Row 1 is John, so only his done proposal PROP-0003 shows.
                var john = phone.Do("row lv_results 1");
                Assert.Contains("[0] (done) | PROP-0003 | Add a second supplier", john);
                Assert.DoesNotContain("PROP-0002", john);
            }
        }

        [Fact]
        public void A_new_tension_keeps_the_owner_chosen_on_the_form()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                phone.Do("tap btn_new_tension", "pick lv_new_tension 0 Safety", "type lv_new_tension 1 Loose guard rail",
                    "pick lv_new_tension 2 Operations", "pick lv_new_tension 3 Assembly Line", "pick lv_new_tension 4 Meera Iyer");
                Assert.Contains("! Tension Created with TEN-0007", phone.Do("tap btn_submit"));

                // Queries the service for id 7, taken from TEN-0007, together with an owner code,
                // blocking on `Result`. `Single` throws unless exactly one row comes back, so the
                // tension must be stored under the owner chosen on the form.
                var rows = Newtonsoft.Json.JsonConvert.DeserializeObject<TensionListResponse>(HttpBase.GetHttpResponse("GetAllTensionMasterData", new Dictionary<string, string>
                {
                    ["TensionId"] = "7", ["TensionOwner"] = "0001003"
                }).Result).Table;
                Assert.Equal("Loose guard rail", rows.Single().TenName);
            }
        }

        [Fact]
        public void A_proposal_update_checks_the_proposals_own_quantity()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                // Index 5 is the proposal's quantity, and "abc" is not a decimal, so the update is
                // refused.
                phone.Do("tap btn_my_proposals", "row lv_results 0", "type lv_proposal_rows 5 abc");
                Assert.Contains("! Please enter Quantity in decimal format.", phone.Do("tap btn_update"));
            }
        }
    }
}
