/*
 * Drives the app through a scripted phone to check exam-card attendance and passouts from end to
 * end, asserting on dialogs, screen text, saved preferences and rows in the Store tables. The
 * helpers chain shared steps. OpenScannerForBusinessStatistics logs staff in, downloads card data
 * and opens the scanner, so later Scan calls are matched against that download. Sees and
 * NoPassoutsFound consume dialogs, and each dialog must be answered before the next action can
 * run. Relogin logs out and signs in again so that a second role acts on the same stored data.
 * Some tests edit Store rows before logging in, so the pages load the changed data.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ralvoria.Views;
using Xamarin.Forms;
using Xunit;

namespace ralvoria.Tests
{
    /// <summary>Exam-card verification with attendance (invigilator) and passouts (student, warden, security).</summary>
    public class ExamsPassoutsTests : AppTest
    {
        // Asserts the open dialog shows `text` and answers it with `button`.
        void Sees(string text, string button = "OK")
        {
            // Contains is a substring check, so `text` only needs to appear somewhere in the
            // dialog. Answer then closes the dialog with the named button, which frees the phone
            // for the next step.
            Assert.Contains(text, phone.Dialog);
            phone.Answer(button);
        }

        // The invigilator EMP0101 opens the attendance page, downloads the card data of the management faculty and taps its exam.
        void OpenScannerForBusinessStatistics()
        {
            LoginStaff();
            phone.Open("ExamCardVerificationHome");
            phone.Pick("txt_faculty", "FACULTY OF MANAGEMENT STUDIES");
            phone.Tap("UPDATE CARD DATA");
            // The count is the number of cards downloaded for the picked faculty. Adding a card
            // row to the store first raises it, as the prefix test shows with "2 Candidates
            // Found".
            Sees("1 Candidates Found");
            phone.TapRow("BBA2203 - BUSINESS STATISTICS");
            Assert.IsType<ExamCardScanner>(phone.Page);
        }

        // The passout pages fetch once per picker set in their constructor and again on appearing: each empty list alerts.
        void NoPassoutsFound()
        {
            // This first asserts that at least one alert appears. The loop then answers each
            // repeat until none is left: when Dialog is null, `?.` yields null, which is not
            // `true`, so the loop stops.
            Assert.Contains("No Passouts Found", phone.Dialog);
            while (phone.Dialog?.Contains("No Passouts Found") == true) phone.Answer("OK");
        }

        /// <summary>
        /// The campus defaults to "Main Campus". The student check-in at the end of the warden test
        /// passes "Females Campus" instead.
        /// </summary>
        void Relogin(string userno, string password, string campus = "Main Campus")
        {
            // Back leaves the page the test opened so that the Logout button can be tapped. "Yes"
            // answers the logout confirmation before the new login.
            phone.Back();
            phone.Tap("Logout");
            phone.Answer("Yes");
            LoginAs(userno, password, campus);
        }

        [Fact]
        public void Scanned_card_shows_the_students_clearance_and_is_added_to_the_attendance()
        {
            OpenScannerForBusinessStatistics();
            // "11" matches a card whose regid is 11, the same key the prefix test looks up in
            // exam_cards.
            phone.Scan("11");
            Assert.IsType<pop_exam_card_details>(phone.Page);
            var screen = phone.Screen();
            foreach (var text in new[] { "NAKATO AMINA", "2301103045", "BBA | Day", "CLEARED", "NAKAWUKI RUTH", "02 Dec 2026", "HALL A" })
                Assert.Contains(text, screen);
            // The cast assumes the page set a UriImageSource. Any other source type would throw
            // InvalidCastException rather than fail the Equal check.
            var photo = (UriImageSource)phone.Page.FindByName<Image>("img_profilepic").Source;
            Assert.Equal("https://erpmc.campus.example/photos/students/2301103045_photo.jpg", photo.Uri.ToString());

            phone.Type("txt_script_no", "0457");
            phone.Tap("RECORD ATTENDANCE");
            // The recorded list is shown as JSON in the dialog and saved unchanged in the
            // stud_list preference.
            Sees("{\"regno\":\"2301103045\",\"scriptno\":\"0457\"}");
            Assert.Equal("{\"regno\":\"2301103045\",\"scriptno\":\"0457\"}", Pref("stud_list"));
        }

        [Fact]
        public void Attendance_upload_records_each_exam_with_its_own_candidates()
        {
            OpenScannerForBusinessStatistics();
            phone.Scan("11");
            // No script number is typed here, so this candidate is stored with scriptno "-", as
            // the expected upload row below shows.
            phone.Tap("RECORD ATTENDANCE");
            phone.Answer("OK");
            phone.Tap("CLOSE");
            phone.Tap("UPLOAD ATTENDANCE DATA");
            Sees("Success! 1 new attendance record(s); 1 candidate(s) recorded for BBA2203");
            phone.Tap("CLOSE SCANNER");
            Assert.Contains("1 CANDIDATE(S) RECORDED", phone.Screen());

            phone.Pick("txt_faculty", "FACULTY OF SCIENCE");
            phone.Tap("UPDATE CARD DATA");
            phone.Answer("OK");
            phone.TapRow("CSC2101");
            // Stopping and then resuming before the scan checks that a resumed scanner still
            // records candidates.
            phone.Tap("STOP SCANNING");
            phone.Tap("RESUME SCANNING");
            phone.Scan("12");
            phone.Type("txt_script_no", "5120");
            phone.Tap("RECORD ATTENDANCE");
            phone.Answer("OK");
            phone.Tap("CLOSE");
            phone.Tap("UPLOAD ATTENDANCE DATA");
            Sees("Success! 1 new attendance record(s); 1 candidate(s) recorded for CSC2101");
            // The rows come back in table order. Each upload writes its own exam's SID and room:
            // 502 with HALL A for the first exam, and 501 with LAB 2 for the second. Only the
            // second exam had a script number typed (5120), so the first row keeps "-".
            Assert.Equal(new[] { ("502", "2301103045", "-", "EMP0101", "HALL A"), ("501", "2302205012", "5120", "EMP0101", "LAB 2") },
                Store.T("exam_attendance").Select(a => ((string)a["SID"], (string)a["regno"], (string)a["scriptno"], (string)a["invig_code"], (string)a["room_no"])));
        }

        [Fact]
        public void Attendance_keeps_a_student_whose_number_is_part_of_an_earlier_ones()
        {
            // The copied student and card keep every other field. Only the number changes, to
            // "230110304", which is a prefix of "2301103045", and the regid, to 14.
            var amina = Store.T("users").Single(u => (string)u["user_no"] == "2301103045");
            var card = Store.T("exam_cards").Single(c => (int)c["regid"] == 11);
            Store.T("users").Add(new JObject(amina.Properties()) { ["user_no"] = "230110304", ["names"] = "NAMONO SARAH" });
            Store.T("exam_cards").Add(new JObject(card.Properties()) { ["regid"] = 14, ["stud_reg_no"] = "230110304" });
            LoginStaff();
            phone.Open("ExamCardVerificationHome");
            phone.Pick("txt_faculty", "FACULTY OF MANAGEMENT STUDIES");
            phone.Tap("UPDATE CARD DATA");
            Sees("2 Candidates Found");
            phone.TapRow("BBA2203 - BUSINESS STATISTICS");
            phone.Scan("11");
            phone.Tap("RECORD ATTENDANCE");
            phone.Answer("OK");
            phone.Tap("CLOSE");
            // Scanning the prefix number after the longer one must still add a second entry. The
            // dialog shows both objects, so the earlier number does not hide the new one.
            phone.Scan("14");
            phone.Tap("RECORD ATTENDANCE");
            Sees("{\"regno\":\"2301103045\",\"scriptno\":\"-\"},{\"regno\":\"230110304\",\"scriptno\":\"-\"}");
        }

        [Fact]
        public void Unknown_card_and_a_period_without_cards_show_errors()
        {
            OpenScannerForBusinessStatistics();
            // "CARD 11" is not a bare card id and 99 has no card, so both scans give the same
            // error and the scanner dialog stays open until CLOSE.
            phone.Scan("CARD 11");
            Sees("Error! No Matching Card Found");
            phone.Tap("CLOSE");
            phone.Scan("99");
            Sees("Error! No Matching Card Found");
            phone.Tap("CLOSE");
            phone.Tap("CLOSE SCANNER");

            // The previous academic year has no cards for this faculty. The failed update must
            // leave the earlier download in the exam_card_data preference, which still holds the
            // scanned student.
            phone.Pick("txt_year", Server.Store.PrevAcad);
            phone.Tap("UPDATE CARD DATA");
            Sees($"Error! No exam cards found for FACULTY OF MANAGEMENT STUDIES in {Server.Store.PrevAcad}");
            Assert.Contains("2301103045", Pref("exam_card_data"));
        }

        [Fact]
        public void Student_requests_a_passout_and_sees_it_pending()
        {
            LoginStudent();
            phone.Open("StudentPassouts");
            Assert.Contains("Sister's wedding in Jinja", phone.Screen());
            phone.Tap("Create New");
            // Exit is today+3 and return is today+5, so the list shows "2 day(s)". The dates are
            // relative to today, so the test does not age.
            phone.PickDate("txtExitDate", DateTime.Today.AddDays(3));
            phone.PickDate("txtReturnDate", DateTime.Today.AddDays(5));
            phone.Type("txtReason", "Family visit to Mbale");
            phone.Tap("Submit Passout");
            Sees("Success");

            Assert.IsType<StudentPassouts>(phone.Page);
            Assert.Contains("PENDING | Exit Period: | 2 day(s)", phone.Screen());
            var p = Store.T("passouts").Single(x => (string)x["reason"] == "Family visit to Mbale");
            // "s" is the sortable pattern yyyy-MM-ddTHH:mm:ss. DateTime.Today gives midnight, so
            // the stored ExitDate ends in T00:00:00.
            Assert.Equal(("2301103045", Server.Store.Acad, "PENDING", DateTime.Today.AddDays(3).ToString("s")),
                ((string)p["stud_reg_no"], (string)p["acadyear"], (string)p["PassoutStatus"], (string)p["ExitDate"]));
        }

        [Fact]
        public void Passout_request_the_server_refuses_stays_on_the_form()
        {
            LoginStudent();
            phone.Open("StudentPassouts");
            phone.Tap("Create New");
            // Exit at today+5 and return at today+3 put the return first. The refusal comes back
            // as an error dialog, and the form stays open.
            phone.PickDate("txtExitDate", DateTime.Today.AddDays(5));
            phone.PickDate("txtReturnDate", DateTime.Today.AddDays(3));
            phone.Type("txtReason", "Family visit");
            phone.Tap("Submit Passout");
            Sees("Error! The return date cannot come before the exit date.");
            Assert.IsType<NewPassout>(phone.Page);
            // 2 is the number of passouts before the submit, so the refused request added no row.
            Assert.Equal(2, Store.T("passouts").Count);
        }

        [Fact]
        public void Warden_approves_security_checks_out_and_in_and_the_student_sees_it()
        {
            // Passout 302 is due back in a week, so it is checked in on time whatever the date.
            var due = Store.T("passouts").Single(p => (int)p["id"] == 302);
            (due["ExitDate"], due["ExpectedReturnDate"]) = (DateTime.Today.AddDays(4).ToString("s"), DateTime.Today.AddDays(7).ToString("s"));
            // The warden's approval moves passout 302 to APPROVED. The list on screen then has
            // nothing left under its current status filter, hence the alert drain that follows.
            LoginAs("EMP0310", "zahra123");
            phone.Open("PassoutAdmin");
            phone.TapRow("NAMULI HALIMA");
            phone.Answer("Process Passout");
            phone.Type("txt_comment", "Approved, return by Monday");
            phone.Pick("txt_new_status", "APPROVED");
            phone.Tap("PROCESS PASSOUT");
            Sees("Success! Passout No 302 is now APPROVED.");
            phone.Tap("CLOSE");
            NoPassoutsFound();

            Relogin("EMP0520", "moses123");
            phone.Open("PassoutAdmin");
            NoPassoutsFound();
            // Security finds the passout only after switching the status filter to APPROVED, and
            // later to EXITED. Each status change empties the list it came from.
            phone.Pick("txt_status", "APPROVED");
            phone.TapRow("NAMULI HALIMA");
            phone.Answer("Checkout Student");
            phone.Answer("Yes");
            Sees("Success! Passout No 302 is now EXITED.");
            NoPassoutsFound();
            phone.Pick("txt_status", "EXITED");
            phone.TapRow("NAMULI HALIMA");
            phone.Answer("Check-in Student");
            phone.Answer("Yes");
            Sees("Success! Passout No 302 is now RETURNED.");
            NoPassoutsFound();

            Relogin("2303104077", "halima123", "Females Campus");
            phone.Open("StudentPassouts");
            // Exit is today+4 and expected return is today+7, so the student sees "3 day(s)". The
            // warden's comment is shown beside it.
            Assert.Contains("RETURNED | Exit Period: | 3 day(s)", phone.Screen());
            Assert.Contains("Approved, return by Monday", phone.Screen());
        }

        [Fact]
        public void Passout_lists_that_time_out_say_so()
        {
            // The open page's client reaches a server that never answers, and gives up at its timeout.
            void RefreshTimingOut()
            {
                // Task.Delay(-1) waits until it is cancelled, so the connection never completes.
                // Only the 100 ms Timeout ends the request, and HttpClient reports that as a
                // cancellation whose message appears in the dialog.
                var silent = new SocketsHttpHandler { ConnectCallback = async (_, cancel) => { await Task.Delay(-1, cancel); return null; } };
                // Reflection replaces the page's private _client before Refresh, so the refresh
                // uses the silent handler. If no such field exists, GetField returns null and
                // SetValue throws.
                phone.Page.GetType().GetField("_client", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(phone.Page, new HttpClient(silent) { Timeout = TimeSpan.FromMilliseconds(100) });
                phone.Refresh();
                Sees("Error! The request was canceled due to the configured HttpClient.Timeout");
            }
            LoginStudent();
            phone.Open("StudentPassouts");
            RefreshTimingOut();
            Relogin("EMP0310", "zahra123");
            phone.Open("PassoutAdmin");
            RefreshTimingOut();
        }

        [Fact]
        public void Passouts_offline_use_the_saved_list()
        {
            LoginStudent();
            phone.Open("StudentPassouts");
            // After going offline, a refresh shows a notice and then falls back to the saved list,
            // which still shows the seeded passout reason.
            phone.Online = false;
            phone.Refresh();
            Sees("No Connection. Saved Data will be used");
            Assert.Contains("Sister's wedding in Jinja", phone.Screen());
        }
    }
}
