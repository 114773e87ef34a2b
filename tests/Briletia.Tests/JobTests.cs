/*
 * Each test drives the app through a scripted phone, from sign-in through the screens to the
 * service's replies, and reads back what is shown. `Phone.Do` takes steps such as "tap", "pick",
 * "type", "date", "row", "menu", "drawer" and "back", runs them in order and returns the final
 * screen as text. In that text a screen starts with "# " and its title, messages start with "! ",
 * list and form rows read "[index] ...", and "*" marks the selected choice. Each test builds a
 * fresh `Phone` in a `using` block. A few tests pass `TestService.Replies` so that one service
 * call returns a reply the app cannot read, which exercises the failure paths.
 */
using System.Collections.Generic;
using System.Globalization;
using Briletia.Code.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Xunit;

namespace Briletia.Tests
{
    /// <summary>
    /// One test a job of the job list, each run on the phone as a user would.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Side_menu_items_open_their_screens()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                var titles = new[]
                {
                    "Tension-Proposal Management", "New Tension", "My Tensions", "Tension Inbox", "My Proposals", "Proposal Inbox", "Suggestions Zone",
                    "Tension Analytics", "Tension Secretary-Circle", "Tensions Owner Wise", "Proposal Analytics", "Proposal Secretary-Circle", "Proposal Resp Person"
                };
                // Walks the rows from the last index down to 0. For index 7 and above, each check
                // then shows that `ANALYTICS_TITLE` holds the title of the row just opened,
                // because the row opened before it had a different title.
                for (var i = titles.Length - 1; i >= 0; i--)
                {
                    // "drawer" opens the side menu and "row menuListView i" taps its i-th entry,
                    // so each step starts from the drawer again.
                    Assert.StartsWith("# " + titles[i], phone.Do("drawer", "row menuListView " + i));
                    if (i >= 7)
                        Assert.Equal(titles[i], Constants.ANALYTICS_TITLE);
                }
                // Index 10 is "Proposal Analytics"; its second row carries the counts that the
                // proposal-mode navigation test also expects.
                Assert.Contains("[1] Due | 1 | 4 | 0.5 | <VIEW>", phone.Do("drawer", "row menuListView 10"));
            }
        }

        [Fact]
        public void Home_tiles_open_their_screens()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                // Maps each home tile's control id to the title of the screen it should open; the
                // home screen itself has no tile.
                var tiles = new Dictionary<string, string>
                {
                    ["btn_new_tension"] = "New Tension", ["btn_my_tensions"] = "My Tensions", ["btn_tension_inbox"] = "Tension Inbox",
                    ["btn_my_proposals"] = "My Proposals", ["btn_proposal_inbox"] = "Proposal Inbox", ["btn_suggestions"] = "Suggestions Zone",
                    ["btn_tension_analytics"] = "Tension Analytics", ["btn_tension_sec_circle"] = "Tension Secretary-Circle",
                    ["btn_tension_owner_wise"] = "Tensions Owner Wise", ["btn_proposal_analytics"] = "Proposal Analytics",
                    ["btn_proposal_sec_circle"] = "Proposal Secretary-Circle", ["btn_proposal_resp_person"] = "Proposal Resp Person"
                };
                foreach (var tile in tiles)
                {
                    Assert.StartsWith("# " + tile.Value, phone.Do("tap " + tile.Key));
                    // Going back after every tile returns to home, so the next tap starts from the
                    // same screen.
                    Assert.StartsWith("# Tension-Proposal Management", phone.Do("back"));
                }
            }
        }

        [Fact]
        public void New_tension_is_created_and_the_form_closes_and_clear_resets_it()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                // Picking the group "Support" at index 2 refills the Circle list at index 3 with
                // that group's circles. The owner list still offers five people, with the
                // signed-in user selected.
                var screen = phone.Do("tap btn_new_tension", "pick lv_new_tension 0 Quality", "type lv_new_tension 1 Loose rail", "pick lv_new_tension 2 Support");
                Assert.Contains("[3] Circle | {*Select | Stores | Finance Desk}", screen);
                Assert.Contains("[4] Tension Owner | {Select | *Asha Rao | Meera Iyer | John Dsouza | Li Wen | Sara Khan}", screen);
                // Choosing the circle "Stores" narrows the owners to that circle's three members
                // and selects the first of them.
                Assert.Contains("[4] Tension Owner | {Select | *Meera Iyer | John Dsouza | Li Wen}", phone.Do("pick lv_new_tension 3 Stores"));

                // Clear resets every field: Type goes back to Select and the name is emptied.
                screen = phone.Do("tap btn_clear");
                Assert.Contains("[0] Tension Type | {*Select | Quality | Safety | Cost}", screen);
                Assert.Contains("[1] Tension Name  (max 250) | []", screen);

                // Index 7 takes the value "2.5" and index 10 the date. A successful submit closes
                // the form and returns to home with the new number. The navigation test also
                // expects TEN-0007 from a fresh phone.
                screen = phone.Do("pick lv_new_tension 0 Quality", "type lv_new_tension 1 Loose rail", "pick lv_new_tension 2 Support", "pick lv_new_tension 3 Stores",
                    "type lv_new_tension 7 2.5", "date lv_new_tension 10 20 Jan 2027", "tap btn_submit");
                Assert.StartsWith("# Tension-Proposal Management", screen);
                Assert.Contains("! Tension Created with TEN-0007", screen);
            }
        }

        [Fact]
        public void My_tensions_filter_submits_clears_and_cancels_and_reloads_after_an_update()
        {
            using (var phone = new Phone())
            {
                // Meera's own tension list holds TEN-0003, which later steps filter and update.
                phone.SignIn("meera", "meera123");
                Assert.Contains("[0] (none) | TEN-0003 | Stock count mismatch", phone.Do("tap btn_my_tensions"));

                // The filter panel on My Tensions uses the `lv_tension_inbox` rows, and index 3 is
                // the search text. "zzz" matches nothing.
                var screen = phone.Do("menu action_home_filter", "type lv_tension_inbox 3 zzz", "tap btn_filter_submit");
                Assert.Contains("! No data found. Please try with other filter", screen);
                // `Line` returns the single screen line for a control, here the result list, which
                // the failed filter left empty.
                Assert.Equal("lv_results: (empty)", phone.Line("lv_results"));

                // Clear empties the search field. `Screen` then reads the screen left by the last
                // step.
                phone.Do("menu action_home_filter", "tap btn_filter_clear");
                Assert.Contains("[3] Search (max 100) | []", phone.Screen);
                // Cancel closes the panel without reloading, so the list (the third screen line)
                // stays as empty as the failed filter left it.
                Assert.Equal("lv_results: (empty)", phone.Do("tap btn_filter_cancel").Split('\n')[2]);
                // A Due Date filter from 1 to 31 Jan 2027 brings TEN-0003 back.
                screen = phone.Do("menu action_home_filter", "pick lv_tension_inbox 0 Due Date", "date lv_tension_inbox 1 01 Jan 2027", "date lv_tension_inbox 2 31 Jan 2027", "tap btn_filter_submit");
                Assert.Contains("[0] (none) | TEN-0003 | Stock count mismatch", screen);

                // Updating from the details screen returns to My Tensions, and the reloaded list
                // shows the new name.
                screen = phone.Do("row lv_results 0", "type lv_tension_in_details 1 Stock recount", "tap btn_update");
                Assert.StartsWith("# My Tensions", screen);
                Assert.Contains("! Tension Updated Successfully", screen);
                Assert.Contains("[0] (none) | TEN-0003 | Stock recount", screen);
            }
        }

        [Fact]
        public void Tension_inbox_filters_by_the_cascaded_circle_and_owner()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                var screen = phone.Do("tap btn_tension_inbox");
                // The inbox title carries an "(up)" mark, and the filter rows stay hidden until
                // the menu opens them.
                Assert.StartsWith("# Tension Inbox  (up)", screen);
                Assert.Contains("[1] (due) | TEN-0002 | Gearbox oil leak on line 3 | Assembly Line | Asha Rao", screen);
                Assert.DoesNotContain("lv_tension_inbox", screen);
                screen = phone.Do("menu action_home_filter");
                Assert.Contains("[0] Group | {*Select | Operations | Support}", screen);
                // While the filter panel is open, the result list is not on screen.
                Assert.DoesNotContain("lv_results", screen);
                // Choosing the group fills the Circle choices, which in turn fill the owners.
                screen = phone.Do("pick lv_tension_inbox 0 Support");
                Assert.Contains("[1] Circle | {*Select | Stores | Finance Desk}", screen);
                // Stores, Li Wen and the status Done together leave only TEN-0004. The missing
                // "[1]" proves no second row survived.
                screen = phone.Do("pick lv_tension_inbox 1 Stores", "pick lv_tension_inbox 2 Li Wen", "pick lv_tension_inbox 3 Done", "tap btn_filter_submit");
                Assert.Contains("[0] (done) | TEN-0004 | Late brake kit deliveries | Stores | Li Wen", screen);
                Assert.DoesNotContain("[1]", screen);
                Assert.StartsWith("# Tension Details", phone.Do("row lv_results 0"));
                // The details opened from the inbox show the name marked "(off)".
                Assert.Contains("[1] Tension Name | [Late brake kit deliveries] (off)", phone.Screen);
            }
        }

        [Fact]
        public void A_smart_proposal_is_added_and_the_tension_reloads_with_it()
        {
            using (var phone = new Phone())
            {
                phone.SignIn("meera", "meera123");
                // From Meera's tension the proposal form is filled at indices 0, 2, 3 and 6.
                // Submitting returns to that tension's details rather than to home.
                var screen = phone.Do("tap btn_my_tensions", "row lv_results 0", "tap btn_add_proposal", "type lv_new_proposal 0 Recount the bins",
                    "pick lv_new_proposal 2 Li Wen", "type lv_new_proposal 3 10", "date lv_new_proposal 6 10 Jan 2027", "tap btn_submit");
                Assert.StartsWith("# Tension Details", screen);
                Assert.Contains("! Smart Proposal created Successfully", screen);
                // Tab 1 lists the new proposal with the date typed on the form and the status "Not
                // Due".
                Assert.Contains("[0] (none) | PROP-0004 | Recount the bins | TEN-0003 | Stores | Li Wen | 10 Jan 2027 | Not Due", phone.Do("row tabLayout 1"));
                // With a proposal open, the tension itself no longer changes.
                Assert.DoesNotContain("btn_update", phone.Do("row tabLayout 0"));
            }
        }

        [Fact]
        public void My_proposals_and_the_proposal_inbox_filter_and_open_proposals()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                // "zzz" in the search field of My Proposals finds nothing.
                Assert.Contains("! No data found. Please try with other filter", phone.Do("tap btn_my_proposals", "menu action_home_filter", "type lv_tension_inbox 3 zzz", "tap btn_filter_submit"));
                // Clear followed by submit restores the unfiltered list, headed by PROP-0002.
                Assert.Contains("[0] (due) | PROP-0002", phone.Do("menu action_home_filter", "tap btn_filter_clear", "tap btn_filter_submit"));

                // Filters the proposal inbox by the person at index 2 and the status Done.
                var screen = phone.Do("back", "tap btn_proposal_inbox", "menu action_home_filter", "pick lv_tension_inbox 2 John Dsouza", "pick lv_tension_inbox 3 Done", "tap btn_filter_submit");
                Assert.Contains("[0] (done) | PROP-0003 | Add a second supplier", screen);
                // Opening the row shows its proposal number marked "(off)".
                Assert.Contains("[0] Proposal No | [PROP-0003] (off)", phone.Do("row lv_results 0"));

                // On a phone set to French the service's English dates still read.
                var culture = CultureInfo.DefaultThreadCurrentCulture;
                try
                {
                    // `DefaultThreadCurrentCulture` is process-wide, so the `finally` block must
                    // restore it or later tests would run under French formatting.
                    CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("fr-FR");
                    // Going back and reopening the row makes the details load again under the
                    // French culture.
                    Assert.Contains("[0] Proposal No | [PROP-0003] (off)", phone.Do("back", "row lv_results 0"));
                }
                finally
                {
                    CultureInfo.DefaultThreadCurrentCulture = culture;
                }
            }
        }

        [Fact]
        public void A_proposal_update_saves_closes_and_reloads_the_list()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                // Index 9 takes the text and index 10 the status. Update closes the proposal and
                // reloads My Proposals with the new status.
                var screen = phone.Do("tap btn_my_proposals", "row lv_results 0", "type lv_proposal_rows 9 Seals fitted", "pick lv_proposal_rows 10 Done", "tap btn_update");
                Assert.StartsWith("# My Proposals", screen);
                Assert.Contains("! Smart Proposal updated", screen);
                Assert.Contains("[0] (done) | PROP-0002 | Replace the shaft seals", screen);
            }
        }

        [Fact]
        public void A_comment_is_posted_from_the_comments_zone()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                var screen = phone.Do("tap btn_my_proposals", "row lv_results 0", "tap btn_comments");
                Assert.Contains("[0] Seals arrive next week | Asha Rao", screen);
                // Posting an empty comment is refused, and the form stays open.
                Assert.Contains("! Please enter Comment", phone.Do("tap btn_add_comment", "tap btn_post"));
                // 201 characters is one over the 200 limit, so the post is refused.
                Assert.Contains("! Comments cannot exceed 200 characters", phone.Do("type edt_suggestion " + new string('c', 201), "tap btn_post"));

                // A valid post returns to Comments Zone, where the new comment is appended after
                // the existing one as row 1.
                screen = phone.Do("type edt_suggestion Fitted today", "tap btn_post");
                Assert.StartsWith("# Comments Zone", screen);
                Assert.Contains("! Comment posted successfully", screen);
                Assert.Contains("[1] Fitted today | Asha Rao", screen);
            }

            // This phone gets a reply to `Nll_InsertProposalRemarks` that is not JSON, so the post
            // fails.
            using (var phone = new Phone(replies: TestService.Replies("Nll_InsertProposalRemarks", NotJson)))
            {
                phone.SignIn();
                var screen = phone.Do("tap btn_my_proposals", "row lv_results 0", "tap btn_comments", "tap btn_add_comment", "type edt_suggestion Fitted today", "tap btn_post");
                Assert.Contains("! Failed to create Comment.", screen);
                // No "(loading)" mark is left once the failure message shows.
                Assert.DoesNotContain("(loading)", screen);
            }
        }

        /// <summary>
        /// A reply in the service's wrapper whose text is not the JSON the app reads.
        /// </summary>
        const string NotJson = "<string xmlns=\"https://webservice.example/\">Not saved</string>";

        /// <summary>
        /// Loads `AddCommentsViewModel` directly through the MvvmCross loader instead of navigating
        /// to it, so the ids it posts for come from the `Constants` fields set just before.
        /// </summary>
        [Fact]
        public void Add_comment_posts_for_the_ids_in_constants()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                phone.Do("tap btn_my_proposals");
                Constants.Comments_TensionID = 2;
                Constants.Comments_ProposalID = 2;
                Constants.Comments_ProposalStatusID = 2;
                var addComment = (AddCommentsViewModel)Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(new MvxViewModelRequest(typeof(AddCommentsViewModel), null));
                // `Run` executes the action and returns the resulting screen; an empty
                // `CommentText` is refused.
                Assert.Contains("! Please enter Comment", phone.Run(() => addComment.PostCommand.Execute()));

                addComment.CommentText = "Checked twice";
                Assert.Contains("! Comment posted successfully", phone.Run(() => addComment.PostCommand.Execute()));
                // The comment shows under the first proposal of My Proposals, the one matching the
                // ids set above.
                Assert.Contains("[1] Checked twice | Asha Rao", phone.Do("tap btn_my_proposals", "row lv_results 0", "tap btn_comments"));
            }

            // The same direct load without any prior navigation, against a failing reply.
            using (var phone = new Phone(replies: TestService.Replies("Nll_InsertProposalRemarks", NotJson)))
            {
                phone.SignIn();
                var addComment = (AddCommentsViewModel)Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(new MvxViewModelRequest(typeof(AddCommentsViewModel), null));
                addComment.CommentText = "Checked twice";
                var screen = phone.Run(() => addComment.PostCommand.Execute());
                Assert.Contains("! Failed to create Comment.", screen);
                Assert.DoesNotContain("(loading)", screen);
            }
        }

        [Fact]
        public void Secretary_circle_cascades_from_secretary_to_group_to_circle()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                // This filter opens from `menuFilter_filter` and uses `typeSelectListView`.
                // Picking John as secretary narrows the groups to Support and the circles to that
                // group's two, each list headed by "All".
                var screen = phone.Do("tap btn_tension_sec_circle", "menu menuFilter_filter", "pick typeSelectListView 0 John Dsouza");
                Assert.Contains("[1] Group | {*All | Support}", screen);
                Assert.Contains("[2] Circle | {*All | Stores | Finance Desk}", screen);
                screen = phone.Do("pick typeSelectListView 2 Stores", "tap btn_filter_submit");
                // Only the Stores row for John remains, with a count of 2.
                Assert.Contains("[0] Stores | John Dsouza | 2 |", screen);
                Assert.DoesNotContain("[1]", screen);
            }
        }

        [Fact]
        public void Owner_wise_figures_filter_by_functional_head()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                // Unfiltered, the first owner-wise row belongs to Asha Rao under Sara Khan.
                Assert.Contains("[0] Asha Rao | Sara Khan | 3 | 1 | 12 | 1.5 | 1 | 4 | 0.8 | 0 | 0 | 0 | 1 | 3 | 0.4", phone.Do("tap btn_tension_owner_wise"));
                // Filtering by the functional head John leaves only the owners whose second column
                // is John.
                var screen = phone.Do("menu menuFilter_filter", "pick typeSelectListView 0 John Dsouza", "tap btn_filter_submit");
                Assert.Contains("[0] Meera Iyer | John Dsouza | 1 |", screen);
                Assert.Contains("[1] Li Wen | John Dsouza | 1 |", screen);
                Assert.DoesNotContain("Asha Rao", screen);
            }
        }

        [Fact]
        public void Converters_give_status_icons_menu_images_and_the_empty_proposal_note()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                // Each status becomes an icon mark: "(dropped)", "(due)", or "(none)" for a status
                // with no icon.
                var screen = phone.Do("tap btn_tension_inbox");
                Assert.Contains("[0] (dropped) | TEN-0005", screen);
                Assert.Contains("[1] (due) | TEN-0002", screen);
                Assert.Contains("[2] (none) | TEN-0001", screen);
                // A tension without proposals shows "No Smart Proposals" on tab 1 in place of the
                // proposal list.
                Assert.Contains("No Smart Proposals", phone.Do("row lv_results 0", "row tabLayout 1"));
                Assert.DoesNotContain("lv_smart_proposals", phone.Screen);

                screen = phone.Do("drawer");
                // The drawer's first item shows the "home" resource image.
                Assert.Contains("[0] (res:home) | Home", screen);
                Assert.EndsWith("/files/)", phone.Line("iv_user_image"));
            }

            // A row the service sends without a status still reads, with no icon.
            Assert.Null(Newtonsoft.Json.JsonConvert.DeserializeObject<ProposalListResponse>("{\"Table\":[{\"ProposalNo\":\"PROP-0009\",\"ProposalStatus\":null}]}").Table[0].ImageUrl);
            Assert.Null(Newtonsoft.Json.JsonConvert.DeserializeObject<TensionListResponse>("{\"Table\":[{\"TenNo\":\"TEN-0009\",\"Status\":null}]}").Table[0].ImageUrl);
        }

        [Fact]
        public void A_posted_suggestion_joins_the_list_and_an_empty_one_is_refused()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                // The existing list places Ravi Kumar's suggestion at row 1.
                Assert.Contains("[1] Send a weekly digest of due tensions | Ravi Kumar", phone.Do("tap btn_suggestions"));
                // Create opens the form with the "Post Suggestion" button.
                Assert.Contains("btn_post: <Post Suggestion>", phone.Do("tap btn_create"));
                Assert.Contains("! Please enter valid Suggestion", phone.Do("tap btn_post"));
                // 201 characters is one over the 200 limit.
                Assert.Contains("! Suggestions cannot exceed 200 characters", phone.Do("type edt_suggestion " + new string('x', 201), "tap btn_post"));

                // Unlike comments, a posted suggestion appears first, at row 0.
                var screen = phone.Do("type edt_suggestion More parking", "tap btn_post");
                Assert.StartsWith("# Suggestions Zone", screen);
                Assert.Contains("! Suggestion posted successfully", screen);
                Assert.Contains("[0] More parking | Asha Rao", screen);
            }

            // The same failure path as for comments, for `NLLIS_Insert_SuggestionsOrFeedBack`.
            using (var phone = new Phone(replies: TestService.Replies("NLLIS_Insert_SuggestionsOrFeedBack", NotJson)))
            {
                phone.SignIn();
                var screen = phone.Do("tap btn_suggestions", "tap btn_create", "type edt_suggestion More parking", "tap btn_post");
                Assert.Contains("! Failed to create Suggestion.", screen);
                Assert.DoesNotContain("(loading)", screen);
            }
        }
    }
}
