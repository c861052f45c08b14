/*
 * Tests of class 501's coursework tasks and class tests, seen by lecturer EMP0101 and by students
 * Amina and Yusuf. `Enter` starts a fresh phone for each user and walks to a class page, while the
 * server store keeps what earlier steps wrote, so one test can write as the lecturer and check as
 * a student. `Act` taps a row and answers the sheets that follow, `Submit` confirms a form and
 * closes the server's reply, and `Upload` fills an upload form from a temporary file. Results are
 * checked on screen (`Line`), in store rows (`Row`) and in files fetched over HTTP under `Link`
 * (`Served`). Some tests turn `ServerApp.Down` on and off to check errors and retries. Others set
 * `CultureInfo.CurrentCulture` and restore it in a finally block so that later tests do not
 * inherit it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using ralvoria.Views;
using Server;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace ralvoria.Tests
{
    /// <summary>Coursework and class tests of class 501 (CSC2101, lecturer EMP0101; students Amina and Yusuf).</summary>
    public class CourseworkTests : AppTest
    {
        /// <summary>
        /// The lecturer's staff code and the two students' registration numbers. `Enter` looks up
        /// each one's password and campus from the store.
        /// </summary>
        const string Staff = "EMP0101", Amina = "2301103045", Yusuf = "2302205012";
        const string Sorting = "bubble sort", Bst = "binary search tree", Test1 = "Test 1", Test2 = "Test 2";
        /// <summary>
        /// Base URL of coursework files. Opened attachments and submissions are expected at this
        /// URL followed by the stored document name.
        /// </summary>
        const string Link = "https://erpmc.campus.example/coursework/";

        // Logs `user` in on a phone of their own and opens `page` of class 501 from the class home.
        void Enter(string page, string user = Staff)
        {
            // Reads the seed account so that `Enter` needs no passwords written into the tests.
            // SwitchTo starts a new phone, so the page stack of the previous user is dropped.
            var u = AccountApi.User(Store, user);
            SwitchTo(user, (string)u["password"], (string)u["campus"]);
            OpenClassPage(page);
        }

        // Taps the list row containing `row`, then gives the answers to the dialogs that follow.
        void Act(string row, params string[] answers)
        {
            phone.TapRow(row);
            // Answers are given in order, one per dialog or sheet that appears after the tap.
            foreach (var a in answers) phone.Answer(a);
        }

        // Taps a form's submit button, confirms, and checks and closes the server's reply.
        void Submit(string button, string reply)
        {
            phone.Tap(button);
            phone.Answer("Yes");
            Assert.Contains(reply, phone.Dialog);
            phone.Answer("OK");
        }

        // On an upload page: comments, a picked file, Upload.
        void Upload(string comments, string file, string text)
        {
            var path = Path.Combine(Path.GetTempPath(), file);
            // The file content is plain text, so `Served` can compare it as a string after upload.
            File.WriteAllText(path, text);
            phone.Type("txtTitle", comments);
            // The file is chosen before the "Select File..." tap, the order every upload in these
            // tests uses.
            phone.ChooseFile(path);
            phone.Tap("Select File...");
            phone.Tap("Upload");
        }

        /// <summary>
        /// Single throws when no screen line or several lines contain `text`. A check made on its
        /// result therefore ties a value to one row, for example a date to the task it belongs to.
        /// </summary>
        string Line(string text) => phone.Screen().Split('\n').Single(l => l.Contains(text));
        static string Served(string url) => new HttpClient().GetStringAsync(url).Result;
        /// <summary>
        /// SingleOrDefault returns null when no row matches, which is how deletions are asserted,
        /// and throws when several rows match. The row returned is the store's own object, so later
        /// reads see updates made in place.
        /// </summary>
        static JObject Row(string table, Func<JObject, bool> which) => ServerApp.Store.T(table).SingleOrDefault(which);

        // A test of class 501 a week ahead, 09:00-17:00.
        int AddOpenTest()
        {
            // The deadline is a week from today, with start at 09:00 and end at 17:00 that day.
            // The text begins "Test 2", so `Test2` finds its row, and the tests below expect it
            // listed as Open. Store.Add returns the stored row, whose assigned id is returned.
            var day = DateTime.Today.AddDays(7);
            return (int)Store.Add("tests", new JObject
            {
                ["class_id"] = "501", ["task_text"] = "<p>Test 2: trees and graphs.</p>", ["date_created"] = DateTime.Now.ToString("s"),
                ["deadline"] = day.ToString("s"), ["start_time"] = day.AddHours(9).ToString("s"), ["end_time"] = day.AddHours(17).ToString("s")
            })["id"];
        }

        // From a task's or test's attachment page, the lecturer uploads a file and opens it; then the student
        // (`view` on the row of the list page) lists and opens it too.
        void AttachAndOpen(string listPage, string row, string view)
        {
            // The lecturer is on an attachment page here. The upload is confirmed by toast, the
            // list is reopened, and the new row is opened with "Yes".
            phone.Tap("cmdAddNew");
            Upload("Starter code", "starter code.txt", "class Node { int key; Node left, right; }");
            Assert.Contains("Attachment Uploaded Successfully.", phone.Toasts);
            phone.Tap("Close");
            Act("Starter code", "Yes");
            var url = phone.Opened.Last().ToString();
            // The served name is digits, an underscore, then the file name with its space turned
            // into an underscore: "starter code.txt" becomes "<n>_starter_code.txt".
            Assert.Matches("^" + Link + @"\d+_starter_code\.txt$", url);
            Assert.Equal("class Node { int key; Node left, right; }", Served(url));

            // The student, on a phone of their own, must open the very same URL from the list
            // page's view action.
            Enter(listPage, Amina);
            Act(row, view);
            Act("Starter code", "Yes");
            Assert.Equal(url, phone.Opened.Last().ToString());
        }

        [Fact]
        public void Coursework_tasks_are_listed_for_lecturer_and_student()
        {
            Enter("EL_CourseWork");
            Assert.Contains("15 January, 2027", Line(Bst));
            Assert.Contains(Sorting, phone.Screen());
            // No line of class 501's coursework page may contain "sales data".
            Assert.DoesNotContain("sales data", phone.Screen());

            Enter("EL_CourseWork", Amina);
            Assert.Contains(Bst, phone.Screen());
            Assert.Contains(Sorting, phone.Screen());
            // The add button is absent from the student's screen, so only the lecturer can add
            // tasks.
            Assert.DoesNotContain("cmdAddNew", phone.Screen());
        }

        [Fact]
        public void Lecturer_adds_edits_and_deletes_a_task()
        {
            Enter("EL_CourseWork");
            Act(Sorting, "View Submissions");
            phone.Back();
            phone.Tap("cmdAddNew");
            phone.Type("txtTitle", "Implement a stack with an array.");
            var due = DateTime.Today.AddDays(20);
            phone.PickDate("txtDeadline", due);
            Submit("Submit Question", "Coursework Task Saved Successfully.");
            // The new task belongs to class 501, and its deadline is stored in sortable "s" form,
            // e.g. 2026-03-20T00:00:00.
            var task = Row("coursework", w => (string)w["task_text"] == "Implement a stack with an array.");
            Assert.Equal("501", (string)task["class_id"]);
            Assert.Equal(due.ToString("s"), (string)task["deadline"]);

            phone.Tap("Close");
            Assert.Contains(Sorting, phone.Screen());
            Act("stack with an array", "Edit Task");
            phone.Type("txtTitle", "Implement a stack with a linked list.");
            Submit("Submit Question", "Coursework Task Saved Successfully.");
            // The row object read before the edit is rechecked. These assertions rely on the store
            // updating it in place, and the deadline must survive an edit that only changes the
            // text.
            Assert.Equal("Implement a stack with a linked list.", (string)task["task_text"]);
            Assert.Equal(due.ToString("s"), (string)task["deadline"]);

            phone.Tap("Close");
            Act("stack with a linked list", "Delete Task", "Yes");
            Assert.Contains("Task Deleted Successfully.", phone.Dialog);
            phone.Answer("OK");
            // After deletion, no row keeps the task's id.
            Assert.Null(Row("coursework", w => (int)w["id"] == (int)task["id"]));
            Assert.DoesNotContain("stack", phone.Screen());
        }

        [Fact]
        public void Lecturer_attaches_a_file_to_a_task_and_both_roles_open_it()
        {
            Enter("EL_CourseWork");
            Act(Bst, "Manage Attachments");
            // The BST task starts with no attachments, so the page opens with a "No Results Found"
            // dialog.
            Assert.Contains("No Results Found", phone.Dialog);
            phone.Answer("OK");
            AttachAndOpen("EL_CourseWork", Bst, "View Attachments");
        }

        [Fact]
        public void Student_submits_coursework_sees_opens_and_deletes_it()
        {
            Enter("EL_CourseWork", Amina);
            Act(Bst, "Submit Coursework");
            Upload("My BST", "bst answer.py", "class Node: pass");
            Assert.Contains("Submitted Successfully.", phone.Toasts);
            // 1002 is the BST task's id. The store fills in the student's name and the document
            // name from the upload.
            var sub = Row("submissions", s => (string)s["stud_reg_no"] == Amina && (int)s["cid"] == 1002);
            Assert.Equal("NAKATO AMINA", (string)sub["stud_name"]);
            var name = (string)sub["doc_name"];
            Assert.Contains("My BST", Line(name));

            Act(name, "View Document");
            // Viewing a submission opens `Link` plus its stored name, and that URL serves the
            // uploaded text.
            Assert.Equal(Link + name, phone.Opened.Last().ToString());
            Assert.Equal("class Node: pass", Served(Link + name));

            Act(name, "Delete Document", "Yes");
            Assert.Contains("Submission Deleted Successfully.", phone.Toasts);
            Assert.DoesNotContain(name, phone.Screen());
            Assert.Null(Row("submissions", s => (int)s["id"] == (int)sub["id"]));
            // Deleting the submission also removes its file from the store, not just its row.
            Assert.Null(Store.GetFile("coursework/" + name));
        }

        [Fact]
        public void Lecturer_lists_the_submissions_to_a_task_and_opens_one()
        {
            Enter("EL_CourseWork");
            Act(Sorting, "View Submissions");
            Assert.Contains("2302205012", Line("SSEMPALA YUSUF"));
            Assert.Contains("Sorting report", phone.Screen());
            Act("SSEMPALA YUSUF", "Yes");
            // Submission 1006 is Yusuf's seeded sorting report. Its served body starts with the
            // PDF signature "%PDF".
            Assert.Equal(Link + "1006_sorting_report.pdf", phone.Opened.Last().ToString());
            Assert.StartsWith("%PDF", Served(Link + "1006_sorting_report.pdf"));
        }

        [Fact]
        public void Tests_are_listed_for_both_roles_with_each_students_upload_status()
        {
            var open = AddOpenTest();
            // Gives Amina a submission to the new open test, so her row shows Submitted while
            // Yusuf's still shows Open.
            Store.Add("submissions", new JObject { ["cid"] = open, ["stud_reg_no"] = Amina, ["stud_name"] = "NAKATO AMINA", ["doc_name"] = "x.pdf" });
            Enter("EL_TestList");
            Assert.Contains("Locked", Line(Test1));
            // Test 1's row carries its date, 20 October 2026, beside its Locked status.
            Assert.Contains("20 October, 2026", Line(Test1));
            Assert.Contains("Open", Line(Test2));

            Enter("EL_TestList", Amina);
            Assert.Contains("Locked", Line(Test1));
            Assert.Contains("Submitted", Line(Test2));

            Enter("EL_TestList", Yusuf);
            Assert.Contains("Open", Line(Test2));
        }

        [Fact]
        public void Lecturer_adds_edits_and_deletes_a_test()
        {
            Enter("EL_CourseWork");
            // Sorting has no attachments, so "OK" closes the "No Results Found" dialog. The two
            // Backs return to the class home, from which Class Tests is opened.
            Act(Sorting, "Manage Attachments", "OK");
            phone.Back();
            phone.Back();
            phone.TapRow("Class Tests");
            phone.Tap("cmdAddNew");
            var day = new DateTime(DateTime.Today.Year + 1, 3, 20);
            phone.Type("txtTitle", "Test 2: answer all questions.");
            phone.PickDate("txtDeadline", day);
            phone.Pick("txtStartTime", "09:30 AM");
            phone.Pick("txtEndTime", "07:30 PM");
            Submit("Submit Question", "Test Saved Successfully.");
            var test = Row("tests", t => (string)t["task_text"] == "Test 2: answer all questions.");
            // The times picked in 12-hour form are stored as hours past the deadline day: 09:30 AM
            // is day + 9.5 h, 07:30 PM is day + 19.5 h.
            Assert.Equal(day.AddHours(9.5).ToString("s"), (string)test["start_time"]);
            Assert.Equal(day.AddHours(19.5).ToString("s"), (string)test["end_time"]);

            phone.Tap("Close");
            Assert.Contains("07:30 PM", Line(Test2));
            Assert.Contains("Locked", Line(Test1));
            Act(Test2, "Edit Test");
            phone.Type("txtTitle", "Test 2: answer any three questions.");
            phone.Pick("txtEndTime", "06:30 PM");
            Submit("Submit Question", "Test Saved Successfully.");
            Assert.Equal("Test 2: answer any three questions.", (string)test["task_text"]);
            Assert.Equal(day.ToString("s"), (string)test["deadline"]);
            Assert.Equal(day.AddHours(9.5).ToString("s"), (string)test["start_time"]);
            // Only the end time and text changed: 06:30 PM gives day + 18.5 h, while the deadline
            // and the 09:30 start keep their stored values.
            Assert.Equal(day.AddHours(18.5).ToString("s"), (string)test["end_time"]);

            phone.Tap("Close");
            Act(Test2, "Delete Test", "Yes");
            Assert.Contains("Test Deleted Successfully.", phone.Dialog);
            phone.Answer("OK");
            Assert.Null(Row("tests", t => (int)t["id"] == (int)test["id"]));
            Assert.DoesNotContain(Test2, phone.Screen());
        }

        [Fact]
        public void Lecturer_attaches_a_file_to_a_test_and_both_roles_open_it()
        {
            Enter("EL_TestList");
            Act(Test1, "Manage Attachments");
            // Test 1 already has a seeded question paper, so its attachment page opens with a list
            // and no dialog.
            Assert.Contains("Test 1 question paper", phone.Screen());
            AttachAndOpen("EL_TestList", Test1, "View Attachments");
        }

        [Fact]
        public void Student_submits_to_an_open_test_sees_and_deletes_it()
        {
            var open = AddOpenTest();
            Enter("EL_TestList", Amina);
            Act(Test2, "Submit Test");
            Upload("My answers", "test2 answers.txt", "1. A tree is a connected acyclic graph.");
            Assert.Contains("Submitted Successfully.", phone.Toasts);
            var sub = Row("submissions", s => (string)s["stud_reg_no"] == Amina && (int)s["cid"] == open);
            Assert.Contains("My answers", phone.Screen());

            Act("My answers", "Delete Document", "Yes");
            Assert.Contains("Submission Deleted Successfully.", phone.Toasts);
            // Deleting her only submission leaves the list empty.
            Assert.Contains("(no rows)", phone.Screen());
            Assert.Null(Row("submissions", s => (int)s["id"] == (int)sub["id"]));
        }

        [Fact]
        public void Lecturer_marks_a_test_submission_and_the_student_sees_the_mark()
        {
            Enter("EL_TestList");
            Act(Test1, "View Submissions");
            Assert.Contains("NAKATO AMINA", phone.Screen());
            Act("SSEMPALA YUSUF", "View Document");
            // Submission 1008 is Yusuf's seeded Test 1 answer file.
            Assert.Equal(Link + "1008_test1_answers.pdf", phone.Opened.Last().ToString());
            Act("SSEMPALA YUSUF", "Submit Scores");
            phone.Type("txtComments", "Well argued; cite your sources.");
            phone.Type("txtScore", "17.5");
            Submit("Submit Scores", "Scores Submitted Successfully.");
            // The mark is stored as a number, 17.5, not as the typed string.
            Assert.Equal(17.5, (double)Row("submissions", s => (int)s["id"] == 1008)["score"]);

            Enter("EL_TestList", Yusuf);
            Act(Test1, "Submit Test");
            // Yusuf sees the mark on his own submission's line and the lecturer's comment on his
            // Test 1 page.
            Assert.Contains("17.5", Line("My answers"));
            Assert.Contains("Well argued; cite your sources.", phone.Screen());
        }

        [Fact]
        public void Locked_test_opens_view_only()
        {
            Enter("EL_TestList", Amina);
            Act(Test1, "Submit Test");
            // Test 1 is locked for Amina. The page still opens, with file selection disabled and
            // her seeded feedback shown.
            Assert.Contains("Submission is locked. View Only Allowed", phone.Toasts);
            Assert.Contains("<Select File...> (disabled)", phone.Screen());
            Assert.Contains("Good; revise question 3.", phone.Screen());
            Act("Test 1 answers", "Delete Document");
            Assert.Contains("Deletion is denied. View Only Allowed", phone.Toasts);
            // A denied deletion keeps her seeded submission 1007.
            Assert.NotNull(Row("submissions", s => (int)s["id"] == 1007));
        }

        [Fact]
        public void An_edit_that_failed_to_save_is_saved_as_the_same_task_or_test_on_retry()
        {
            // The same steps run for a task (id 1002) and for a test (id 1004).
            foreach (var (page, row, edit, table, id) in new[] { ("EL_CourseWork", Bst, "Edit Task", "coursework", 1002), ("EL_TestList", Test1, "Edit Test", "tests", 1004) })
            {
                Enter(page);
                var count = Store.T(table).Count;
                Act(row, edit);
                phone.Type("txtTitle", "Rewritten question.");
                // The first save fails with the server down. The retry must update the same row,
                // so the row count stays as it was before editing.
                ServerApp.Down = true;
                phone.Tap("Submit Question");
                phone.Answer("Yes");
                Assert.Contains("Error!", phone.Dialog);
                phone.Answer("OK");
                ServerApp.Down = false;
                Submit("Submit Question", "Saved Successfully.");
                Assert.Equal("Rewritten question.", (string)Row(table, t => (int)t["id"] == id)["task_text"]);
                Assert.Equal(count, Store.T(table).Count);
            }
        }

        [Fact]
        public void Deadlines_are_saved_and_kept_on_edit_whatever_the_phone_culture()
        {
            var culture = CultureInfo.CurrentCulture;
            // en-GB writes dates day first, so a deadline that went through culture formatting
            // could come back with day and month swapped. 5 February would be one such case.
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                Enter("EL_CourseWork");
                phone.Tap("cmdAddNew");
                phone.Type("txtTitle", "Implement a queue.");
                var due = new DateTime(DateTime.Today.Year + 1, 2, 5);
                phone.PickDate("txtDeadline", due);
                Submit("Submit Question", "Coursework Task Saved Successfully.");
                var task = Row("coursework", w => (string)w["task_text"] == "Implement a queue.");
                Assert.Equal(due.ToString("s"), (string)task["deadline"]);
                phone.Tap("Close");
                Act("Implement a queue.", "Edit Task");
                Submit("Submit Question", "Coursework Task Saved Successfully.");
                Assert.Equal(due.ToString("s"), (string)task["deadline"]);

                Enter("EL_TestList");
                Act(Test1, "Edit Test");
                Submit("Submit Question", "Test Saved Successfully.");
                // Saving Test 1 unchanged must keep its seeded end time, 2026-10-20T17:00:00.
                Assert.Equal("2026-10-20T17:00:00", (string)Row("tests", t => (int)t["id"] == 1004)["end_time"]);
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void Editing_only_a_tests_text_keeps_its_times()
        {
            var culture = CultureInfo.CurrentCulture;
            // en-US uses 12-hour times. The start and end are set to 10:30 and 19:30 straight in
            // the store row, so they differ from the values AddOpenTest wrote.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try
            {
                var id = AddOpenTest();
                var test = Row("tests", t => (int)t["id"] == id);
                var day = DateTime.Today.AddDays(7);
                test["start_time"] = day.AddHours(10.5).ToString("s");
                test["end_time"] = day.AddHours(19.5).ToString("s");
                Enter("EL_TestList");
                Act(Test2, "Edit Test");
                phone.Type("txtTitle", "Test 2: trees only.");
                Submit("Submit Question", "Test Saved Successfully.");
                // Saving only new text must leave both stored times as set above.
                Assert.Equal(day.AddHours(10.5).ToString("s"), (string)test["start_time"]);
                Assert.Equal(day.AddHours(19.5).ToString("s"), (string)test["end_time"]);
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void Attachments_and_submissions_of_one_task_or_test_are_not_shown_for_another()
        {
            AddOpenTest();
            // Gives the sorting task (id 1001) an attachment, so both the sorting task and Test 1
            // have something to list.
            Store.Add("attachments", new JObject { ["cid"] = 1001, ["docname"] = "1100_sorting_hints.pdf", ["doc_comments"] = "Sorting hints" });
            Enter("EL_CourseWork");
            foreach (var (first, second, open, shown) in new[] { (Sorting, Bst, "Manage Attachments", "Sorting hints"), (Sorting, Bst, "View Submissions", "SSEMPALA YUSUF"),
                (Test1, Test2, "Manage Attachments", "Test 1 question paper"), (Test1, Test2, "View Submissions", "NAKATO AMINA") })
            {
                // Once the pairs move to tests, the run leaves the coursework page for Class
                // Tests.
                if (first == Test1 && phone.Page is EL_CourseWork) { phone.Back(); phone.TapRow("Class Tests"); }
                Act(first, open);
                Assert.Contains(shown, phone.Screen());
                phone.Back();
                Act(second, open);
                // The second item of each pair has nothing of its own, so it must show the empty
                // dialog and an empty list, not the first item's rows.
                Assert.Contains("No Results Found", phone.Dialog);
                phone.Answer("OK");
                Assert.Contains("(no rows)", phone.Screen());
                phone.Back();
            }
        }

        [Fact]
        public void Pulling_a_list_of_attachments_or_submissions_reloads_it_and_stops_refreshing()
        {
            Enter("EL_CourseWork");
            foreach (var (row, open, table, added, list) in new[] { (Sorting, "Manage Attachments", "attachments", "Sorting hints", "lv_CourseWorkAttachments"),
                (Sorting, "View Submissions", "submissions", "Late report", "lv_CourseWorkSubmissions"),
                (Test1, "Manage Attachments", "attachments", "Test 1 marking guide", "lv_TestAttachments"), (Test1, "View Submissions", "submissions", "Late answers", "lv_TestSubmissions") })
            {
                if (row == Test1 && phone.Page is EL_CourseWork) { phone.Back(); phone.TapRow("Class Tests"); }
                phone.TapRow(row);
                phone.Answer(open);
                // Closes the "No Results Found" dialog when the list opened empty.
                if (phone.Dialog != null) phone.Answer("OK");
                // One row carries the fields of both an attachment and a submission, so the same
                // literal serves both tables. 1001 is the sorting task and 1004 is Test 1.
                Store.Add(table, new JObject { ["cid"] = row == Sorting ? 1001 : 1004, ["docname"] = "x.pdf", ["doc_comments"] = added,
                    ["stud_reg_no"] = Amina, ["stud_name"] = "NAKATO AMINA", ["doc_name"] = "x.pdf", ["date_submitted"] = "2026-10-20T18:00:00" });
                phone.Refresh();
                Assert.Contains(added, phone.Screen());
                // After the pull, the list must have reloaded the new row and its refresh
                // indicator must be off.
                Assert.False(phone.Page.FindByName<ListView>(list).IsRefreshing);
                phone.Back();
            }
        }

        [Fact]
        public void A_failed_upload_is_reported_and_can_be_retried()
        {
            // The added test is open, so the student loop below can submit to Test 2.
            AddOpenTest();
            Enter("EL_CourseWork");
            Act(Bst, "Manage Attachments", "OK");
            phone.Tap("cmdAddNew");
            ServerApp.Down = true;
            Upload("Starter code", "starter code.txt", "class Node { }");
            Assert.Contains("General Error", phone.Dialog);
            phone.Answer("OK");
            ServerApp.Down = false;
            // The retry taps Upload again without choosing the file again, so the form keeps the
            // comments and the file after a failure.
            phone.Tap("Upload");
            Assert.Contains("Attachment Uploaded Successfully.", phone.Toasts);

            foreach (var (page, row, submit) in new[] { ("EL_CourseWork", Bst, "Submit Coursework"), ("EL_TestList", Test2, "Submit Test") })
            {
                Enter(page, Amina);
                Act(row, submit);
                ServerApp.Down = true;
                Upload("My answer", "answer.txt", "42");
                // A student's failed upload raises two "General Error" alerts, and both are closed
                // before the retry.
                Assert.Equal(2, phone.Alerts.Count(a => a.Contains("General Error")));
                phone.Answer("OK");
                phone.Answer("OK");
                ServerApp.Down = false;
                phone.Tap("Upload");
                Assert.Contains("Submitted Successfully.", phone.Toasts);
                Assert.Contains("My answer", phone.Screen());
            }
        }

        [Fact]
        public void Dismissing_the_sheet_of_a_submitted_document_leaves_it_as_it_was()
        {
            foreach (var (page, user, row, submit, doc) in new[] { ("EL_CourseWork", Yusuf, Sorting, "Submit Coursework", "Sorting report"), ("EL_TestList", Amina, Test1, "Submit Test", "Test 1 answers") })
            {
                Enter(page, user);
                Act(row, submit);
                phone.TapRow(doc);
                // A null answer dismisses the document's sheet without choosing an action, so no
                // dialog follows and the document stays listed.
                phone.Answer(null);
                Assert.Null(phone.Dialog);
                Assert.Contains(doc, phone.Screen());
            }
        }

        [Fact]
        public void Without_a_connection_the_no_internet_popup_shows_over_the_cached_list()
        {
            Enter("EL_CourseWork");
            phone.Online = false;
            phone.Refresh();
            // Offline, refreshing the list brings up the no-internet page. Tapping its icon
            // returns to the list loaded before, which still shows the BST task.
            Assert.IsType<pop_nointernet>(phone.Page);
            phone.Tap("icon_internet");
            Assert.Contains(Bst, phone.Screen());
        }
    }
}
