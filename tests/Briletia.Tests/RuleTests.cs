/*
 * Each test drives a fresh Phone through the tension and proposal forms, filling one more field
 * before each submit so that the alert shows the next check in the form's order. Because each
 * Phone starts its own service from the seed, new ids such as TEN-0007 and the rows at each list
 * position depend on the seed alone. Other tests sign in as different users and check which fields
 * stay editable and which buttons appear, by role and by status. One test rewrites the seed text
 * before the service starts, to see how stored owners are matched to the team lists.
 */
using System;
using Xunit;

namespace Briletia.Tests
{
    /// <summary>
    /// The checks the forms make, in the order they make them, and who may change what.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void New_tension_checks_type_name_group_circle_owner_quantity_value_in_turn()
        {
            // Nothing has been created in this service before the final submit, so the new tension
            // is expected to get TEN-0007, the same id ServiceTests sees on its first insert.
            using (var phone = new Phone())
            {
                phone.SignIn();
                phone.Do("tap btn_new_tension");
                Assert.Contains("! please select Tension Type", phone.Do("tap btn_submit"));
                // A touch reads "pick <list> <row> <text>"; row 0 is the type, so once a type is
                // chosen the still-empty name is the first check that fails.
                Assert.Contains("! please enter valid Tension Name", phone.Do("pick lv_new_tension 0 Cost", "tap btn_submit"));
                Assert.Contains("! please select Group", phone.Do("type lv_new_tension 1 Slow invoices", "tap btn_submit"));
                Assert.Contains("! please select Circle", phone.Do("pick lv_new_tension 2 Support", "tap btn_submit"));
                // Row 4 is set back to Select on purpose, so the owner check fails whatever the
                // circle pick left there.
                Assert.Contains("! please select Owner", phone.Do("pick lv_new_tension 3 Finance Desk", "pick lv_new_tension 4 Select", "tap btn_submit"));
                // "two" is not a decimal, so the quantity check in row 7 fails before the value in
                // row 9 is looked at.
                Assert.Contains("! Please enter Quantity in decimal format.", phone.Do("pick lv_new_tension 4 Sara Khan", "type lv_new_tension 7 two", "tap btn_submit"));
                // "1,5x" is refused here, and only "1.5" gets through on the next submit.
                Assert.Contains("! Please enter Value in decimal format.", phone.Do("type lv_new_tension 7 2", "type lv_new_tension 9 1,5x", "tap btn_submit"));
                Assert.Contains("! Tension Created with TEN-0007", phone.Do("type lv_new_tension 9 1.5", "tap btn_submit"));
            }
        }

        [Fact]
        public void Tension_update_checks_name_circle_owner_quantity_value_in_turn()
        {
            using (var phone = new Phone())
            {
                phone.SignIn("meera", "meera123");
                // Row 0 of Meera's own list is her open tension, so her details form can be
                // edited.
                phone.Do("tap btn_my_tensions", "row lv_results 0");
                // A type touch with no text after the row empties that field.
                Assert.Contains("! please enter valid Tension Name", phone.Do("type lv_tension_in_details 1", "tap btn_update"));
                // The name is filled again in the same step, because the name is checked before
                // the circle and would otherwise be reported first.
                Assert.Contains("! please select Circle", phone.Do("type lv_tension_in_details 1 Stock count", "pick lv_tension_in_details 3 Select", "tap btn_update"));
                Assert.Contains("! please select Tension Owner", phone.Do("pick lv_tension_in_details 3 Stores", "tap btn_update"));
                // Choosing Li Wen as owner here is what later takes the tension off Meera's list.
                Assert.Contains("! Please enter Quantity in decimal format.", phone.Do("pick lv_tension_in_details 4 Li Wen", "type lv_tension_in_details 7 lots", "tap btn_update"));
                Assert.Contains("! Please enter Value in decimal format.", phone.Do("type lv_tension_in_details 7 3", "type lv_tension_in_details 9 much", "tap btn_update"));
                // Saved with its new owner, it leaves Meera's list.
                Assert.Contains("! Tension Updated Successfully", phone.Do("type lv_tension_in_details 9 0.2", "tap btn_update"));
                // Line returns the whole matching line, so this checks that the list shows exactly
                // "(empty)".
                Assert.Equal("lv_results: (empty)", phone.Line("lv_results"));
            }
        }

        [Fact]
        public void Proposal_update_checks_text_circle_responsible_figures_drop_and_remarks_in_turn()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                phone.Do("tap btn_my_proposals", "row lv_results 0");
                // Emptying row 1 blanks the proposal text, which is checked before anything else
                // on the form.
                Assert.Contains("! please enter valid Proposal", phone.Do("type lv_proposal_rows 1", "tap btn_update"));
                Assert.Contains("! please select Circle", phone.Do("type lv_proposal_rows 1 New seals", "pick lv_proposal_rows 3 Select", "tap btn_update"));
                // The alert keeps the form's own spelling, "Resposible".
                Assert.Contains("! please select Resposible", phone.Do("pick lv_proposal_rows 3 Assembly Line", "tap btn_update"));
                Assert.Contains("! Please enter Value in decimal format.", phone.Do("pick lv_proposal_rows 4 Ravi Kumar", "type lv_proposal_rows 7 half", "tap btn_update"));
                // Asha gets past the drop rule that stops Li in the next test, so only the empty
                // remarks in row 9 block the save.
                Assert.Contains("! please enter Remarks", phone.Do("type lv_proposal_rows 7 0.5", "pick lv_proposal_rows 10 Dropped", "tap btn_update"));
                // Saved with its new assignee, it leaves Asha's list.
                Assert.Contains("! Smart Proposal updated", phone.Do("type lv_proposal_rows 9 Not needed", "tap btn_update"));
                // Ravi Kumar now holds the proposal, so Asha's list is left with no rows.
                Assert.Equal("lv_results: (empty)", phone.Line("lv_results"));
            }
        }

        [Fact]
        public void Only_a_secretary_drops_a_proposal_and_its_assignee_changes_status_and_remarks_only()
        {
            using (var phone = new Phone())
            {
                phone.SignIn("li", "li123");
                var screen = phone.Do("tap btn_my_proposals", "row lv_results 0");
                // "(off)" beside the text, together with the responsibility shown as plain text
                // instead of a {…} choice, shows what the assignee may not change. Remarks and
                // status stay open.
                Assert.Contains("[1] Smart Proposal | [Switch to a two-coat primer] (off)", screen);
                Assert.Contains("[4] Resposibility | Li Wen", screen);
                Assert.Contains("[9] Remarks (max 100) | []", screen);
                // The "*" marks the option that is chosen now.
                Assert.Contains("[10] Status | {*Not Due | Due | Done | Dropped}", screen);
                // Remarks are filled before the submit, so it is the drop rule that refuses and
                // not the remarks check.
                Assert.Contains("! Only Secretary can drop the Proposal.", phone.Do("pick lv_proposal_rows 10 Dropped", "type lv_proposal_rows 9 No budget", "tap btn_update"));
                // The same assignee may still move the status to Done.
                Assert.Contains("! Smart Proposal updated", phone.Do("pick lv_proposal_rows 10 Done", "tap btn_update"));
            }
        }

        [Fact]
        public void New_proposal_checks_text_responsible_quantity_value_in_turn()
        {
            using (var phone = new Phone())
            {
                phone.SignIn("meera", "meera123");
                phone.Do("tap btn_my_tensions", "row lv_results 0", "tap btn_add_proposal");
                // Row 0 is the proposal text; with it empty, the responsible person is not reached
                // yet.
                Assert.Contains("! please enter Proposal", phone.Do("tap btn_submit"));
                Assert.Contains("! please select Resposible", phone.Do("type lv_new_proposal 0 Recount", "tap btn_submit"));
                Assert.Contains("! Please enter Quantity in decimal format.", phone.Do("pick lv_new_proposal 2 John Dsouza", "type lv_new_proposal 3 ten", "tap btn_submit"));
                Assert.Contains("! Please enter Value in decimal format.", phone.Do("type lv_new_proposal 3 10", "type lv_new_proposal 5 x", "tap btn_submit"));
                // Closing the new-proposal form returns to the tension details it was opened from.
                Assert.StartsWith("# Tension Details", phone.Do("tap btn_close"));
            }

            // With no responsible person to choose from, the choice is still asked for.
            using (var phone = new Phone(replies: TestService.Replies("NLLIS_Read_Team_BasedOnRole", "<html><body>Service Unavailable</body></html>", "text/html")))
            {
                phone.SignIn("meera", "meera123");
                phone.Do("tap btn_my_tensions", "row lv_results 0", "tap btn_add_proposal");
                // The HTML page in place of the team reply leaves no one to choose, yet the form
                // still shows its own check and not the page.
                Assert.Contains("! please select Resposible", phone.Do("type lv_new_proposal 0 Recount", "tap btn_submit"));
            }
        }

        [Fact]
        public void Tension_edit_rights_follow_role_and_status()
        {
            using (var phone = new Phone())
            {
                // The owner of an open tension without proposals changes it all.
                phone.SignIn("meera", "meera123");
                var screen = phone.Do("tap btn_my_tensions", "row lv_results 0");
                // The circle shown as a {…} choice with Stores marked shows that the owner may
                // change it.
                Assert.Contains("[3] Circle | {Select | Assembly Line | *Stores}", screen);
                Assert.Contains("btn_update: <UPDATE>", screen);
                Assert.Contains("btn_add_proposal: <ADD SMART PROPOSAL>", screen);

                // An administrator may add proposals to an open tension but not change one with
                // proposals still open.
                phone.Do("back", "back", "drawer", "tap btn_sign_out", "sheet 1");
                // "sheet 1" confirms sign-out, so the next sign-in is Asha's default account.
                phone.SignIn();
                screen = phone.Do("tap btn_tension_inbox", "row lv_results 2");
                // With proposals still open, the circle is shown as plain text and not as a
                // choice.
                Assert.Contains("[3] Circle | Paint Shop", screen);
                Assert.DoesNotContain("btn_update", screen);
                Assert.Contains("btn_add_proposal", screen);
                // A dropped tension is closed to everyone.
                screen = phone.Do("back", "row lv_results 0");
                Assert.Contains("[13] Status | Dropped", screen);
                Assert.DoesNotContain("btn_add_proposal", screen);

                // A member of the circle only reads.
                phone.Do("back", "back", "drawer", "tap btn_sign_out", "sheet 1");
                phone.SignIn("li", "li123");
                // The first row touch opens a list of tensions, and the second opens one of them.
                screen = phone.Do("tap btn_tension_sec_circle", "row lv_results 2", "row lv_results 1");
                Assert.Contains("[1] Tension Name | [Stock count mismatch] (off)", screen);
                Assert.DoesNotContain("btn_update", screen);
                Assert.DoesNotContain("btn_add_proposal", screen);
            }
        }

        [Fact]
        public void Details_find_the_stored_owner_by_its_whole_id_and_keep_one_the_lists_lack()
        {
            // Ann's value 100 lies inside the other ids of the Stores team, and she comes first.
            Func<string, string> seed = text => text
                .Replace("\"employees\": [", "\"employees\": [ { \"globalId\": \"0000100\", \"userName\": \"ann\", \"password\": \"ann123\", \"firstName\": \"Ann\", \"lastName\": \"Bose\" },")
                .Replace("\"team\": [ \"0001003\", \"0001004\", \"0001005\" ]", "\"team\": [ \"0000100\", \"0001003\", \"0001004\", \"0001005\" ]");
            // The team now reads Ann, Meera, John, Li, so a lookup that takes the first id merely
            // containing 100 would pick Ann.
            using (var phone = new Phone(seed))
            {
                phone.SignIn("meera", "meera123");
                // Meera, not Ann, is marked, so the stored owner 0001003 was matched on its whole
                // id.
                Assert.Contains("[4] Tension Owner | {Select | Ann Bose | *Meera Iyer | John Dsouza | Li Wen}", phone.Do("tap btn_my_tensions", "row lv_results 0"));
                phone.Do("back", "back", "drawer", "tap btn_sign_out", "sheet 1");
                phone.SignIn();
                // The same matching is checked for a proposal's responsibility, reached through
                // the responsible-person menu.
                Assert.Contains("[4] Resposibility | John Dsouza", phone.Do("tap btn_proposal_resp_person", "row lv_results 1", "row lv_results 0"));
            }

            // Meera has left the Stores team, and her tension's status is not in the status list.
            seed = text => text.Replace("\"team\": [ \"0001003\", \"0001004\", \"0001005\" ]", "\"team\": [ \"0001004\", \"0001005\" ]")
                .Replace("\"owner\": \"0001003\", \"createdBy\": \"0001003\", \"createdDays\": -5, \"dueDays\": 30, \"status\": 1", "\"owner\": \"0001003\", \"createdBy\": \"0001003\", \"createdDays\": -5, \"dueDays\": 30, \"status\": 9");
            using (var phone = new Phone(seed))
            {
                phone.SignIn();
                // Meera is no longer in the team, so her stored id is kept as the only option and
                // is shown raw.
                Assert.Contains("[4] Tension Owner | {*0001003}", phone.Do("tap btn_tension_sec_circle", "row lv_results 2", "row lv_results 1"));
                // The update goes through with the unlisted owner and the status 9 that the status
                // list lacks.
                Assert.Contains("! Tension Updated Successfully", phone.Do("tap btn_update"));
                // After the update the screen is the list again, and reopening row 1 shows that
                // the stored owner survived the save.
                Assert.Contains("[4] Tension Owner | {*0001003}", phone.Do("row lv_results 1"));
            }
        }

        [Fact]
        public void A_done_proposal_is_locked_and_takes_no_comments()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                var screen = phone.Do("tap btn_proposal_resp_person", "row lv_results 1", "row lv_results 0");
                // A Done proposal shows its status as plain text, with no choice.
                Assert.Contains("[10] Status | Done", screen);
                Assert.DoesNotContain("btn_update", screen);
                // The comments screen of a Done proposal offers no button to add one.
                Assert.DoesNotContain("btn_add_comment", phone.Do("tap btn_comments"));
            }
        }
    }
}
