/*
 * UI tests drive the e-learning screens of the app through a simulated phone, backed by an
 * in-process server whose tables and files the tests read directly. Each test logs in as a student
 * or a lecturer and taps rows and buttons by their visible text. It then checks the page type, the
 * rendered screen text, dialogs, toasts and alerts, and what the server recorded: outbox messages,
 * content rows, evaluation scores and stored files. Failures are simulated by setting
 * ServerApp.Down or phone.Online. The helpers Top, Opens, OpenClass and SentCode hold the
 * navigation and OTP steps that several tests repeat.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using ralvoria.Views;
using Server;
using Xamarin.Forms;
using Xunit;

namespace ralvoria.Tests
{
    public class ElearningTests : AppTest
    {
        /// <summary>
        /// Shared by every test to download URLs the app hands out (web view sources, opened
        /// links), proving the server really serves the expected text behind them.
        /// </summary>
        static readonly HttpClient web = new HttpClient();
        /// <summary>
        /// Builds the semester label from the server's current semester, e.g. "1" gives "Semester
        /// 1". It is matched against the class period row and picked in the semester picker.
        /// </summary>
        string Sem => "Semester " + Server.Store.Sem;

        // The page on top of the navigation stack (under any popup or dialog).
        Page Top => phone.App.MainPage.Navigation.NavigationStack.Last();

        // Taps a row, checks the page it opens, then goes back past that page's dialogs and popups.
        void Opens<T>(string row) where T : Page
        {
            // The loop below keeps pressing Back until a page of another type is on top, so the
            // test returns to the page that holds the row. It relies on Back eventually removing
            // the T page.
            phone.TapRow(row);
            Assert.IsType<T>(Top);
            while (Top is T) phone.Back();
        }

        /// <summary>
        /// Works from either home page: both the student and the staff home have a "Digital
        /// Classes" row listing courses by name. Tapping one must land on the class home itself, so
        /// phone.Page is checked rather than Top.
        /// </summary>
        void OpenClass(string course)
        {
            phone.TapRow("Digital Classes");
            phone.TapRow(course);
            Assert.IsType<EL_CourseHome>(phone.Page);
        }

        /// <summary>
        /// Takes the newest outbox message of the given kind and returns the text after its first
        /// ": ". For example, "Your code: 4821" gives "4821". It throws if no message of that kind
        /// exists or if the text has no ": ".
        /// </summary>
        string SentCode(string kind) => ((string)Store.T("outbox").Last(m => (string)m["kind"] == kind)["message"]).Split(": ")[1];

        [Fact]
        public void Student_home_shows_quick_facts_and_opens_every_service()
        {
            LoginStudent();
            // The first quick-fact row (index 0) counts the student's enrolled classes. The seeded
            // student has two, CSC2101 and BBA2203.
            Assert.Contains("0: MY CLASSES | 2 | enrolled", phone.Screen());
            Opens<EL_StudAllocations>("MY CLASSES");
            Opens<EL_MyChatList>("CHATS");
            Opens<EL_StudAllocations>("Digital Classes");
            // Handled by hand instead of with Opens so the tab strip can be checked while the page
            // is shown: Results must be the selected tab.
            phone.TapRow("Results Centre");
            Assert.IsType<StudentResultCentre>(Top);
            Assert.Contains("tabs: [Results] | Coursework", phone.Screen());
            while (Top is StudentResultCentre) phone.Back();
            Opens<EL_StaffEvaluation>("Lecturer Evaluation");
            Opens<EL_EResources>("E-Resources Centre");
            Opens<DigitalLibHome>("Digital Library");
            phone.TapRow("General Announcements");
            // General Announcements shows a WebsiteViewer wrapping a WebView. The page's URL is
            // fetched to check that student notices are present and the staff-only "Marks
            // Submission" notice is not.
            var page = web.GetStringAsync(((UrlWebViewSource)((WebView)((WebsiteViewer)phone.Page).Content).Source).Url).Result;
            Assert.Contains("Course Registration Deadline", page);
            Assert.Contains("Semester Opening", page);
            Assert.DoesNotContain("Marks Submission", page);
            phone.Back();
            phone.TapRow("NORNETOR Repository");
            // Single() also shows that the announcements row did not open an external URL; only
            // this repository link reached phone.Opened.
            Assert.Equal("http://www.repository.example/", phone.Opened.Single().ToString());
        }

        [Fact]
        public void Staff_home_opens_every_service_and_logs_out()
        {
            LoginStaff();
            Opens<EL_StaffAllocations>("Digital Classes");
            Opens<ClaimingCentre>("Teaching Claims");
            phone.TapRow("Announcements");
            // The staff announcements are the mirror of the student ones: staff notices are in,
            // and the student registration deadline is out.
            var page = web.GetStringAsync(((UrlWebViewSource)((WebView)((WebsiteViewer)phone.Page).Content).Source).Url).Result;
            Assert.Contains("Marks Submission", page);
            Assert.DoesNotContain("Course Registration Deadline", page);
            phone.Back();
            Opens<EL_EResources>("Journals & E-Books");
            Opens<DigitalLibHome>("Digital Library");
            phone.TapRow("DSpace Repository");
            // The staff repository link differs from the student one checked in the other test.
            Assert.Equal("http://repository.example/", phone.Opened.Single().ToString());
            phone.Tap("Logout");
            phone.Answer("Yes");
            Assert.IsType<Login>(phone.Page);
            // Confirming logout must return to Login and clear the stored user number preference.
            Assert.Null(Pref("userno"));
        }

        [Fact]
        public void Students_and_lecturers_see_their_classes_for_a_period_and_open_one()
        {
            LoginStudent();
            phone.TapRow("Digital Classes");
            var screen = phone.Screen();
            Assert.Contains("CSC2101 - DATA STRUCTURES AND ALGORITHMS", screen);
            Assert.Contains("BBA2203 - BUSINESS STATISTICS", screen);
            Assert.Contains("BY: OKELLO JAMES", screen);
            // The seeded classes belong to the current academic year only, so the previous year
            // lists nothing. Picking the current year again restores the list.
            phone.Pick("txt_year", Server.Store.PrevAcad);
            Assert.Contains("(no rows)", phone.Screen());
            phone.Pick("txt_year", Server.Store.Acad);
            phone.TapRow("BUSINESS STATISTICS");
            Assert.IsType<EL_CourseHome>(phone.Page);
            // Opening a class stores its id in preferences; 502 is BUSINESS STATISTICS, and the
            // class pages read it back.
            Assert.Equal("502", Pref("cid"));
            phone.Back();
            Assert.IsType<EL_StudAllocations>(phone.Page);
            phone.Back();

            phone.Tap("Logout");
            phone.Answer("Yes");
            // A second lecturer on another campus must see only their own class, EDU1101, not the
            // first lecturer's CSC2101.
            LoginAs("EMP0402", "sarah123", "Arua Campus");
            phone.TapRow("Digital Classes");
            screen = phone.Screen();
            Assert.Contains("EDU1101 - FOUNDATIONS OF EDUCATION", screen);
            Assert.DoesNotContain("CSC2101", screen);
            // The seeded class runs in the Semester system, so switching to Term empties the list.
            phone.Pick("txt_system", "Term");
            Assert.Contains("(no rows)", phone.Screen());
            phone.Pick("txt_system", "Semester");
            phone.TapRow("FOUNDATIONS OF EDUCATION");
            Assert.IsType<EL_CourseHome>(phone.Page);
            Assert.Equal("503", Pref("cid"));
            // For staff, opening a class stores both the class id and the lecturer's staff number.
            Assert.Equal("EMP0402", Pref("staffno"));
        }

        [Fact]
        public void Class_home_shows_summary_and_opens_every_menu_row_for_both_roles()
        {
            LoginStudent();
            OpenClass("DATA STRUCTURES");
            var screen = phone.Screen();
            // The STUDENTS count is per class: two students take CSC2101, and only one takes
            // BBA2203, as checked for staff below.
            Assert.Contains("STUDENTS | 2 | enrolled", screen);
            Assert.Contains($"PERIOD | {Server.Store.Acad} | {Sem}", screen);
            Assert.Contains("CONTENT | 1 | items uploaded", screen);
            // Students get no Results Centre row in the class menu; only the staff menu has one.
            Assert.DoesNotContain("Results Centre", screen);
            Opens<EL_ClassAnnoucements>("Class Announcements");
            Opens<EL_StudentEnrolmentCentre>("Classmates");
            Opens<CourseContentList>("Digital Content");
            Opens<EL_LiveLectures>("Live Lectures");
            Opens<EL_CourseWork>("Course Work");
            Opens<EL_TestList>("Class Tests");
            Opens<EL_MyChatList>("Lecturer Chats");
            Opens<EL_ClassChat>("Class Chatroom");
            Opens<EL_Discussions>("Class Discussions");

            phone.Tap("Logout");
            phone.Answer("Yes");
            LoginStaff();
            OpenClass("BUSINESS STATISTICS");
            Assert.Contains("STUDENTS | 1 | enrolled", phone.Screen());
            // The staff menu names the same pages differently ("Student Enrolment", "Student
            // Chats"). Results Centre goes first to the OTP check, not straight to results.
            Opens<EL_StudentEnrolmentCentre>("Student Enrolment");
            Opens<EL_MyChatList>("Student Chats");
            Opens<EL_OTPCheck>("Results Centre");
        }

        [Fact]
        public void Otp_sent_by_sms_or_email_opens_teaching_allocation_and_a_wrong_code_is_refused()
        {
            LoginStaff();
            OpenClass("DATA STRUCTURES");
            phone.TapRow("Results Centre");
            // Any code is refused before one has been requested, so a dash is enough here.
            phone.Type("txtOTPCode", "-");      // no code requested yet
            phone.Tap("Confirm Code");
            Assert.Contains("Access Denied. Invalid OTP Code", phone.Dialog);
            phone.Answer("OK");
            phone.Tap("Request OTP Code");
            // The toast masks the phone number after its first eight digits, while the outbox
            // holds the full number the SMS went to.
            Assert.Contains("OTP Code Sent to [ 07524004.... ]", phone.Toasts);
            Assert.Equal("0752400404", (string)Store.T("outbox").Last()["to"]);
            // Putting a "9" in front of the real code makes it wrong, so access is refused and the
            // user stays on the OTP page.
            phone.Type("txtOTPCode", "9" + SentCode("sms"));
            phone.Tap("Confirm Code");
            Assert.Contains("Access Denied. Invalid OTP Code", phone.Dialog);
            phone.Answer("OK");
            Assert.IsType<EL_OTPCheck>(phone.Page);

            // Ticking cb_email sends the next code by email to the lecturer's address instead of
            // by SMS.
            phone.Check("cb_email", true);
            phone.Tap("Request OTP Code");
            var mail = Store.T("outbox").Last();
            Assert.Equal("james.okello@staff.example", (string)mail["to"]);
            Assert.Equal("NORNETOR Mobile OTP Code", (string)mail["subject"]);
            // The email code is the newest one requested, and it is accepted, opening
            // TeachingAllocation.
            phone.Type("txtOTPCode", SentCode("email"));
            phone.Tap("Confirm Code");
            Assert.Contains("Access Granted", phone.Toasts);
            Assert.IsType<TeachingAllocation>(phone.Page);
        }

        [Fact]
        public void Teaching_allocation_lists_the_class_course_and_opens_results_entry()
        {
            LoginStaff();
            OpenClass("DATA STRUCTURES");
            phone.TapRow("Results Centre");
            phone.Tap("Request OTP Code");
            phone.Type("txtOTPCode", SentCode("sms"));
            phone.Tap("Confirm Code");
            // Two Backs return to the class home so its Results Centre row can be tapped a second
            // time.
            phone.Back();
            phone.Back();
            phone.TapRow("Results Centre");   // verified today: straight to the allocations
            Assert.IsType<TeachingAllocation>(phone.Page);
            var screen = phone.Screen();
            // Only the opened class's own course is listed, even though this lecturer also teaches
            // BBA2203.
            Assert.Contains("CSC2101 | DATA STRUCTURES AND ALGORITHMS | BACHELOR OF SCIENCE IN COMPUTER SCIENCE", screen);
            Assert.DoesNotContain("BBA2203", screen);
            phone.TapRow("CSC2101");
            // Top is used because the results page may be covered by a popup.
            Assert.IsType<StaffResultsCentre>(Top);
        }

        [Fact]
        public void Course_content_is_listed_and_opened_and_a_lecturer_deletes_it()
        {
            LoginStudent();
            OpenClass("DATA STRUCTURES");
            phone.TapRow("Digital Content");
            // Students get no add button on the content list.
            Assert.DoesNotContain("cmdAddNew", phone.Screen());
            phone.TapRow("Week 1 Lecture Notes");
            // Choosing View Content in the row's action sheet hands the file URL to the phone. The
            // test then downloads it to check the server serves the seeded notes.
            phone.Answer("View Content");
            var uri = phone.Opened.Single();
            Assert.Equal("https://erpmc.campus.example/content/CSC2101_week1_notes.txt", uri.ToString());
            Assert.Contains("Week 1: arrays", web.GetStringAsync(uri).Result);

            phone.Back();
            phone.Tap("Logout");
            phone.Answer("Yes");
            LoginStaff();
            OpenClass("DATA STRUCTURES");
            phone.TapRow("Digital Content");
            phone.TapRow("Week 1 Lecture Notes");
            // Delete Content asks for confirmation, then removes both the content row and the
            // stored file.
            phone.Answer("Delete Content");
            phone.Answer("Yes");
            Assert.Contains("Content Deletion: Content Deleted Successfully.", phone.Alerts);
            phone.Answer("OK");
            Assert.Contains("(no rows)", phone.Screen());
            Assert.Empty(Store.T("content"));
            Assert.Null(Store.GetFile("content/CSC2101_week1_notes.txt"));
        }

        [Fact]
        public void Lecturer_uploads_a_document_a_video_and_a_youtube_link()
        {
            // Real temp files are written so the file chooser has something to pick. The video is
            // just a few arbitrary bytes, since only the upload path is exercised.
            var doc = Path.Combine(Path.GetTempPath(), "Week 2 slides.pdf");
            var video = Path.Combine(Path.GetTempPath(), "lecture2.mp4");
            File.WriteAllText(doc, "slides of week 2");
            File.WriteAllBytes(video, new byte[] { 0, 0, 0, 24, 102, 116, 121, 112 });
            LoginStaff();
            OpenClass("DATA STRUCTURES");
            phone.TapRow("Digital Content");
            phone.Tap("cmdAddNew");
            Assert.IsType<EL_NewContent>(phone.Page);
            phone.Type("txtTitle", "Linked Lists Explained");
            phone.Pick("txt_type", "Youtube Video");
            phone.Type("txtYoutubeLink", "https://www.youtube.com/watch?v=abc123");
            phone.Tap("Upload Content");
            // After the YouTube upload the form is closed and the list shows the new item at once.
            // The next two uploads are made back to back on one open form, with only the title,
            // type and file changed.
            phone.Tap("Close");
            Assert.Contains("Linked Lists Explained | Content Type: | Youtube Video", phone.Screen());
            phone.Tap("cmdAddNew");
            phone.Type("txtTitle", "Week 2 Slides");
            phone.Pick("txt_type", "Document");
            phone.ChooseFile(doc);
            phone.Tap("Select File");
            phone.Tap("Upload Content");
            phone.Type("txtTitle", "Week 2 Recording");
            phone.Pick("txt_type", "Video|Audio File");
            phone.ChooseFile(video);
            phone.Tap("Select File");
            phone.Tap("Upload Content");
            // One success toast per upload, three in all.
            Assert.Equal(3, phone.Toasts.Count(t => t == "Content Uploaded Successfully."));

            phone.Back();
            var screen = phone.Screen();
            Assert.Contains("Week 2 Slides | Content Type: | Document", screen);
            Assert.Contains("Week 2 Recording | Content Type: | Video|Audio File", screen);
            Assert.Contains("Linked Lists Explained | Content Type: | Youtube Video", screen);
            phone.TapRow("Week 2 Slides");
            phone.Answer("View Content");
            // The uploaded document's URL must serve exactly the text written to the temp file.
            Assert.Equal("slides of week 2", web.GetStringAsync(phone.Opened.Last()).Result);
            phone.TapRow("Linked Lists Explained");
            phone.Answer("View Content");
            // A YouTube item opens its link unchanged.
            Assert.Equal("https://www.youtube.com/watch?v=abc123", phone.Opened.Last().ToString());
        }

        [Fact]
        public void A_content_upload_that_fails_shows_an_error()
        {
            var doc = Path.Combine(Path.GetTempPath(), "Week 3 slides.pdf");
            File.WriteAllText(doc, "slides of week 3");
            LoginStaff();
            OpenClass("DATA STRUCTURES");
            phone.TapRow("Digital Content");
            phone.Tap("cmdAddNew");
            phone.Type("txtTitle", "Week 3 Slides");
            // Uploading with no content type picked is refused with an error dialog.
            phone.Tap("Upload Content");        // no type picked
            Assert.Contains("Error!", phone.Dialog);
            phone.Answer("OK");
            phone.Pick("txt_type", "Document");
            phone.ChooseFile(doc);
            phone.Tap("Select File");
            // With the server down the upload fails. No success toast may appear, and the table
            // keeps only its one seeded item.
            ServerApp.Down = true;
            phone.Tap("Upload Content");
            Assert.Contains("Error!", phone.Dialog);
            phone.Answer("OK");
            Assert.DoesNotContain(phone.Toasts, t => t.Contains("Uploaded"));
            Assert.Single(Store.T("content"));
        }

        [Fact]
        public void Staff_course_content_lists_the_lecturers_courses_and_opens_their_content()
        {
            LoginStaff();
            phone.Open("StaffCourseContent");
            // The semester picker starts at Semester 1 of three choices.
            Assert.Contains("Semester 1 of (Semester 1 | Semester 2 | Semester 3)", phone.Screen());
            // Before any pick the list is filtered by Semester 1, so CSC2101 shows only when the
            // current semester is 1.
            Assert.Equal(Server.Store.Sem == "1", phone.Screen().Contains("CSC2101"));
            phone.Pick("txt_semester", Sem);
            var screen = phone.Screen();
            Assert.Contains("CSC2101 | DATA STRUCTURES AND ALGORITHMS | By: OKELLO JAMES", screen);
            Assert.Contains("BBA2203 | BUSINESS STATISTICS", screen);
            Assert.DoesNotContain("EDU1101", screen);
            phone.TapRow("CSC2101");
            Assert.IsType<CourseContentList>(phone.Page);
            Assert.Contains("Week 1 Lecture Notes", phone.Screen());

            var doc = Path.Combine(Path.GetTempPath(), "statistics notes.pdf");
            File.WriteAllText(doc, "mean, median, mode");
            phone.Back();
            phone.TapRow("BBA2203");
            phone.Tap("cmdAddNew");
            // The new-content page is headed by the course whose list it was opened from.
            Assert.Contains("BBA2203 :: BUSINESS STATISTICS", phone.Screen());
            phone.Type("txtTitle", "Statistics Notes");
            phone.Pick("txt_type", "Document");
            phone.ChooseFile(doc);
            phone.Tap("Select File");
            phone.Tap("Upload Content");
            phone.Back();
            Assert.Contains("Statistics Notes | Content Type: | Document", phone.Screen());
        }

        [Fact]
        public void Evaluation_list_refresh_stops_when_the_download_fails_or_the_phone_is_offline()
        {
            LoginStudent();
            phone.TapRow("Lecturer Evaluation");
            // The ListView is fetched before the failures so its IsRefreshing flag can be checked
            // after each one.
            var list = phone.Page.FindByName<ListView>("lv_timetable");
            ServerApp.Down = true;
            phone.Refresh();
            Assert.Contains("Error!", phone.Dialog);
            phone.Answer("OK");
            Assert.False(list.IsRefreshing);
            phone.Online = false;
            phone.Refresh();
            // When the phone is offline, the refresh opens the no-internet popup instead of
            // calling the server, and the spinner must still stop.
            Assert.IsType<pop_nointernet>(phone.Page);
            Assert.False(list.IsRefreshing);
        }

        [Fact]
        public void Evaluation_of_a_course_never_shows_or_sends_another_courses_scores()
        {
            LoginStudent();
            phone.TapRow("Lecturer Evaluation");
            phone.TapRow("BBA2203 - BUSINESS STATISTICS");
            phone.TapRow("course outline");
            // A score is given to BBA2203 but not submitted. The rest of the test checks that it
            // never leaks into CSC2101.
            phone.Answer("5 - \U0001F970 Excellent");
            phone.Answer("OK");
            phone.Back();
            ServerApp.Down = true;
            phone.TapRow("CSC2101 - DATA STRUCTURES AND ALGORITHMS");
            Assert.Contains("Error!", phone.Dialog);
            phone.Answer("OK");
            // When CSC2101's questions fail to load, the questions left from BBA2203 must not stay
            // on screen.
            Assert.DoesNotContain("course outline", phone.Screen());
            ServerApp.Down = false;
            phone.Back();
            phone.TapRow("CSC2101 - DATA STRUCTURES AND ALGORITHMS");
            Assert.DoesNotContain("Current Score: 5", phone.Screen());
            phone.Type("txt_comments", "Good pace.");
            phone.Tap("Submit Evaluation");
            phone.Answer("OK");
            // Submitting CSC2101's evaluation must store no score rows for BBA2203.
            Assert.DoesNotContain(Store.T("eval_scores"), s => (string)s["course_id"] == "BBA2203");
        }

        [Fact]
        public void An_evaluation_that_could_not_be_sent_is_not_reported_as_submitted()
        {
            LoginStudent();
            phone.TapRow("Lecturer Evaluation");
            phone.TapRow("BBA2203 - BUSINESS STATISTICS");
            phone.Type("txt_comments", "Clear explanations.");
            ServerApp.Down = true;
            phone.Tap("Submit Evaluation");
            Assert.Contains("Error!", phone.Dialog);
            // With the server down, submitting shows an error, and no alert may say the evaluation
            // was submitted.
            Assert.DoesNotContain("Evaluation Results Submitted", string.Join("\n", phone.Alerts));
        }

        [Fact]
        public void Without_connection_the_pages_show_the_no_internet_popup()
        {
            LoginStudent();
            phone.Online = false;
            phone.TapRow("Digital Classes");
            Assert.IsType<pop_nointernet>(phone.Page);
            // The popup lies over the page that was opened. Tapping its icon closes it even while
            // still offline, leaving EL_StudAllocations on top.
            phone.Tap("icon_internet");
            Assert.IsType<EL_StudAllocations>(phone.Page);
        }

        [Fact]
        public void An_empty_home_data_reply_gives_the_problem_alert()
        {
            LoginStaff();
            // The student home is opened directly while logged in as staff; its home data request
            // is expected to end in the problem dialog.
            phone.Open("EL_StudHome");
            Assert.Contains("A Problem Occured. Check and Try Again", phone.Dialog);
        }
    }
}
