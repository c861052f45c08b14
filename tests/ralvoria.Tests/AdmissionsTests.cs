/*
 * Walks the public admissions side of the app from Login: programme information, admission lists,
 * applicant registration and login, the form tabs, documents, qualifications, course choices,
 * submission and payments. Apply logs an applicant in, FormTab then opens a given form tab,
 * AdmissionList filters one campus's list, and Ok checks a dialog before dismissing it. Assertions
 * pair screen text, dialogs, toasts, opened URIs and preferences with direct reads of the server's
 * tables, so each action is shown to change stored data or leave it alone. APP0901 with form 902
 * is the default applicant, and Month matches the intake set when a form is submitted.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using ralvoria.Views;
using Xamarin.Forms;
using Xunit;

namespace ralvoria.Tests
{
    /// <summary>The admissions centre, from Login's "Admissions" label. APP0901 (form 902) is the seeded pending applicant.</summary>
    public class AdmissionsTests : AppTest
    {
        /// <summary>
        /// English upper-case name of the current month, such as MARCH, whatever the machine's
        /// culture; it matches the month picker entries and the intake stored on submission.
        /// </summary>
        static readonly string Month = DateTime.Today.ToString("MMMM", CultureInfo.InvariantCulture).ToUpperInvariant();

        void Apply(string no = "APP0901")
        {
            phone.Tap("Admissions");
            // Index 1 of the admissions quick tiles leads to applicant login.
            phone.TapRow("mainFeatures", 1);
            phone.Type("txtusername", no);
            phone.Tap("Login");
        }

        void FormTab(string tab)
        {
            // Every form-tab test therefore starts logged in as the default pending applicant.
            Apply();
            phone.TapRow("My Application Form");
            phone.Tap(tab);
        }

        void Ok(string expected)
        {
            // Checks for a part of the message, so callers pass just a distinctive fragment.
            Assert.Contains(expected, phone.Dialog);
            phone.Answer("OK");
        }

        /// <summary>
        /// Single throws if the store holds no form with that number, or more than one.
        /// </summary>
        JObject Form(string no = "902") => Store.T("applic_forms").Single(f => (string)f["firmNo"] == no);

        /// <summary>
        /// Downloads synchronously and disposes the client after each call.
        /// </summary>
        static byte[] Get(Uri uri) { using var http = new HttpClient(); return http.GetByteArrayAsync(uri).Result; }

        void AdmissionList(string prog, string year, string month, string campus = "Main Campus")
        {
            phone.TapRow("Admission Lists");
            // The campus is chosen from a sheet before the list page opens, then the three pickers
            // filter the list.
            phone.Answer(campus);
            phone.Pick("txtProgramme", prog);
            phone.Pick("txt_year", year);
            phone.Pick("txt_month", month);
        }

        [Fact]
        public void Home_tiles_and_services_open_their_pages()
        {
            phone.Tap("Admissions");
            phone.TapRow("mainFeatures", 0);
            Assert.IsType<ProgrammeInformation>(phone.Page);
            phone.TapRow("MASTER OF BUSINESS ADMINISTRATION");
            Assert.IsType<AboutInfo>(phone.Page);
            Assert.Contains("A bachelor's degree of at least second class", phone.Screen());
            phone.Back();
            phone.Back();
            phone.TapRow("Programmes | List of Programmes");
            Assert.Contains("CERTIFICATE IN INFORMATION TECHNOLOGY", phone.Screen());
            phone.Back();

            phone.TapRow("Apply Now | Apply or check status");
            Assert.IsType<ApplicantLogin>(phone.Page);
            phone.Type("txtusername", "APP0901");
            phone.Tap("Login");
            // Leaving for the app home and entering applicant login again lands straight on
            // ApplicantHome, because the applicant stays signed in.
            phone.Tap("App Home");
            phone.Tap("Admissions");
            phone.TapRow("mainFeatures", 1);
            Assert.IsType<ApplicantHome>(phone.Page);
            phone.Back();

            phone.TapRow("Admission Lists");
            phone.Answer("Kampala Campus");
            Assert.Contains("KAMPALA CAMPUS ADMISSION LISTS", phone.Screen());
            phone.Back();
            // Dismissing the campus sheet on a second visit leaves the earlier campus list
            // showing.
            phone.TapRow("Admission Lists");
            phone.Back();
            Assert.Contains("KAMPALA CAMPUS ADMISSION LISTS", phone.Screen());
            phone.Back();

            phone.TapRow("Entry Requirements");
            // Entry requirements open an external document; its first four bytes must be the PDF
            // signature.
            Assert.Equal("https://erpmc.campus.example/admissions/admission_req.pdf", phone.Opened.Single().ToString());
            Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(Get(phone.Opened[0]), 0, 4));
            phone.Back();
            Assert.IsType<Login>(phone.Page);
        }

        [Fact]
        public void Admission_list_by_year_level_programme_and_intake_with_refresh_and_search()
        {
            phone.Tap("Admissions");
            // Acad[..4] keeps the first four characters of the academic year string as the year
            // picker value.
            AdmissionList("BACHELOR OF SCIENCE IN COMPUTER SCIENCE", Server.Store.Acad[..4], "AUGUST");
            var screen = phone.Screen();
            Assert.Contains("OPIO DENIS  [APP0911] | MALE | UGANDAN | STATUS | SUBMITTED", screen);
            Assert.Contains("WANJIKU SARAH  [APP0921] | FEMALE | KENYAN", screen);
            Assert.Contains("2 Applicants Found", phone.Toasts);

            // Search keeps only rows whose text matches the answer; Refresh brings back the full
            // list.
            phone.Tap("cmdSearch");
            phone.Answer("sarah");
            Assert.DoesNotContain("OPIO DENIS", phone.Screen());
            Assert.Contains("WANJIKU SARAH", phone.Screen());

            phone.Refresh();
            Assert.Contains("OPIO DENIS", phone.Screen());

            // Switching the level to MASTER and picking that programme yields no rows, reported as
            // a dialog.
            phone.Pick("txt_level", "MASTER");
            phone.Pick("txtProgramme", "MASTER OF BUSINESS ADMINISTRATION");
            Assert.Contains("No Data Found", phone.Dialog);
            phone.Answer("OK");

            phone.Back();
            // The same filters at another campus find nothing, so each list belongs to one campus.
            AdmissionList("BACHELOR OF SCIENCE IN COMPUTER SCIENCE", Server.Store.Acad[..4], "AUGUST", "Arua Campus");
            Assert.Contains("No Data Found", phone.Dialog);
        }

        [Fact]
        public void Admission_list_refresh_ends_without_a_programme_and_a_failed_fetch_shows_no_old_list()
        {
            phone.Tap("Admissions");
            phone.TapRow("Admission Lists");
            phone.Answer("Main Campus");
            // Refreshing before any programme is picked must still stop the refresh spinner.
            phone.Refresh();
            Assert.False(phone.Page.FindByName<ListView>("lv_applicants").IsRefreshing);

            phone.Pick("txtProgramme", "BACHELOR OF SCIENCE IN COMPUTER SCIENCE");
            phone.Pick("txt_year", Server.Store.Acad[..4]);
            phone.Pick("txt_month", "AUGUST");
            Assert.Contains("OPIO DENIS", phone.Screen());
            // When a later fetch fails, the previous filter's rows are cleared rather than left on
            // screen.
            Server.ServerApp.Down = true;
            phone.Pick("txt_month", "JANUARY");
            Ok("Check Your Connection");
            Assert.DoesNotContain("OPIO DENIS", phone.Screen());
        }

        [Fact]
        public void Registration_tells_the_new_applicant_number_and_needs_a_nationality()
        {
            phone.Tap("Admissions");
            phone.TapRow("mainFeatures", 1);
            phone.Tap("Create New Account");
            phone.Type("txtFullname", "Mugisha Peter");
            phone.Type("txtPhone", "0701234567");
            phone.Type("txtEmail", "peter.mugisha@mail.example");
            // Without a nationality the account is refused and no applicant row is written for
            // that phone.
            phone.Tap("Create Account");
            Ok("Data Error!");
            Assert.Empty(Store.T("applicants").Where(a => (string)a["phone_no"] == "0701234567"));

            phone.Pick("txtNationality", "KENYAN");
            phone.Tap("Create Account");
            // The new number is read from the dialog. The stored name is upper-cased, the account
            // starts Pending, and a form row carries the chosen nationality.
            var no = Regex.Match(phone.Dialog, @"Applicant No is (APP\d+)").Groups[1].Value;
            Ok(no);
            var account = Store.T("applicants").Single(a => (string)a["username"] == no);
            Assert.Equal("MUGISHA PETER", (string)account["full_names"]);
            Assert.Equal("Pending", (string)account["account_stat"]);
            Assert.Equal("KENYAN", (string)Store.T("applic_forms").Single(f => (string)f["user_name"] == no)["stud_nationality"]);
        }

        [Fact]
        public void Applicant_login_refuses_an_unknown_number_and_an_emptied_field()
        {
            Apply("APP9999");
            Ok("Access Denied. Unknown Applicant No");
            Assert.IsType<ApplicantLogin>(phone.Page);
            // An emptied field gives a data error. The lower-case number still logs in and is
            // stored upper-cased, with formlock 0 for an unsubmitted form.
            phone.Type("txtusername", "");
            phone.Tap("Login");
            Ok("Data Error!");

            phone.Type("txtusername", "app0901");
            phone.Tap("Login");
            Assert.IsType<ApplicantHome>(phone.Page);
            Assert.Equal("APP0901", Pref("applic_no"));
            Assert.Equal("0", Pref("formlock"));
        }

        [Fact]
        public void Submitted_applicant_sees_the_form_locked()
        {
            // APP0911's form is already submitted, so its save button shows disabled.
            Apply("APP0911");
            Assert.Contains("Submitted", phone.Screen());
            phone.TapRow("My Application Form");
            Assert.Contains("<Save Bio Data> (disabled)", phone.Screen());
        }

        [Fact]
        public void Applicant_home_shows_details_and_opens_form_and_payments_then_logs_out()
        {
            Apply();
            var screen = phone.Screen();
            foreach (var text in new[] { "WELCOME AKELLO GRACE", "APP0901", "0772900901", "grace.akello@mail.example", "Pending" })
                Assert.Contains(text, screen);
            phone.TapRow("My Application Form");
            // The tab pages live inside ApplicationFormCentre, so the current page's parent is
            // checked.
            Assert.IsType<ApplicationFormCentre>(phone.Page.Parent);
            phone.Back();
            phone.TapRow("My Payments");
            Assert.IsType<ApplicPayments>(phone.Page);
            phone.Back();
            phone.Tap("Logout");
            Assert.IsType<Login>(phone.Page);
            // Logout clears applic_no.
            Assert.Null(Pref("applic_no"));
        }

        [Fact]
        public void Application_form_loads_and_saves_bio_data_and_school_data()
        {
            FormTab("Bio Data");
            var screen = phone.Screen();
            Assert.Contains("FORM NO :: 902", screen);
            Assert.Contains("[txt_applicantName \"Applicant Name\"] AKELLO GRACE", screen);
            Assert.Contains("[txt_sex \"Sex\"] FEMALE", screen);
            phone.Pick("txt_religion", "CHRISTIAN");
            phone.Pick("txt_entry_method", "DIRECT");
            phone.Pick("txt_marital_status", "SINGLE");
            phone.Pick("txt_campus", "Kampala Campus");
            phone.Type("txt_sponsor", "Self");
            // The picked birth date is stored as a date-time at midnight.
            phone.PickDate("txtDOB", new DateTime(2004, 3, 14));
            phone.Tap("Save Bio Data");
            Ok("Bio Data Saved");
            var form = Form();
            Assert.Equal("CHRISTIAN", (string)form["stud_religion"]);
            Assert.Equal("Kampala Campus", (string)form["stud_campus"]);
            Assert.Equal("2004-03-14T00:00:00", (string)form["stud_birthdate"]);
            // The page shows the saved campus again.
            Assert.Contains("[txt_campus \"Study Campus\"] Kampala Campus", phone.Screen());

            phone.Tap("Results");
            phone.Type("txtOIndex", "U0456/012");
            phone.Type("txtOYear", "2020");
            phone.Tap("SAVE INFO");
            Ok("School Data Saved");
            Assert.Equal("U0456/012", (string)Form()["olevel_index"]);
            Assert.Equal("2020", (string)Form()["olevel_year"]);
        }

        [Fact]
        public void Bio_data_of_a_form_without_nationality_loads_and_asks_for_the_missing_choices()
        {
            // Clearing the nationality in the store shows the bio tab still loads without a
            // dialog. Saving then fails on the unset choices and religion stays null.
            Form()["stud_nationality"] = null;
            FormTab("Bio Data");
            Assert.Null(phone.Dialog);
            Assert.Contains("FORM NO :: 902", phone.Screen());
            phone.Tap("Save Bio Data");
            Ok("Data Error!");
            Assert.Null((string)Form()["stud_religion"]);
        }

        [Fact]
        public void Dismissed_sheets_add_no_result_and_no_course_choice()
        {
            FormTab("Results");
            phone.Tap("Add Results");
            // Backing out of the sheet is a dismissal that must add nothing and raise no dialog.
            phone.Back();
            Assert.Null(phone.Dialog);
            Assert.IsType<ApplicantResults>(phone.Page);

            phone.Tap("Courses");
            phone.Tap("New Course Choice");
            phone.TapRow("BACHELOR OF SCIENCE IN COMPUTER SCIENCE");
            phone.Answer("Yes");
            // Dismissing the study-time sheet after confirming a programme leaves only the one
            // seeded choice for form 902.
            phone.Back();
            Assert.Null(phone.Dialog);
            Assert.Single(Store.T("applic_choices"), c => (string)c["firmNo"] == "902");
        }

        [Fact]
        public void Results_are_added_by_index_number_and_by_hand_and_listed()
        {
            FormTab("Results");
            phone.Type("txtOIndex", "U0456/012");
            phone.Type("txtOYear", "2020");
            phone.Type("txtAIndex", "U0456/509");
            phone.Type("txtAYear", "2022");
            // Automatic adding looks results up by the typed index numbers and years; the seed
            // holds five for them.
            phone.Tap("Add Results");
            phone.Answer("Add Automatically");
            Ok("5 results found");

            phone.Tap("Add Results");
            phone.Answer("Add Manually");
            // Manual adding asks for level, subject and grade in turn. Biology and d1 are stored
            // upper-cased, and No stops asking for more.
            phone.Answer("O");
            phone.Answer("Biology");
            phone.Answer("d1");
            Ok("BIOLOGY (D1) Added");
            phone.Answer("No");
            var screen = phone.Screen();
            Assert.Contains("ECONOMICS | A LEVEL | C", screen);
            Assert.Contains("BIOLOGY | O LEVEL | D1", screen);
            // 5 automatic + 1 manual = 6 result rows for this form.
            Assert.Equal(6, Store.T("applic_results").Count(x => (string)x["stud_entry_no"] == "902"));
        }

        [Fact]
        public void Documents_are_uploaded_listed_viewed_and_deleted()
        {
            // The temp file name contains spaces, and its text begins with the PDF signature.
            var file = Path.Combine(Path.GetTempPath(), "a level slip.pdf");
            File.WriteAllText(file, "%PDF-1.4 slip");
            FormTab("Docs");
            phone.Tap("Add New");
            phone.Pick("txtDocType", "A level Certificate | Pass Slip");
            phone.ChooseFile(file);
            phone.Tap("Select File");
            phone.Tap("UPLOAD");
            Assert.Contains("Upload Complete", phone.Toasts);
            phone.Back();

            phone.TapRow("A level Certificate | Pass Slip");
            phone.Answer("View Document");
            // The viewed document is served under the admissions docs path with the uploaded
            // contents unchanged.
            Assert.StartsWith("https://erpmc.campus.example/admissions/docs/", phone.Opened.Single().ToString());
            Assert.Equal("%PDF-1.4 slip", System.Text.Encoding.ASCII.GetString(Get(phone.Opened[0])));

            phone.TapRow("A level Certificate | Pass Slip");
            phone.Answer("Delete");
            // Deleting asks for confirmation, then removes the row from applic_docs and from the
            // list.
            phone.Answer("Yes");
            Assert.Contains("Document Deleted", phone.Toasts);
            Assert.DoesNotContain("Pass Slip", phone.Screen());
            Assert.Empty(Store.T("applic_docs"));
        }

        [Fact]
        public void Upload_without_a_file_or_with_the_server_down_says_so()
        {
            var file = Path.Combine(Path.GetTempPath(), "o level slip.pdf");
            File.WriteAllText(file, "%PDF-1.4 slip");
            FormTab("Docs");
            phone.Tap("Add New");
            // Uploading with no file chosen is an error. With a file but the server down it is an
            // error too, and no completion toast appears.
            phone.Tap("UPLOAD");
            Ok("Error!");
            phone.ChooseFile(file);
            phone.Tap("Select File");
            Server.ServerApp.Down = true;
            phone.Tap("UPLOAD");
            Ok("Error!");
            Assert.DoesNotContain("Upload Complete", phone.Toasts);
        }

        [Fact]
        public void Qualifications_are_added_listed_and_deleted()
        {
            FormTab("Docs");
            phone.Tap("Add QUALIFICATION");
            phone.Type("txtQualification", "Certificate in Accounting");
            phone.Type("txtInstitution", "Kampala Business Institute");
            phone.Type("txtPeriod", "2022-2023");
            phone.Pick("txtAwardClass", "Distinction");
            phone.Tap("SEUBMIT DATA");
            Ok("Qualification Added");
            phone.Back();
            // The qualification row joins name, award class and study period.
            Assert.Contains("Certificate in Accounting | Class of Award | Distinction | Study Period | 2022-2023", phone.Screen());

            phone.TapRow("Certificate in Accounting");
            phone.Answer("Yes");
            Assert.Contains("Qualification Deleted", phone.Toasts);
            Assert.DoesNotContain("Certificate in Accounting", phone.Screen());
            Assert.Empty(Store.T("applic_qualifs"));
        }

        [Fact]
        public void Course_choices_are_added_listed_and_deleted()
        {
            FormTab("Courses");
            phone.Tap("New Course Choice");
            // The choice list leaves out master's programmes for this applicant.
            Assert.DoesNotContain("MASTER OF", phone.Screen());
            phone.TapRow("BACHELOR OF SCIENCE IN COMPUTER SCIENCE");
            phone.Answer("Yes");
            // Study time is picked from a sheet, and the new choice takes number 2 after the
            // seeded one.
            phone.Answer("EVENING");
            Ok("Choice 2 Added");
            phone.Back();
            Assert.Contains("CH2 | BACHELOR OF SCIENCE IN COMPUTER SCIENCE - (EVENING)", phone.Screen());

            // Deleting choice 1 renumbers the remaining choice to CH1.
            phone.TapRow("CH1 | BACHELOR OF BUSINESS ADMINISTRATION - (DAY)");
            phone.Answer("Yes");
            Ok("Choice Deleted");
            Assert.DoesNotContain("BUSINESS ADMINISTRATION", phone.Screen());
            Assert.Contains("CH1 | BACHELOR OF SCIENCE IN COMPUTER SCIENCE - (EVENING)", phone.Screen());
        }

        [Fact]
        public void Submitted_form_locks_and_the_applicant_appears_in_the_admission_list()
        {
            FormTab("Courses");
            // Submitting without accepting the terms is refused and the status stays PENDING.
            phone.Tap("Submit Form");
            Ok("You MUST accept the terms and conditions");
            Assert.Equal("PENDING", (string)Form()["applic_status"]);

            phone.Check("cb_Accept", true);
            phone.Tap("Submit Form");
            Ok("Application Completed Successfully");
            // Success sets formlock to 1 and the intake to the current month. Every add and save
            // control on every tab is then disabled and choice deletion is refused.
            Assert.Equal("1", Pref("formlock"));
            Assert.Equal(Month, (string)Form()["stud_intake"]);
            Assert.Contains("<New Course Choice> (disabled)", phone.Screen());
            Assert.Contains("<Submit Form> (disabled)", phone.Screen());
            phone.TapRow("CH1 | BACHELOR OF BUSINESS ADMINISTRATION - (DAY)");
            phone.Answer("Yes");
            Ok("has been submitted and can no longer be changed");
            Assert.Contains("CH1 | BACHELOR OF BUSINESS ADMINISTRATION - (DAY)", phone.Screen());
            phone.Tap("Docs");
            Assert.Contains("<Add New> (disabled)", phone.Screen());
            Assert.Contains("<Add QUALIFICATION> (disabled)", phone.Screen());
            phone.Tap("Results");
            Assert.Contains("<SAVE INFO> (disabled)", phone.Screen());
            Assert.Contains("<Add Results> (disabled)", phone.Screen());
            phone.Tap("Bio Data");
            Assert.Contains("<Save Bio Data> (disabled)", phone.Screen());

            phone.Back();
            phone.Tap("App Home");
            phone.Tap("Admissions");
            // The submitted applicant then appears in the admission list for the current year and
            // month.
            AdmissionList("BACHELOR OF BUSINESS ADMINISTRATION", DateTime.Today.Year.ToString(), Month);
            Assert.Contains("AKELLO GRACE  [APP0901] | FEMALE | UGANDAN | STATUS | SUBMITTED", phone.Screen());
        }

        [Fact]
        public void Payments_are_listed_and_new_payment_opens_the_payment_page()
        {
            Apply();
            phone.TapRow("My Payments");
            var screen = phone.Screen();
            Assert.Contains("RECEIPT NO: SP26011401", screen);
            Assert.Contains("50,000", screen);
            Assert.Contains("AIRTEL MONEY", screen);
            // New Payment opens the payment website in the app's web viewer.
            phone.Tap("New Payment");
            var viewer = Assert.IsType<WebsiteViewer>(phone.Page);
            Assert.Equal("Schoolpay", viewer.Title);
            Assert.StartsWith("https://www.schoolpay.co.ug/", ((UrlWebViewSource)viewer.FindByName<WebView>("browser").Source).Url);
        }
    }
}
