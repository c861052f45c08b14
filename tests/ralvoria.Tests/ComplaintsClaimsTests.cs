/*
 * End-to-end tests of complaint tickets, teaching claims and salary details, each driving the app
 * through `phone` as a student or as staff EMP0101 and then checking what is on screen, in dialogs
 * and toasts, and what the server store holds. Every test starts from the reset store and fresh
 * app that AppTest gives, and logs in before opening any page. Failure cases switch
 * `ServerApp.Down` on partway through, so that a page which loaded well once is shown failing
 * next. One test swaps a route's reply with `Routes.On` and puts the normal routes back with
 * `ComplaintsClaimsApi.Map` in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using ralvoria.Views;
using Server;
using Xunit;

namespace ralvoria.Tests
{
    public class ComplaintsClaimsTests : AppTest
    {
        // Seed (stubs/Server/data/complaints.json): Amina's tickets #1 "E-learning login fails" (Under Investigation, one
        // note, one document) and #2 "Lab 3 projector" (New), both handled by EMP0101; EMP0101's claim #3 for SID 501.
        const string Stats = "* BUSINESS STATISTICS - Tuesday 10:00-13:00 (Online)";

        /// <summary>
        /// Finds the stored ticket row by subject. Single throws when no ticket or more than one
        /// has that subject, so each subject a test looks up must be unique among the seed and the
        /// tickets the test adds.
        /// </summary>
        JObject Ticket(string subject) => Store.T("comp_tickets").Single(t => (string)t["CompSubject"] == subject);

        /// <summary>
        /// Opens the user's own ticket list afresh, so it works from any page. It then taps the
        /// ticket and picks `action` from the sheet that the tap brings up.
        /// </summary>
        void MyTicket(string subject, string action)
        {
            phone.Open("CompMyTickets");
            phone.TapRow(subject);
            phone.Answer(action);
        }

        [Fact]
        public void User_opens_a_ticket_to_a_department_and_it_is_listed()
        {
            LoginStudent();
            phone.Open("CompMyTickets");
            // The seeded ticket is listed before any new one is made, so the list is known to load
            // for this student.
            Assert.Contains("E-learning login fails", phone.Screen());
            phone.Tap("cmdNewTicket");
            phone.Type("txt_subject", "Missing results");
            phone.Type("txtTicketDetails", "My CSC2101 mark is not shown.");
            phone.Pick("txt_category", "Academic");
            phone.Pick("txt_priority", "High");
            phone.Pick("txt_department", "ACADEMIC REGISTRAR");
            phone.Tap("Submit Complaint");
            Assert.Contains("Ticket Info Success!", phone.Dialog);
            phone.Answer("OK");
            // After the success dialog is closed, the app returns to the ticket list, where the
            // new ticket must appear.
            Assert.IsType<CompMyTickets>(phone.Page);
            Assert.Contains("Missing results", phone.Screen());
            var t = Ticket("Missing results");
            // The form gives no officer or complainant number. The stored ticket must carry the
            // officer for the chosen department and the logged-in student's number, with the
            // status New.
            Assert.Equal(("New", "MUGISHA PETER", "2301103045"), ((string)t["CompStatus"], (string)t["CompOfficerName"], (string)t["ComplainantNo"]));
        }

        [Fact]
        public void File_attached_to_a_ticket_is_listed_and_opens()
        {
            LoginStudent();
            MyTicket("Lab 3 projector", "Add New Attachment");
            var file = Path.Combine(Path.GetTempPath(), "socket_photo.jpg");
            // 2048 bytes of value 7, so the attachment list should show 2048 / 1024 = "2 KB" at
            // the size check below.
            File.WriteAllBytes(file, Enumerable.Repeat((byte)7, 2048).ToArray());
            phone.ChooseFile(file);
            phone.Tap("Select File...");
            phone.Type("txtTitle", "Photo of the socket");
            phone.Tap("Upload");
            // #2 is the seeded id of "Lab 3 projector", the ticket the attachment was added to.
            Assert.Contains("File uploaded to ticket #2.", phone.Toasts);
            phone.Tap("Close");
            phone.TapRow("Lab 3 projector");
            phone.Answer("View Attachments");
            Assert.Contains("Photo of the socket", phone.Screen());
            Assert.Contains("2 KB", phone.Screen());
            phone.TapRow("Photo of the socket");
            // Tapping an attachment must open exactly one URI outside the app. Fetching it must
            // return the bytes written above, which proves the upload kept the file's content and
            // not just its title.
            var uri = Assert.Single(phone.Opened);
            Assert.StartsWith("https://portal.example/images/staff_images/", uri.ToString());
            Assert.Equal(File.ReadAllBytes(file), new HttpClient().GetByteArrayAsync(uri).Result);
        }

        [Fact]
        public void Officer_sees_a_ticket_progress()
        {
            LoginStaff();
            phone.Open("ComplaintsToHandle");
            // In the seed this ticket is Under Investigation, so the officer's list is set to that
            // status before its row is tapped.
            phone.Pick("txt_new_status", "Under Investigation");
            phone.TapRow("E-learning login fails");
            phone.Answer("View Progress");
            var screen = phone.Screen();
            // A progress note shows its author's name and number, then the note, then the status
            // it set.
            Assert.Contains("BY NAKATO AMINA (2301103045)", screen);
            Assert.Contains("Your account is being checked by the e-learning team.", screen);
            Assert.Contains("STATUS: Under Investigation", screen);
        }

        [Fact]
        public void Officer_changes_a_ticket_status_and_the_complainant_sees_it()
        {
            LoginStaff();
            phone.Open("ComplaintsToHandle");
            phone.TapRow("Lab 3 projector");
            phone.Answer("Update Progress");
            phone.Type("txt_comment", "A new cable was fitted.");
            phone.Pick("txt_new_status", "Resolved");
            phone.Tap("UPDATE STATUS");
            Assert.Contains("Ticket #2 is now Resolved.", phone.Dialog);
            phone.Answer("OK");
            phone.Tap("CLOSE");
            // Once Resolved, the ticket is no longer among the officer's tickets to handle.
            Assert.DoesNotContain("Lab 3 projector", phone.Screen());
            phone.Back();
            // Logs out through the app on the same phone instead of starting a new one, so this
            // path also checks that logout lets another user in.
            phone.Tap("Logout");
            phone.Answer("Yes");
            LoginStudent();
            MyTicket("Lab 3 projector", "View Progress");
            // The progress row that the complainant sees joins the officer's note and the new
            // status with " | ".
            Assert.Contains("A new cable was fitted. | STATUS: Resolved", phone.Screen());
            Assert.Equal("Resolved", (string)Ticket("Lab 3 projector")["CompStatus"]);
        }

        [Fact]
        public void Lecturer_creates_a_claim_and_adds_a_lecture_to_it()
        {
            LoginStaff();
            phone.TapRow("Teaching Claims");
            Assert.Contains("CSC2101 - DATA STRUCTURES AND ALGORITHMS", phone.Screen());
            phone.Tap("New Claim");
            // The picker text for the Tuesday BUSINESS STATISTICS slot. The same text is later
            // picked to add a lecture to the claim.
            phone.Pick("txtclass", Stats);
            phone.Tap("Add Claim");
            Assert.Contains(phone.Toasts, t => t.Contains("Created for BUSINESS STATISTICS"));
            Assert.IsType<ClaimingCentre>(phone.Page);
            phone.TapRow("BBA2203 - BUSINESS STATISTICS");
            // 15 September 2026 is a Tuesday, the slot's day, so the reply should read "Lecture of
            // Tuesday 2026-09-15".
            phone.PickDate("txtDate", new DateTime(2026, 9, 15));
            phone.Pick("txtclass", Stats);
            phone.Tap("Add New");
            Assert.Contains("Lecture of Tuesday 2026-09-15 added", phone.Dialog);
            phone.Answer("OK");
            phone.Tap("Close");
            // The claim row on the centre page now counts the one lecture just added.
            Assert.Contains("BBA2203 - BUSINESS STATISTICS | BACHELOR OF BUSINESS ADMINISTRATION | LECTURES: 1", phone.Screen());
        }

        [Fact]
        public void NewLecture_page_adds_a_lecture_to_a_claim()
        {
            LoginStaff();
            // Opens the NewLecture page directly with the current academic year and semester, with
            // no navigation through the claims centre.
            phone.Open("NewLecture", Store.Acad, Store.Sem, "Semester", "3");
            phone.Pick("txtclass", "DATA STRUCTURES AND ALGORITHMS - Thursday 14:00-16:00");
            phone.PickDate("txtDate", new DateTime(2026, 9, 17));
            phone.Tap("Add Lecture");
            // Seeded claim #3 belongs to EMP0101 for SID 501. 17 September 2026 is a Thursday,
            // matching the picked slot, so the single stored lecture carries SID 501, day Thursday
            // and that date.
            Assert.Contains("added to claim #3", phone.Dialog);
            var l = Assert.Single(Store.T("claim_lectures"));
            Assert.Equal(("501", "Thursday", "2026-09-17"), ((string)l["SID"], (string)l["day"], (string)l["date"]));
        }

        [Fact]
        public void Salary_details_for_a_month_from_payroll()
        {
            LoginStaff();
            // The first argument chooses which payroll lines are shown. Allowances for March 2024
            // list no PAYE, and Deductions for March 2025 list no housing line.
            phone.Open("pop_salary_details", "Allowances", "March", "2024");
            var screen = phone.Screen();
            Assert.Contains("Housing Allowance | 450,000", screen);
            Assert.Contains("Transport Allowance | 200,000", screen);
            Assert.DoesNotContain("PAYE", screen);
            phone.Tap("Close");
            phone.Open("pop_salary_details", "Deductions", "March", "2025");
            screen = phone.Screen();
            Assert.Contains("PAYE | 655,000", screen);
            Assert.Contains("Staff SACCO | 100,000", screen);
            Assert.DoesNotContain("Housing", screen);
        }

        [Fact]
        public void Claim_with_no_class_chosen_is_refused()
        {
            LoginStaff();
            phone.TapRow("Teaching Claims");
            phone.Tap("New Claim");
            phone.Tap("Add Claim");
            Assert.StartsWith("alert : Error!", phone.Dialog);
            // The refused claim adds no row, so only the seeded claim is left.
            Assert.Single(Store.T("teaching_claims"));
        }

        [Fact]
        public void Ticket_without_notes_or_documents_says_so()
        {
            LoginStudent();
            MyTicket("Lab 3 projector", "View Progress");
            // The seed gives "Lab 3 projector" no notes and no documents, so both views answer
            // with a dialog and not an empty list.
            Assert.Contains("No Progress", phone.Dialog);
            phone.Answer("OK");
            phone.Tap("Close");
            phone.TapRow("Lab 3 projector");
            phone.Answer("View Attachments");
            Assert.Contains("No Attachments", phone.Dialog);
        }

        [Fact]
        public void Without_connection_the_pages_say_so()
        {
            LoginStaff();
            // Offline, NewLecture reports the missing connection in a dialog, while Teaching
            // Claims opens the pop_nointernet page.
            phone.Online = false;
            phone.Open("NewLecture", Store.Acad, Store.Sem, "Semester", "3");
            Assert.Contains("Sorry! No Internet Connection", phone.Dialog);
            phone.Answer("OK");
            phone.Back();
            phone.TapRow("Teaching Claims");
            Assert.IsType<pop_nointernet>(phone.Page);
        }

        [Fact]
        public void Ticket_reaches_a_department_named_with_an_ampersand_with_the_authors_contacts()
        {
            // Adds a department whose name holds an ampersand, so the picker offers it and its
            // name must reach the stored ticket unchanged.
            Store.T("comp_managers").Add(new JObject { ["Id"] = 7, ["DeptName"] = "ESTATES & WORKS", ["StaffCode"] = "EMP0101", ["StaffName"] = "OKELLO JAMES", ["CampusId"] = 1 });
            LoginStudent();
            phone.Open("CompNewTicket");
            phone.Type("txt_subject", "Broken window");
            phone.Pick("txt_category", "Estates");
            phone.Pick("txt_priority", "Normal");
            phone.Pick("txt_department", "ESTATES & WORKS");
            phone.Tap("Submit Complaint");
            Assert.Contains("Ticket Info Success!", phone.Dialog);
            var t = Ticket("Broken window");
            // The complainant's email and phone are never typed into the form. They must be the
            // logged-in student's, and the department must keep its "&".
            Assert.Equal(("ESTATES & WORKS", "amina.nakato@mail.example", "0772100101"),
                ((string)t["CompDept"], (string)t["ComplainantEmail"], (string)t["ComplainantPhone"]));
        }

        [Fact]
        public void Progress_and_attachments_that_fail_to_load_are_not_another_tickets()
        {
            // Loads the progress and attachments of ticket #1 first, so that its note and "Error
            // screenshot" are what a failed load of another ticket could wrongly show.
            LoginStudent();
            MyTicket("E-learning login fails", "View Progress");
            phone.Tap("Close");
            phone.TapRow("E-learning login fails");
            phone.Answer("View Attachments");
            Assert.Contains("Error screenshot", phone.Screen());
            phone.Tap("Close");
            ServerApp.Down = true;
            phone.TapRow("Lab 3 projector");
            phone.Answer("View Progress");
            Assert.DoesNotContain("Your account is being checked", phone.Screen());
            while (phone.Dialog != null) phone.Answer("OK");
            phone.Tap("Close");
            phone.TapRow("Lab 3 projector");
            phone.Answer("View Attachments");
            Assert.DoesNotContain("Error screenshot", phone.Screen());
            // Two error alerts are expected, one for the failed progress load and one for the
            // failed attachment load.
            Assert.Equal(2, phone.Alerts.Count(a => a.StartsWith(": Error!")));
        }

        [Fact]
        public void Attachment_that_fails_to_upload_says_so()
        {
            LoginStudent();
            MyTicket("Lab 3 projector", "Add New Attachment");
            var file = Path.Combine(Path.GetTempPath(), "socket_photo.jpg");
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            phone.ChooseFile(file);
            phone.Tap("Select File...");
            phone.Type("txtTitle", "Photo of the socket");
            ServerApp.Down = true;
            phone.Tap("Upload");
            // With the server down, the upload is reported in an alert and not as a success toast.
            Assert.StartsWith("alert Alert:", phone.Dialog);
        }

        [Fact]
        public void Salary_details_that_fail_to_load_are_not_another_months()
        {
            LoginStaff();
            phone.Open("pop_salary_details", "Deductions", "March", "2025");
            Assert.Contains("PAYE | 655,000", phone.Screen());
            phone.Tap("Close");
            ServerApp.Down = true;
            phone.Open("pop_salary_details", "Deductions", "April", "2025");
            Assert.StartsWith("alert : Error!", phone.Dialog);
            // April's failed load must not leave March's PAYE lines on the page.
            Assert.DoesNotContain("PAYE", phone.Screen());
        }

        [Fact]
        public void Claim_and_lecture_pickers_offer_only_the_chosen_periods_classes()
        {
            // Adds a claim for BUSINESS STATISTICS in the previous academic year. Its class list
            // must come from that year's timetable, not the current one.
            Store.T("teaching_claims").Add(new JObject { ["id"] = 4, ["emp_code"] = "EMP0101", ["acad"] = Store.PrevAcad, ["sem"] = Store.Sem, ["SID"] = "502",
                ["course_id"] = "BBA2203", ["course_name"] = "BUSINESS STATISTICS", ["prog_name"] = "BACHELOR OF BUSINESS ADMINISTRATION" });
            LoginStaff();
            phone.TapRow("Teaching Claims");
            phone.TapRow("CSC2101 - DATA STRUCTURES AND ALGORITHMS");
            Assert.Contains(Stats, phone.Screen());
            phone.Tap("Close");
            phone.Tap("New Claim");
            Assert.Contains(Stats, phone.Screen());
            phone.Tap("Close");
            // After switching to the previous year, New Claim must not offer the current year's
            // Tuesday slot.
            phone.Pick("txt_year", Store.PrevAcad);
            phone.Tap("New Claim");
            Assert.DoesNotContain(Stats, phone.Screen());
            phone.Tap("Close");
            ServerApp.Down = true;
            phone.TapRow("BBA2203 - BUSINESS STATISTICS");
            // The failed load of the previous year's claim must not show classes left from the
            // lists loaded before it.
            Assert.StartsWith("alert : Error!", phone.Dialog);
            Assert.DoesNotContain(Stats, phone.Screen());
        }

        [Fact]
        public void Timetable_reply_that_is_no_list_is_an_error_not_a_crash()
        {
            LoginStaff();
            phone.TapRow("Teaching Claims");
            // Makes the timetable lookup answer with an HTML page in place of a list, so parsing
            // the reply fails on both pages below.
            Routes.On("DataFinder.aspx", "personaltimetable", r => "<html><body>Service Unavailable</body></html>");
            try
            {
                phone.TapRow("CSC2101 - DATA STRUCTURES AND ALGORITHMS");
                Assert.StartsWith("alert : Error!", phone.Dialog);
                phone.Answer("OK");
                phone.Tap("Close");
                phone.Open("NewLecture", Store.Acad, Store.Sem, "Semester", "3");
                Assert.StartsWith("alert : Error!", phone.Dialog);
            }
            finally { ComplaintsClaimsApi.Map(); }
            phone.Answer("OK");
            phone.Back();
            phone.TapRow("CSC2101 - DATA STRUCTURES AND ALGORITHMS");
            // With the routes restored, the same claim lists its classes again.
            Assert.Contains(Stats, phone.Screen());
        }

        [Fact]
        public void No_internet_notice_closed_with_back_shows_again()
        {
            LoginStaff();
            phone.Online = false;
            phone.TapRow("Teaching Claims");
            Assert.IsType<pop_nointernet>(phone.Page);
            // Two Backs close the notice and leave Teaching Claims. Tapping it again must show the
            // notice again, not skip it.
            phone.Back();
            phone.Back();
            phone.TapRow("Teaching Claims");
            Assert.IsType<pop_nointernet>(phone.Page);
        }
    }
}
