/*
 * Drives the app's academic screens through the inherited phone driver and checks both what is
 * shown and what lands in the server's store. Each test logs in, opens a page by name, then taps,
 * types or picks and asserts on screen text, the open dialog, toasts or the page type. Helpers
 * bundle the longer flows: backing out to a home page to log out, opening the current registration
 * period, adding a unit through its popup, and opening one class in the staff results centre.
 * ServerApp.Down and phone.Online are flipped to reach the failure paths. Direct store reads then
 * show that a refused save leaves no record.
 */
using System.Linq;
using ralvoria.Views;
using Server;
using Xamarin.Forms;
using Xunit;

namespace ralvoria.Tests
{
    public class AcademicsTests : AppTest
    {
        /// <summary>
        /// Logs in as the student whose current period holds a CSC2101 retake; the timetable,
        /// exam-mark and results checks depend on that seeded retake.
        /// </summary>
        void Yusuf() => LoginAs("2302205012", "yusuf123", "Kampala Campus");

        void Logout()
        {
            while (phone.Page is not EL_StudHome && phone.Page is not EL_StaffHome) phone.Back();
            phone.Tap("Logout");
            // Logout asks for confirmation, and only Yes completes it, so the next login starts
            // clean.
            phone.Answer("Yes");
        }

        // Student: the current period's row of RegistrationHistory (UNREGISTERED opens the units at once).
        void OpenCurrentPeriod(string userno, string password, string campus)
        {
            LoginAs(userno, password, campus);
            phone.Open("RegistrationHistory");
            // The row is matched by the current academic year text, so the seed must hold a row
            // for Store.Acad.
            phone.TapRow(Store.Acad);
        }

        // Adds a course unit through pop_course_registration, then closes the popup.
        void AddUnit(string course)
        {
            phone.Tap("ADD COURSE UNITS");
            // An instruction dialog opens first and must be dismissed before the unit list can be
            // tapped.
            Assert.Contains("Tap a course unit to register", phone.Dialog);
            phone.Answer("OK");
            phone.TapRow(course);
            phone.Answer("Yes");
            // The confirmation names the unit and says Registered.
            Assert.Contains(course, phone.Dialog);
            Assert.Contains("Registered", phone.Dialog);
            phone.Answer("OK");
            // A registered unit drops out of the popup's list of units still on offer.
            Assert.DoesNotContain(course, phone.Screen());
            phone.Tap("Close");
            // Refresh reloads the page under the popup so callers can assert on its updated unit
            // list.
            phone.Refresh();
        }

        // The class 501 marks row of a student.
        Newtonsoft.Json.Linq.JObject Marks(string regno) =>
            Store.T("class_marks").Single(m => (string)m["SID"] == "501" && (string)m["stud_reg_no"] == regno);

        /// <summary>
        /// Every marks test passes the same arguments, so they all land on the CSC2101 class list
        /// for the current semester and academic year.
        /// </summary>
        void OpenResultsCentre() => phone.Open("StaffResultsCentre", "CSC2101", "DATA STRUCTURES AND ALGORITHMS", Store.Sem, "2", Store.Acad,
            "BACHELOR OF SCIENCE IN COMPUTER SCIENCE", "Day", "BCS");

        [Fact]
        public void Exam_timetable_lists_the_students_exams_and_shows_rooms_only_to_staff()
        {
            Yusuf();
            phone.Open("ExamTimetables");
            // The student sees the current period's exams with retakes labelled, and NA where a
            // room would be; room names such as LAB 2 stay hidden from students.
            var s = phone.Screen();
            Assert.Contains("CSC2101  - DATA STRUCTURES AND ALGORITHMS", s);
            Assert.Contains("CSC2103  - OPERATING SYSTEMS", s);
            Assert.Contains("RETAKE", s);
            Assert.Contains("| NA |", s);
            Assert.DoesNotContain("LAB 2", s);
            // Picking the previous year reloads the list: OPERATING SYSTEMS belongs only to the
            // current year, while CSC2101 appears in both.
            phone.Pick("txt_year", Store.PrevAcad);
            Assert.DoesNotContain("OPERATING SYSTEMS", phone.Screen());
            Assert.Contains("CSC2101", phone.Screen());
            Logout();

            // Staff see rooms and the invigilator line, and their list omits the OPERATING SYSTEMS
            // exam the student saw.
            LoginStaff();
            phone.Open("ExamTimetables");
            s = phone.Screen();
            Assert.Contains("LAB 2", s);
            Assert.Contains("HALL A", s);
            Assert.Contains("INVIGILATOR: OKELLO JAMES", s);
            Assert.DoesNotContain("OPERATING SYSTEMS", s);
        }

        [Fact]
        public void Exam_timetable_keeps_five_years_after_the_user_returns_to_it()
        {
            Yusuf();
            phone.Open("ExamTimetables");
            // Going to another page and back must not fill the year picker again; exactly five
            // entries shows the years were not added twice.
            phone.Open("Page1");
            phone.Back();
            Assert.IsType<ExamTimetables>(phone.Page);
            Assert.Equal(5, phone.Page.FindByName<Picker>("txt_year").Items.Count);
        }

        [Fact]
        public void Tests_timetable_lists_the_invigilators_tests_for_the_chosen_year()
        {
            LoginStaff();
            phone.Open("TestsTimetable");
            // Picking the Semester system loads the current year's tests.
            phone.Pick("txt_system", "Semester");
            Assert.Contains("CSC2101  - DATA STRUCTURES AND ALGORITHMS", phone.Screen());
            Assert.Contains("LAB 2", phone.Screen());
            // Changing the year replaces the rows rather than appending: the previous year's room
            // shows and the current year's room is gone.
            phone.Pick("txt_year", Store.PrevAcad);
            Assert.Contains(Store.PrevAcad, phone.Screen());
            Assert.Contains("LAB 1", phone.Screen());
            Assert.DoesNotContain("LAB 2", phone.Screen());
        }

        [Fact]
        public void Registration_history_opens_a_periods_course_units()
        {
            // A period without faculty registration shows UNREGISTERED. Tapping a past period
            // opens an action sheet instead of going straight to its units.
            LoginStudent();
            phone.Open("RegistrationHistory");
            Assert.Contains("UNREGISTERED", phone.Screen());
            phone.TapRow(Store.PrevAcad);
            Assert.StartsWith("sheet Self Registration", phone.Dialog);
            phone.Answer("View Course Units");
            Assert.IsType<RegisterCourseUnits>(phone.Page);
            Assert.Contains("BBA1101 - PRINCIPLES OF MANAGEMENT", phone.Screen());
            Assert.Contains("BBA1102 - PRINCIPLES OF ACCOUNTING", phone.Screen());
        }

        [Fact]
        public void Student_registers_and_removes_regular_course_units()
        {
            // This student starts the current period with no units, so the empty-list text shows
            // first.
            OpenCurrentPeriod("2301103045", "amina123", "Main Campus");
            Assert.Contains("No Data Found", phone.Screen());
            AddUnit("BBA2203");
            AddUnit("BBA2201");
            Assert.Contains("BBA2203 - BUSINESS STATISTICS", phone.Screen());
            // Tapping a registered unit offers to delete it by name. The store check then shows
            // that only BBA2203 is left in this period's registrations.
            phone.TapRow("BBA2201");
            Assert.Contains("Delete FINANCIAL ACCOUNTING", phone.Dialog);
            phone.Answer("Yes");
            Assert.Contains("Removed", phone.Dialog);
            phone.Answer("OK");
            Assert.DoesNotContain("BBA2201", phone.Screen());
            Assert.Equal(new[] { "BBA2203" }, Store.T("course_registrations")
                .Where(c => (string)c["stud_reg_no"] == "2301103045" && (string)c["acad"] == Store.Acad).Select(c => (string)c["course_id"]));
        }

        [Fact]
        public void Student_registers_and_removes_a_failed_course_as_retake()
        {
            OpenCurrentPeriod("2301103045", "amina123", "Main Campus");
            // A unit added from the Retake Courses tab is stored with typ Retake, read from the
            // newest registration row.
            phone.Tap("Retake Courses");
            AddUnit("BBA1102");
            Assert.Contains("STATUS: Registered", phone.Screen());
            Assert.Equal("Retake", (string)Store.T("course_registrations").Last()["typ"]);
            phone.TapRow("BBA1102");
            phone.Answer("Yes");
            Assert.Contains("Removed", phone.Dialog);
            phone.Answer("OK");
            Assert.Contains("No Data Found", phone.Screen());
        }

        [Fact]
        public void Student_with_units_registers_with_the_faculty_and_history_shows_it()
        {
            // This student already has units in the current period, which faculty registration
            // requires.
            OpenCurrentPeriod("2303104077", "halima123", "Females Campus");
            phone.Tap("FACULTY REGISTRATION");
            Assert.IsType<FacultyRegistration>(phone.Page);
            Assert.Contains("EDU1101 - FOUNDATIONS OF EDUCATION", phone.Screen());
            phone.Tap("REGISTER WITH FACULTY");
            Assert.Contains("Faculty Registration Successful", phone.Dialog);
            phone.Answer("OK");
            // After success the app returns to the units page, and going back shows the history
            // row now REGISTERED.
            Assert.IsType<RegisterCourseUnits>(phone.Page);
            phone.Back();
            Assert.IsType<RegistrationHistory>(phone.Page);
            Assert.DoesNotContain("UNREGISTERED", phone.Screen());
            Assert.Contains("REGISTERED", phone.Screen());
        }

        [Fact]
        public void Faculty_registration_without_units_is_refused()
        {
            // Refused because this student has no units yet, and the app stays on the units page.
            OpenCurrentPeriod("2301103045", "amina123", "Main Campus");
            phone.Tap("FACULTY REGISTRATION");
            Assert.Contains("Error! Please Add Course Units first!", phone.Dialog);
            phone.Answer("OK");
            Assert.IsType<RegisterCourseUnits>(phone.Page);
        }

        [Fact]
        public void Student_sees_exam_and_coursework_results_in_the_results_centre()
        {
            LoginStudent();
            phone.TapRow("Results Centre");
            Assert.IsType<StudentResults>(phone.Page);
            var s = phone.Screen();
            Assert.Contains("BBA1101 PRINCIPLES OF MANAGEMENT (REGULAR)", s);
            // The total adds coursework out of 30 to the exam out of 70: 25 + 57 = 82, graded A.
            // The failed unit's total of 42 is graded F.
            Assert.Contains("CW 25/30  EXAM 57/70  TOTAL 82  GRADE A", s);
            Assert.Contains("TOTAL 42  GRADE F", s);
            phone.Tap("Coursework");
            // The coursework tab splits the 30 into three assessments and two tests: 4 + 5 + 4 + 4
            // + 8 = 25.
            Assert.Contains("ASSMT: 4 | 5 | 4   TESTS: 4 | 8   TOTAL: 25/30", phone.Screen());
        }

        [Fact]
        public void Lecturer_saves_coursework_and_exam_marks_and_the_student_sees_them()
        {
            LoginStaff();
            OpenResultsCentre();
            // The seeded coursework of this student is all zeros before editing.
            Assert.Contains("NAKATO AMINA [2301103045] | ASSMT: 0 | 0 | 0   TESTS: 0 | 0", phone.Screen());
            phone.TapRow("NAKATO AMINA");
            // txtAss5 fills the second test column, not a third assessment: 4 + 5 + 7.5 = 16.5,
            // shown as ASSMT 4 | 5 | 0 and TESTS 0 | 7.5.
            phone.Type("txtAss1", "4");
            phone.Type("txtAss2", "5");
            phone.Type("txtAss5", "7.5");
            phone.Tap("Save Changes");
            Assert.Contains("Coursework marks of 2301103045 saved. Total: 16.5", phone.Toasts);
            phone.Tap("Close");
            Assert.Contains("ASSMT: 4 | 5 | 0   TESTS: 0 | 7.5", phone.Screen());

            // The Exams tab lists the retake student, whose row opens an edit form titled for
            // retake results.
            phone.Tap("Exams");
            Assert.Contains("Retake", phone.Screen());
            phone.TapRow("SSEMPALA YUSUF");
            Assert.Equal("Edit Retake Results", phone.Page.Title);
            phone.Type("txtAss1", "6");
            // Exam fields 1 and 10 add to 6 + 7 = 13. With no coursework, the student later sees
            // CW 0/30, EXAM 13/70, TOTAL 13, grade F.
            phone.Type("txtAss10", "7");
            phone.Tap("Save Changes");
            Assert.Contains("Retake exam marks of 2302205012 saved. Total: 13", phone.Toasts);
            phone.Tap("Close");
            Assert.Contains("TOTAL: 13", phone.Screen());
            Logout();

            Yusuf();
            phone.TapRow("Results Centre");
            Assert.Contains($"{Store.Acad} SEMESTER {Store.Sem}: CSC2101 DATA STRUCTURES AND ALGORITHMS (RETAKE)", phone.Screen());
            Assert.Contains("CW 0/30  EXAM 13/70  TOTAL 13  GRADE F", phone.Screen());
        }

        [Fact]
        public void A_mark_above_its_maximum_is_refused()
        {
            LoginStaff();
            OpenResultsCentre();
            phone.TapRow("NAKATO AMINA");
            // Q1 allows at most 5, so 6 is refused with a dialog, no toast appears and cw_saved
            // stays null.
            phone.Type("txtAss1", "6");
            phone.Tap("Save Changes");
            Assert.Contains("Error! Maximum mark for Q1 is 5", phone.Dialog);
            phone.Answer("OK");
            Assert.Empty(phone.Toasts);
            Assert.Null(Marks("2301103045")["cw_saved"]);
        }

        [Fact]
        public void A_blank_or_non_numeric_mark_is_refused()
        {
            LoginStaff();
            OpenResultsCentre();
            phone.TapRow("NAKATO AMINA");
            // An empty coursework field and a word in an exam field both fail the number check, so
            // neither cw_saved nor ex_saved is set.
            phone.Type("txtAss1", "");
            phone.Tap("Save Changes");
            Assert.Contains("Error!", phone.Dialog);
            phone.Answer("OK");
            phone.Tap("Close");
            phone.Tap("Exams");
            phone.TapRow("NAKATO AMINA");
            phone.Type("txtAss2", "four");
            phone.Tap("Save Changes");
            Assert.Contains("Error!", phone.Dialog);
            phone.Answer("OK");
            Assert.Empty(phone.Toasts);
            Assert.Null(Marks("2301103045")["cw_saved"]);
            Assert.Null(Marks("2301103045")["ex_saved"]);
        }

        [Fact]
        public void Marks_not_saved_when_the_server_is_unreachable_show_an_error()
        {
            LoginStaff();
            OpenResultsCentre();
            phone.TapRow("NAKATO AMINA");
            // Down is a static switch. It is cleared before Close and the tab change, then set
            // again so the exam save also fails; neither save raises a toast.
            ServerApp.Down = true;
            phone.Tap("Save Changes");
            Assert.Contains("Error!", phone.Dialog);
            phone.Answer("OK");
            ServerApp.Down = false;
            phone.Tap("Close");
            phone.Tap("Exams");
            phone.TapRow("NAKATO AMINA");
            ServerApp.Down = true;
            phone.Tap("Save Changes");
            Assert.Contains("Error!", phone.Dialog);
            phone.Answer("OK");
            Assert.Empty(phone.Toasts);
        }

        [Fact]
        public void Marks_are_not_saved_without_a_connection()
        {
            LoginStaff();
            OpenResultsCentre();
            phone.Tap("Exams");
            phone.TapRow("NAKATO AMINA");
            phone.Type("txtAss1", "5");
            // Offline, the save stops at the connection dialog and ex_saved stays null.
            phone.Online = false;
            phone.Tap("Save Changes");
            Assert.Contains("Sorry. Internet Connection not available", phone.Dialog);
            Assert.Null(Marks("2301103045")["ex_saved"]);
        }

        [Fact]
        public void Template_pages_open()
        {
            // These pages open without any login.
            phone.Open("StaffResultsCentreTab1");
            Assert.Contains("This is a Tabbed", phone.Screen());
            phone.Open("Page1");
            Assert.IsType<Page1>(phone.Page);
        }
    }
}
