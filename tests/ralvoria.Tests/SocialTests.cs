/*
 * Exercises the e-learning features with users taking turns. One user acts, then SwitchTo logs
 * another user in on their own phone to check the result on screen and in the Store tables.
 * ServerApp.Down makes requests fail, and phone.Online takes the phone offline. Together they
 * check error dialogs, retries and that unsent drafts are kept. phone.Opened collects the
 * addresses handed to the browser, and Browse fetches them without following redirects to see
 * where they lead. Photos walks the view tree of each list row to collect the image addresses it
 * shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using ralvoria.Views;
using Server;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace ralvoria.Tests
{
    /// <summary>E-learning discussions, announcements, chats, live lectures, library, class lists and lecturer evaluation.</summary>
    public class SocialTests : AppTest
    {
        /// <summary>
        /// This is the base prefix for building the exact join address the live-lecture test
        /// expects the student's phone to open.
        /// </summary>
        const string Api = "https://erpmc.campus.example/api/";

        // Another user, on their own phone.
        void Relogin(string userno, string password) => SwitchTo(userno, password);

        // The picture addresses shown in the rows of list `list`.
        List<string> Photos(string list)
        {
            // The cast to ITemplatedItemsView<Cell> reaches the cells the ListView built from its
            // template. Each cell is then cast to ViewCell, so any other cell type throws
            // InvalidCastException.
            var items = ((ITemplatedItemsView<Cell>)phone.Page.FindByName<ListView>(list)).TemplatedItems;
            // Addresses come out row by row and, within a row, in the pre-order that All yields.
            // Every Image must carry a UriImageSource, or the cast throws.
            return Enumerable.Range(0, items.Count).SelectMany(i => All(((ViewCell)items[i]).View)).OfType<Image>()
                .Select(i => ((UriImageSource)i.Source).Uri.ToString()).ToList();
        }

        /// <summary>
        /// Pre-order walk: the element comes first, then each LogicalChildren subtree in turn. For
        /// example, a Grid holding an Image and a Label yields Grid, Image, Label.
        /// </summary>
        static IEnumerable<Element> All(Element e) => e.LogicalChildren.SelectMany(All).Prepend(e);

        // What a browser gets at this address (redirects not followed).
        static HttpResponseMessage Browse(Uri uri) =>
            new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }).GetAsync(uri).Result;

        /// <summary>
        /// Each submit button here asks for confirmation, and "Yes" answers it.
        /// </summary>
        void Submit(string button) { phone.Tap(button); phone.Answer("Yes"); }

        [Fact]
        public void Lecturer_adds_edits_and_deletes_a_discussion_topic()
        {
            LoginStaff();
            OpenClassPage("EL_Discussions");
            Assert.Contains("Which sorting algorithm suits nearly sorted data?", phone.Screen());
            phone.Tap("cmdAddNew");
            phone.Type("txtTopic", "Is recursion always slower?");
            Submit("Submit Topic");
            Assert.Contains("Topic Added", phone.Toasts);
            phone.Tap("Close");
            phone.TapRow("Is recursion always slower?");
            phone.Answer("Edit Topic");
            phone.Type("txtTopic", "Is recursion always slower than loops?");
            Submit("Submit Topic");
            phone.Tap("Close");
            phone.TapRow("Which sorting algorithm");
            phone.Answer("Delete Topic");
            phone.Answer("Yes");
            Assert.Contains("Topic Deleted", phone.Toasts);
            var screen = phone.Screen();
            Assert.Contains("Is recursion always slower than loops?", screen);
            Assert.DoesNotContain("Which sorting algorithm", screen);
            // Deleting the topic must also leave no discussion_comments row whose topicID is
            // "601".
            Assert.DoesNotContain(Store.T("discussion_comments"), c => (string)c["topicID"] == "601");
        }

        [Fact]
        public void A_topic_edit_submitted_offline_updates_the_topic_when_submitted_again_online()
        {
            LoginStaff();
            OpenClassPage("EL_Discussions");
            var topics = Store.T("discussions").Count;
            phone.TapRow("Which sorting algorithm");
            phone.Answer("Edit Topic");
            phone.Type("txtTopic", "Which sorting algorithm suits nearly sorted input?");
            // The offline submit opens pop_nointernet. Back returns to the form with the typed
            // title still in place, so resubmitting online sends the same edit.
            phone.Online = false;
            Submit("Submit Topic");
            Assert.IsType<pop_nointernet>(phone.Page);
            phone.Back();
            phone.Online = true;
            Submit("Submit Topic");
            Assert.Contains("Topic Updated", phone.Toasts);
            // An unchanged count shows that the retry updated the topic rather than adding a new
            // one.
            Assert.Equal(topics, Store.T("discussions").Count);
        }

        [Fact]
        public void Student_and_lecturer_comment_on_a_topic_with_their_photos()
        {
            LoginStudent();
            OpenClassPage("EL_Discussions");
            phone.TapRow("Which sorting algorithm");
            phone.Answer("View Discussion Posts");
            Assert.Contains("Topic: Which sorting algorithm suits nearly sorted data?", phone.Screen());
            phone.Type("txtPost", "Merge sort is stable though.");
            phone.Tap("send_post");
            Relogin("EMP0101", "okello123");
            OpenClassPage("EL_Discussions");
            phone.TapRow("Which sorting algorithm");
            phone.Answer("View Discussion Posts");
            phone.Type("txtPost", "Both answers are right.");
            phone.Tap("send_post");
            var screen = phone.Screen();
            Assert.Contains("Posted By: NAKATO AMINA", screen);
            Assert.Contains("Merge sort is stable though.", screen);
            Assert.Contains("Posted By: OKELLO JAMES", screen);
            // The expected order is the earlier comment by the second student, then the two new
            // posts. Student photos sit under the students folder and staff photos under the staff
            // folder. Index 2 is the lecturer's picture, which must be served with 200.
            Assert.Equal(new[] { "https://erpmc.campus.example/photos/students/2302205012_photo.jpg",
                "https://erpmc.campus.example/photos/students/2301103045_photo.jpg",
                "https://erpmc.campus.example/photos/staff/EMP0101_photo.jpg" }, Photos("lv_chat"));
            Assert.Equal(HttpStatusCode.OK, Browse(new Uri(Photos("lv_chat")[2])).StatusCode);
        }

        [Fact]
        public void A_draft_comment_is_posted_only_by_send_and_kept_when_sending_fails()
        {
            LoginStudent();
            OpenClassPage("EL_Discussions");
            phone.TapRow("Which sorting algorithm");
            phone.Answer("View Discussion Posts");
            phone.Type("txtPost", "Quick sort is not stable.");
            // A refresh must not post the typed draft. Only send_post stores a comment.
            phone.Refresh();
            Assert.DoesNotContain(Store.T("discussion_comments"), c => (string)c["post_comments"] == "Quick sort is not stable.");
            // While the server is down the send fails with an error dialog but keeps the text.
            // After recovery a second send posts it, and Single proves it was stored exactly once.
            ServerApp.Down = true;
            phone.Tap("send_post");
            Assert.StartsWith("alert : Error!", phone.Dialog);
            phone.Answer("OK");
            ServerApp.Down = false;
            phone.Tap("send_post");
            Assert.Single(Store.T("discussion_comments"), c => (string)c["post_comments"] == "Quick sort is not stable.");
        }

        [Fact]
        public void Lecturer_posts_edits_and_deletes_an_announcement_that_students_list()
        {
            LoginStaff();
            OpenClassPage("EL_ClassAnnoucements");
            phone.Tap("cmdAddNew");
            phone.Type("txtTitle", "Test on Friday");
            phone.Type("txtText", "Chapters 1 & 2.");
            Submit("Submit Announcement");
            Assert.Contains("Announcement Posted", phone.Toasts);
            phone.Tap("Close");
            phone.TapRow("Test on Friday");
            phone.Answer("Edit Announcement");
            phone.Type("txtTitle", "Test moved to Monday");
            Submit("Submit Announcement");
            phone.Tap("Close");
            phone.TapRow("Lab session moved");
            // Unlike the topic delete, the test answers no confirmation here before checking for
            // the deletion toast.
            phone.Answer("Delete Announcement");
            Assert.Contains("Announcement Deleted", phone.Toasts);
            // The check runs as a student on another campus who is enrolled in the same class.
            SwitchTo("2302205012", "yusuf123", "Kampala Campus");
            OpenClassPage("EL_ClassAnnoucements");
            var screen = phone.Screen();
            Assert.Contains("Test moved to Monday", screen);
            Assert.Contains("Chapters 1 & 2.", screen);
            Assert.Contains("OKELLO JAMES", screen);
            Assert.DoesNotContain("Lab session moved", screen);
        }

        [Fact]
        public void A_failed_announcement_edit_shows_the_error_and_is_retried_as_an_edit()
        {
            LoginStaff();
            OpenClassPage("EL_ClassAnnoucements");
            var announcements = Store.T("announcements").Count;
            phone.TapRow("Lab session moved");
            phone.Answer("Edit Announcement");
            phone.Type("txtTitle", "Lab session moved to Lab 3");
            ServerApp.Down = true;
            Submit("Submit Announcement");
            // This page's error title carries a different prefix from the discussion page's "alert
            // : Error!".
            Assert.StartsWith("alert NORNETOR Mobile: Error!", phone.Dialog);
            phone.Answer("OK");
            ServerApp.Down = false;
            Submit("Submit Announcement");
            Assert.Contains("Announcement Updated", phone.Toasts);
            // An unchanged count shows that the retried submit was still an edit, not a new
            // announcement.
            Assert.Equal(announcements, Store.T("announcements").Count);
        }

        [Fact]
        public void Class_members_chat_in_the_class_room_with_an_emoji()
        {
            LoginStudent();
            OpenClassPage("EL_ClassChat");
            Assert.Contains("Welcome to the class chatroom.", phone.Screen());
            phone.Type("txtPost", "Good morning ");
            phone.Tap("cmdEmoji");
            // Row 0 of the emoji list is picked, and the USE button's label carries the chosen
            // emoji. The message therefore becomes the typed text followed by that emoji.
            phone.TapRow("lv_emojilist", 0);
            phone.Tap("USE \U0001F44F");
            phone.Tap("send_post");
            Relogin("EMP0101", "okello123");
            OpenClassPage("EL_ClassChat");
            Assert.Contains("Good morning \U0001F44F", phone.Screen());
            // A class-room message is stored with partner_id "501" rather than a user number, so
            // it is visible to every class member.
            Assert.Contains(Store.T("chats"), m => (string)m["user_id"] == "2301103045" && (string)m["partner_id"] == "501");
        }

        [Fact]
        public void Student_chats_privately_with_a_lecturer_who_replies()
        {
            LoginStudent();
            phone.TapRow("CHATS");
            Assert.Contains("BUSINESS STATISTICS", phone.Screen());
            phone.TapRow("DATA STRUCTURES AND ALGORITHMS");
            Assert.Contains("EMP0101 :: OKELLO JAMES", phone.Screen());
            phone.Type("txtPost", "Sir, when is the test?");
            phone.Tap("send_post");
            Relogin("EMP0101", "okello123");
            phone.Open("EL_MyChatList");
            Assert.Contains("SSEMPALA YUSUF", phone.Screen());
            phone.TapRow("NAKATO AMINA");
            Assert.Contains("Sir, when is the test?", phone.Screen());
            phone.Type("txtPost", "Next Monday.");
            phone.Tap("send_post");
            Assert.Contains("Next Monday.", phone.Screen());
            // The lecturer's reply is stored with the student's number as partner_id.
            Assert.Contains(Store.T("chats"), m => (string)m["partner_id"] == "2301103045" && (string)m["chat_text"] == "Next Monday.");
        }

        [Fact]
        public void Lecturer_schedules_and_edits_a_live_lecture_that_both_roles_join()
        {
            LoginStaff();
            OpenClassPage("EL_LiveLectures");
            phone.Tap("cmdAddNew");
            phone.Answer("Add New Lecture");
            phone.Type("txtTitle", "Graph traversal");
            // The date and time are free text, shown verbatim in the list row, as the check after
            // the edit shows.
            phone.Type("txtDateTime", "Thu 17 December, 2026 10:00 - 12:00");
            phone.Type("txtComments", "Bring laptops.");
            phone.Type("txtRecordedLink", "https://meet.example/dsa-graphs");
            phone.Tap("Submit Info");
            Assert.Contains("Live Lecture Added Successfully", phone.Dialog);
            phone.Answer("OK");
            phone.Tap("CLOSE");
            phone.TapRow("Graph traversal");
            phone.Answer("Edit Lecture");
            phone.Type("txtTitle", "Graph traversal: BFS and DFS");
            phone.Tap("Submit Info");
            Assert.Contains("Lecture Updated Successfully", phone.Dialog);
            phone.Answer("OK");
            phone.Tap("CLOSE");
            Assert.Contains("Graph traversal: BFS and DFS | Thu 17 December, 2026 10:00 - 12:00", phone.Screen());
            phone.TapRow("Graph traversal");
            phone.Answer("Start Live Class");
            // The lecturer's start address is kept before switching users, so that it can be
            // checked together with the student's join addresses from phone.Opened.
            var started = phone.Opened.Last();
            Relogin("2301103045", "amina123");
            OpenClassPage("EL_LiveLectures");
            phone.TapRow("Graph traversal");
            phone.Answer("Join Live Class");
            // The last live_lectures row is the lecture just added, and its id goes into the join
            // address.
            var id = (string)Store.T("live_lectures").Last()["id"];
            Assert.Equal(new Uri(Api + $"staff_api.aspx?data=JoinClass&vid={id}&username=2301103045"), phone.Opened.Last());
            foreach (var joined in phone.Opened.Prepend(started))
                Assert.Equal("https://meet.example/dsa-graphs", Browse(joined).Headers.Location?.ToString());
            phone.Refresh();
            // After the lecturer's start and the student's join addresses were fetched, the
            // refreshed row reports two attendees.
            Assert.Contains("Attendance: 2", phone.Screen());
        }

        [Fact]
        public void View_attendance_does_not_join_the_lecture()
        {
            LoginStaff();
            OpenClassPage("EL_LiveLectures");
            var attended = Store.T("lecture_attendance").Count;
            phone.TapRow("Binary search trees");
            phone.Answer("View Attendance");
            // Viewing attendance hands nothing to the browser and adds no lecture_attendance row.
            Assert.Empty(phone.Opened);
            Assert.Equal(attended, Store.T("lecture_attendance").Count);
        }

        [Fact]
        public void Lecturer_opens_a_class_from_the_zoom_class_list_of_the_period()
        {
            LoginStaff();
            phone.Open("EL_ZoomClasses");
            Assert.Contains("DATA STRUCTURES AND ALGORITHMS", phone.Screen());
            phone.TapRow("BUSINESS STATISTICS");
            // Tapping a class stores both its id and its course code as preferences for the class
            // pages.
            Assert.Equal("502", Pref("cid"));
            Assert.Equal("BBA2203", Pref("course_id"));
        }

        [Fact]
        public void E_resources_are_searched_and_opened_in_the_browser()
        {
            LoginStudent();
            phone.TapRow("E-Resources Centre");
            Assert.Contains("Business Source Library", phone.Screen());
            phone.Type("txtSearch", "ALGORITHMS");
            // Typing a search term filters the list at once, with no search button, hiding entries
            // that do not match.
            Assert.DoesNotContain("Business Source Library", phone.Screen());
            phone.TapRow("Computing Digital Archive");
            phone.Answer("Yes");
            Assert.Equal(new Uri("https://archive.example/computing"), phone.Opened.Single());
        }

        [Fact]
        public void Library_categories_search_and_a_resource_served_back()
        {
            LoginStudent();
            phone.TapRow("Digital Library");
            var screen = phone.Screen();
            Assert.Contains("100,000+", screen);
            Assert.Contains("Medical Studies Library", screen);
            phone.TapRow("Law Library");
            Assert.Contains("LIBRARY:Law Library", phone.Screen());
            Assert.DoesNotContain("Human Anatomy Atlas", phone.Screen());
            phone.TapRow("Contract Law Casebook");
            phone.Answer("Yes");
            var file = Browse(phone.Opened.Single());
            // The opened address serves back the exact bytes of the stored file.
            Assert.Equal(Store.GetFile("digitallib/mobile/content/contract_law_casebook.pdf"), file.Content.ReadAsByteArrayAsync().Result);
            phone.Back();
            phone.TapRow("Search Library");
            // The text answers the search prompt, and the following dialog echoes the term in
            // quotes.
            phone.Answer("anatomy");
            Assert.Contains("Showing Results for \"anatomy\"", phone.Dialog);
            phone.Answer("OK");
            Assert.Contains("Human Anatomy Atlas", phone.Screen());
            Assert.DoesNotContain("Contract Law Casebook", phone.Screen());
        }

        [Fact]
        public void Member_sees_the_borrowing_record()
        {
            LoginStudent();
            phone.Open("MyLibProfile");
            var screen = phone.Screen();
            Assert.Contains("LIB PROFILE FOR NAKATO AMINA", screen);
            Assert.Contains("Business Statistics Made Simple", screen);
            // The amount is shown with a thousands separator.
            Assert.Contains("1,500", screen);
        }

        [Fact]
        public void Lecturer_texts_one_student_and_the_class_and_opens_a_chat()
        {
            LoginStaff();
            OpenClassPage("EL_StudentEnrolmentCentre");
            phone.TapRow("NAKATO AMINA");
            phone.Answer("Send SMS");
            phone.Answer("Assignment due Friday");
            phone.Tap("Group SMS");
            phone.Answer("No class tomorrow");
            // The group SMS goes to both students on the class list, so the last toast counts 2
            // numbers.
            Assert.Equal("Message sent to 2 number(s).", phone.Toasts.Last());
            // The first student's number appears twice, once for the single SMS and once for the
            // group one. Each outbox message ends with " - By " and the lecturer's name.
            Assert.Equal(new[] { "0772100101 Assignment due Friday - By OKELLO JAMES", "0772100101 No class tomorrow - By OKELLO JAMES",
                "0701200202 No class tomorrow - By OKELLO JAMES" },
                Store.T("outbox").Where(o => (string)o["kind"] == "sms").Select(o => o["to"] + " " + o["message"]));
            phone.TapRow("SSEMPALA YUSUF");
            phone.Answer("Start Chat");
            Assert.Contains("Sir, is the test open book?", phone.Screen());
        }

        [Fact]
        public void Group_sms_prompts_before_sending_and_never_texts_another_status_list()
        {
            LoginStaff();
            OpenClassPage("EL_StudentEnrolmentCentre");
            phone.Tap("Group SMS");
            // When the prompt opens, the list has finished loading, so no loading marker is on
            // screen.
            Assert.DoesNotContain("(loading:", phone.Screen());
            // A null answer cancels the prompt, and "OK" closes the notice that follows.
            phone.Answer(null);
            phone.Answer("OK");
            ServerApp.Down = true;
            // Picking the Pending list while the server is down fails with an error and clears the
            // previous list from the screen. The later group SMS then sends nothing at all.
            phone.Pick("txt_status", "Pending");
            Assert.StartsWith("alert : Error!", phone.Dialog);
            phone.Answer("OK");
            Assert.DoesNotContain("NAKATO AMINA", phone.Screen());
            ServerApp.Down = false;
            phone.Tap("Group SMS");
            phone.Answer("No class tomorrow");
            Assert.DoesNotContain(Store.T("outbox"), o => (string)o["kind"] == "sms");
        }

        [Fact]
        public void Student_scores_a_lecturer_and_the_evaluation_status_changes()
        {
            LoginStudent();
            phone.TapRow("Lecturer Evaluation");
            phone.TapRow("BBA2203 - BUSINESS STATISTICS");
            Assert.Contains("Current Score: NIL", phone.Screen());
            // The scores 5, 4 and 3 give an average of 12 / 3 = 4.00 and a stored total of 12,
            // which the final Sum checks.
            foreach (var (question, score) in new[] { ("course outline", "5 - \U0001F970 Excellent"), ("attended classes", "4 - \U0001F60DVery Good"),
                         ("coursework promptly", "3 - \U0001F44FGood") })
            {
                phone.TapRow(question);
                phone.Answer(score);
                phone.Answer("OK");
            }
            Assert.Contains("Your Average Score: 4.00", phone.Screen());
            phone.Type("txt_comments", "Clear explanations.");
            phone.Tap("Submit Evaluation");
            Assert.Contains("Evaluation Results Submitted", phone.Dialog);
            phone.Answer("OK");
            phone.Back();
            // Screen lines are split on '\n', and Single requires exactly one line for BBA2203.
            // That line must show both the new status and the comment.
            var row = phone.Screen().Split('\n').Single(l => l.Contains("BBA2203"));
            Assert.Contains("Evaluated", row);
            Assert.Contains("Clear explanations.", row);
            Assert.Equal(12, Store.T("eval_scores").Where(s => (string)s["course_id"] == "BBA2203").Sum(s => (int)s["Score"]));
        }

        [Fact]
        public void Without_a_connection_the_no_internet_page_shows()
        {
            LoginStudent();
            phone.TapRow("Digital Classes");
            phone.TapRow("DATA STRUCTURES AND ALGORITHMS");
            // Going offline before opening a class page shows pop_nointernet instead of the page.
            phone.Online = false;
            phone.TapRow("Class Discussions");
            Assert.IsType<pop_nointernet>(phone.Page);
        }

        [Fact]
        public void A_failed_fetch_shows_the_error_and_not_the_list_of_the_class_opened_before()
        {
            LoginStaff();
            phone.TapRow("Digital Classes");
            // Each menu is first opened for one class so that its rows are on screen. The test
            // then goes back twice, opens the other class while the server is down, and requires
            // the error to leave none of the first class's rows behind.
            foreach (var (menu, row) in new[] { ("Class Discussions", "Which sorting"), ("Live Lectures", "Binary search trees") })
            {
                phone.TapRow("DATA STRUCTURES AND ALGORITHMS");
                phone.TapRow(menu);
                Assert.Contains(row, phone.Screen());
                phone.Back();
                phone.Back();
                phone.TapRow("BUSINESS STATISTICS");
                ServerApp.Down = true;
                phone.TapRow(menu);
                Assert.Contains("Error!", phone.Dialog);
                phone.Answer("OK");
                Assert.DoesNotContain(row, phone.Screen());
                ServerApp.Down = false;
                phone.Back();
                phone.Back();
            }
        }

        [Fact]
        public void A_cancelled_sms_prompt_sends_nothing()
        {
            LoginStaff();
            OpenClassPage("EL_StudentEnrolmentCentre");
            phone.TapRow("NAKATO AMINA");
            phone.Answer("Send SMS");
            // A null answer cancels the message prompt. The empty message is refused, and nothing
            // reaches the outbox.
            phone.Answer(null);
            Assert.Contains("Sorry! No message specified", phone.Dialog);
            Assert.DoesNotContain(Store.T("outbox"), o => (string)o["kind"] == "sms");
        }

        [Fact]
        public void A_students_action_sheets_hold_no_lecturer_actions()
        {
            LoginStudent();
            foreach (var (page, row) in new[] { ("EL_Discussions", "Which sorting"), ("EL_LiveLectures", "Binary search trees"),
                         ("EL_StudentEnrolmentCentre", "SSEMPALA YUSUF") })
            {
                OpenClassPage(page);
                phone.TapRow(row);
                // Each row tap must open an action sheet, and its text must hold no Delete, Edit
                // or Start option for a student.
                Assert.StartsWith("sheet", phone.Dialog);
                Assert.DoesNotContain(new[] { "<Delete", "<Edit", "<Start" }, a => phone.Dialog.Contains(a));
                phone.Answer("Cancel");
                phone.Back();
            }
        }
    }
}
