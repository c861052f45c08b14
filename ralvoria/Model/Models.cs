/*
 * Plain data classes that hold records as settable properties, plus read-only properties that
 * combine or format those values for display. A few of these computed properties read device
 * preferences ("role", "campus") each time they are read, so their result depends on what is
 * stored under those keys at that moment. Several classes only wrap one or two strings. Pay,
 * allowance and deduction records expose matching lowercase display properties, so lists of them
 * share the same property names. Transactions derives its labels, amount text and colour from
 * whether CrAmount is zero.
 */
using System;
using Xamarin.Essentials;
using ralvoria.Libraries;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace ralvoria.Model
{
    /// <summary>
    /// One exam entry whose date, time and class arrive as ready-made strings; only room applies a
    /// rule, hiding the room number from students.
    /// </summary>
    public class ExamTimetableModel
    {
        public string course_id { get; set; }
        public string course_name { get; set; }
        public string roomNo { get; set; }
        public string examClass { get; set; }
        public string exam_time { get; set; }
        public string exam_date { get; set; }
        public string invigilator { get; set; }
        public string invigStatus { get; set; }
        public string acad { get; set; }
        public string sems { get; set; }
        /// <summary>
        /// Joins with two spaces, a hyphen and two spaces, so "A1" and "Maths" give "A1  - Maths";
        /// a null part becomes empty text.
        /// </summary>
        public string course_info => course_id + "  - "+ course_name;
        public string room
        {
            get
            {
                // The role is read from Preferences on every get, with "-" when nothing is stored,
                // so an unset role counts as non-student and sees roomNo; only the exact,
                // case-sensitive value "Student" gets "NA".
                var role = Preferences.Get("role", "-");
                if (role != "Student")
                {
                    return roomNo;
                }
                else
                {
                    return "NA";
                }
            }
        }
    }

    /// <summary>
    /// Holds typed exam data and builds the same display strings that ExamTimetableModel carries as
    /// plain fields: course_info, examClass, exam_date and exam_time.
    /// </summary>
    class FacultyExamModel
    {
        public string course_id { get; set; }
        public string course_name { get; set; }
        public string prog_id { get; set; }
        public string acad_year { get; set; }
        public string sem { get; set; }
        public string cyear { get; set; }
        public string SID { get; set; }
        public DateTime ExamDateTime { get; set; }
        public string roomNo { get; set; }
        public string Invigilator { get; set; }
        public string ExamFormat { get; set; }
        public string ExamSession { get; set; }
        public string ExamIntake { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string invigStatus { get; set; }
        public string abbrev { get; set; }
        /// <summary>
        /// Uses a single space around the hyphen, unlike ExamTimetableModel, so "A1" and "Maths"
        /// give "A1 - Maths".
        /// </summary>
        public string course_info { get => course_id + " - " + course_name; }
        /// <summary>
        /// abbrev "ABC" and cyear "2" give "ABC YR2"; a null abbrev gives " YR2", because
        /// concatenation treats null as empty.
        /// </summary>
        public string examClass { get => abbrev+" YR"+ cyear; }
        /// <summary>
        /// Day as two digits, full month name, a comma, then a four-digit year; month names follow
        /// the current culture.
        /// </summary>
        public string exam_date { get => ExamDateTime.ToString("dd MMMM, yyyy"); }
        /// <summary>
        /// Only the time of day of StartTime and EndTime is used, so their date parts are ignored;
        /// "hh" is 12-hour, and ToUpper forces the culture's AM/PM designator to uppercase, so
        /// 14:05 to 16:00 gives "02:05 PM - 04:00 PM".
        /// </summary>
        public string exam_time { get=> StartTime.ToString("hh:mm tt").ToUpper()+" - "+ EndTime.ToString("hh:mm tt").ToUpper(); }
    }
    class FacultyModel
    {
        public int noProgs { get; set; }
        public string fac_id { get; set; }
        public string fac_name { get; set; }
        public string dean_name { get; set; }
        public string abbrev { get; set; }
    }
    class FeesPaymentString
    {
        public string paymentString { get; set; }
        public string regno { get; set; }
    }
    /// <summary>
    /// reg_name puts the name first, then the registration number, separated by " - ".
    /// </summary>
    class GraduandModel
    {
        public string progname { get; set; }
        public string gradyear { get; set; }
        public string stud_reg_no { get; set; }
        public string stud_name { get; set; }
        public string gender { get; set; }
        public string nationality { get; set; }
        public string campus { get; set; }
        public string reg_name { get=> stud_name + " - " + stud_reg_no; }
    }
    class GraduandString
    {
        public string gradString { get; set; }
        public string prog_id { get; set; }
    }

    /// <summary>
    /// course_info uses a single-space separator, the same as FacultyExamModel.
    /// </summary>
    public class LecturerEvalListModel
    {
        public int ID { get; set; }
        public string stud_reg_no { get; set; }
        public string acadyear { get; set; }
        public string semester { get; set; }
        public string course_id { get; set; }
        public string lecturerID { get; set; }
        public string improveComments { get; set; }
        public string course_name { get; set; }
        public string course_info { get => course_id + " - " + course_name; }
        public string empname { get; set; }
        public string eval_status { get; set; }
    }

    public class LecturerEvaluationScoreModel
    {
        public string ID { get; set; }
        public string QnID { get; set; }
        public string RegNo { get; set; }
        public string course_id { get; set; }
        public string Semester { get; set; }
        public string Acad_year { get; set; }
        public string ProgID { get; set; }
        public int Score { get; set; }
        public string stud_session { get; set; }
        public string QnText { get; set; }
        public string cyear { get; set; }
        /// <summary>
        /// A score of 0 shows as "NIL", so an unset score (int default 0) and a real zero look the
        /// same; every other value, negatives included, shows as plain integer text.
        /// </summary>
        public string ScoreInfo { get {if(Score == 0) { return "NIL"; } else { return Score.ToString(); } } }
    }
    class LectureStringModel
    {
        public string LectureString { get; set; }
    }

    /// <summary>
    /// The two return dates are nullable so a missing date stays null rather than
    /// DateTime.MinValue; borrow_date is not nullable and reads as DateTime.MinValue when never
    /// set.
    /// </summary>
    class LibProfileModel
    {
        public string resource_tittle { get; set; }
        public int borrowing_id { get; set; }
        public string acc_no { get; set; }
        public DateTime borrow_date { get; set; }
        public string rs_id { get; set; }
        public string resource_stat { get; set; }
        public DateTime? expected_return_date { get; set; }
        public DateTime? return_date { get; set; }
        public int fine { get; set; }
    }

    /// <summary>
    /// lecture_date_time is kept as a string, while logdate is a DateTime.
    /// </summary>
    public class LiveLectureModel
    {
        public int ID { get; set; }
        public string classid { get; set; }
        public string lecture_title { get; set; }
        public string lecture_date_time { get; set; }
        public string file_size { get; set; }
        public string stored_link { get; set; }
        public string lecture_comments { get; set; }
        public string uploaded_by { get; set; }
        public string attendance { get; set; }
        public DateTime logdate { get; set; }
    }

    /// <summary>
    /// The constructor sets all three properties, but the setters stay public, so they can change
    /// afterwards.
    /// </summary>
    class MenuItemModel
    {
        public string menu_image { get; set; }
        public string menu_label { get; set; }
        public string menu_details { get; set; }
        public MenuItemModel(string img, string label, string details)
        {
            menu_image = img;
            menu_label = label;
            menu_details = details;
        }
    }

    public class MyChatModel
    {
        public int class_id { get; set; }
        public string stud_reg_no { get; set; }
        public string stud_name { get; set; }
        public string course_name { get; set; }
        public int pendings { get; set; }
        /// <summary>
        /// Both branches append stud_reg_no and "_photo.jpg" to a base address built from the
        /// stored campus ("-" when unset). The exact role "Staff" takes the base from
        /// GetPhotoAddress, and any other role takes it from GetStaffPhotoAddress.
        /// </summary>
        public string photolink
        {
            get {
                var role = Preferences.Get("role", "-");
                if (role == "Staff")
                {
                    return MobileConfig.GetPhotoAddress(Preferences.Get("campus", "-")) + this.stud_reg_no + "_photo.jpg";
                }
                else
                {
                    return MobileConfig.GetStaffPhotoAddress(Preferences.Get("campus", "-")) + this.stud_reg_no + "_photo.jpg";
                }
            }
        }
        /// <summary>
        /// True for any nonzero pendings, negatives included; false only at exactly 0.
        /// </summary>
        public bool disp_stat { get { if (this.pendings == 0) { return false; } else { return true; } } }

    }

    class NationalitiesModel
    {
        public string nationality { get; set; }
    }

    /// <summary>
    /// All money fields are int, so they hold whole units only.
    /// </summary>
    public class PaySummary
    {
        public string EmpCode { get; set; }
        public int Allowances { get; set; }
        public int BasicPaid { get; set; }
        public int BasicPay { get; set; }
        public int Deductions { get; set; }
        public int GrossPay { get; set; }
        public int NetPay { get; set; }
        public int Refund { get; set; }
        public string CurrMonth { get; set; }
        public int CurrYear { get; set; }
    }
    /// <summary>
    /// The lowercase read-only properties use the same names as SalaryDetailsModel (item, amount,
    /// months, Years, category, empCodes) and always return strings, so Deductions and Allowances
    /// objects can share one display layout.
    /// </summary>
    public class Deductions
    {
        public int CurrYear { get; set; }
        public string CurrMonth { get; set; }
        public string EmpCode { get; set; }
        public int Amount { get; set; }
        public string Deduction { get; set; }
        public string item { get => this.Deduction; }
        /// <summary>
        /// The "0,0" custom format adds group separators and shows at least two digits: 5 gives
        /// "05", 0 gives "00", and 1234567 gives "1,234,567" in cultures that use a comma
        /// separator.
        /// </summary>
        public string amount { get => this.Amount.ToString("0,0"); }
        public string months { get => this.CurrMonth; }
        public string Years { get => this.CurrYear.ToString(); }
        /// <summary>
        /// The category is fixed, so every Deductions object reports "Deduction" whatever its data.
        /// </summary>
        public string category { get => "Deduction"; }
        public string empCodes { get => this.EmpCode; }
    }
    /// <summary>
    /// Mirrors Deductions, except that item comes from Allowance and the category is always
    /// "Allowance".
    /// </summary>
    public class Allowances
    {
        public int CurrYear { get; set; }
        public string CurrMonth { get; set; }
        public string EmpCode { get; set; }
        public int Amount { get; set; }
        public string Allowance { get; set; }
        public string item { get => this.Allowance; }
        public string amount { get => this.Amount.ToString("0,0"); }
        public string months { get => this.CurrMonth; }
        public string Years { get => this.CurrYear.ToString(); }
        public string category { get => "Allowance"; }
        public string empCodes { get => this.EmpCode; }
    }
    /// <summary>
    /// Has the same stored fields as Deductions but none of its display properties.
    /// </summary>
    public class Datum
    {
        public int CurrYear { get; set; }
        public string CurrMonth { get; set; }
        public string EmpCode { get; set; }
        public int Amount { get; set; }
        public string Deduction { get; set; }
    }

    class ProgrammeModel
    {
        public string prog_id { get; set; }
        public string prog_name { get; set; }
        public string faculty { get; set; }
        public string requirements { get; set; }
        public string prog_level { get; set; }
        public string CourseLength { get; set; }
        public string level_name { get; set; }
    }
    class ProgrammeString
    {
        public string programmeString { get; set; }
    }

    /// <summary>
    /// Holds two name fields, course_name and coursename; course_names picks between them.
    /// </summary>
    class RegistrationCourseModel
    {
        public string course_id { get; set; }
        public string course_name { get; set; }
        public string coursename { get; set; }
        public string credit_units { get; set; }
        public string id { get; set; }
        public string stat { get; set; }
        public string course_details { get=> course_id + " - " + course_name;  }
        /// <summary>
        /// coursename wins whenever it is not null, including an empty string; only a null
        /// coursename falls back to course_name.
        /// </summary>
        public string course_names { get { if(coursename == null) { return course_name; } else { return coursename; } } }
    }
    class RegistrationStringModel
    {
        public string regString { get; set; }
    }

    class ResultStringModel
    {
        public string resultString { get; set; }
    }

    /// <summary>
    /// Every field is a string, with the same names that Deductions and Allowances expose, so
    /// values arrive already formatted.
    /// </summary>
    class SalaryDetailsModel
    {
        public string item { get; set; }
        public string amount { get; set; }
        public string months { get; set; }
        public string Years { get; set; }
        public string category { get; set; }
        public string empCodes { get; set; }
    }
    class SalarySummaryModel
    {
        public string Item { get; set; }
        public string amount { get; set; }
        public string months { get; set; }
        public string Years { get; set; }
        public string empCodes { get; set; }
        /// <summary>
        /// Item must be non-null when this is read, since Contains is called on it directly; the
        /// ordinal, case-sensitive check returns the image name only for items containing
        /// "Allowances" or "Deductions", and otherwise an empty string.
        /// </summary>
        public string more_img { get { if (this.Item.Contains("Allowances") || this.Item.Contains("Deductions")) { return "more_info.png"; } else { return ""; } } }
    }

    /// <summary>
    /// amount is a double, unlike the int money fields of the pay classes.
    /// </summary>
    public class SchoolPayPaymentModel
    {
        public string receipt_no { get; set; }
        public DateTime paymentDateAndTime { get; set; }
        public double amount { get; set; }
        public string sourceChannelTransDetail { get; set; }
        public string sourcePaymentChannel { get; set; }
        public string studentName { get; set; }
        public string studentRegistrationNumber { get; set; }
        public string studentPaymentCode { get; set; }
        public string transactionCompletionStatus { get; set; }
        public string CaptureStatus { get; set; }
    }
    /// <summary>
    /// displayOrder and titleVisibility are kept as strings, so any ordering or visibility test
    /// must parse them.
    /// </summary>
    public class SliderAdvertModel
    {
        public string bannerName { get; set; }
        public string bannerTitle { get; set; }
        public string bannerSubtitle { get; set; }
        public string displayOrder { get; set; }
        public string bannerUrl { get; set; }
        public string titleVisibility { get; set; }
        public string imagePath { get; set; }
    }

    public class StaffModel
    {
        public string Code { get; set; }
        public string emp_name { get; set; }
        public DateTime? birthdate { get; set; }
        /// <summary>
        /// A null birthdate gives "NA"; otherwise the value goes through ToString and
        /// DateTime.Parse in the current culture, then is formatted as a two-digit day, full month
        /// name, comma and four-digit year.
        /// </summary>
        public string dob { get { if (this.birthdate == null) { return "NA"; } else { return DateTime.Parse(this.birthdate.ToString()).ToString("dd MMMM, yyyy"); } } }
        public string gender { get; set; }
        public string phone { get; set; }
        public string e_mail { get; set; }
        public string nationality { get; set; }
        public string religion { get; set; }
        public string curr_qualif_level { get; set; }
        public string qualif { get; set; }
        public string accountNo { get; set; }
        public string BankName { get; set; }
        public string NSSFNo { get; set; }
        public string TIN { get; set; }
    }

    /// <summary>
    /// semester, status and id are ints here, while RegistrationCourseModel keeps its id as a
    /// string.
    /// </summary>
    class StudentCourseModel
    {
        public string reg_no { get; set; }
        public string course_id { get; set; }
        public int semester { get; set; }
        public string acad_year { get; set; }
        public int status { get; set; }
        public string course_name { get; set; }
        public string credit_units { get; set; }
        public int id { get; set; }
    }
    /// <summary>
    /// stud_birthdate is a non-nullable DateTime, unlike StaffModel's nullable birthdate, so it
    /// reads as DateTime.MinValue when never set.
    /// </summary>
    public class StudentModel
    {
        public string stud_entry_no { get; set; }
        public string stud_reg_no { get; set; }
        public string stud_name { get; set; }
        public string stud_sex { get; set; }
        public string stud_nationality { get; set; }
        public string stud_religion { get; set; }
        public string stud_sect { get; set; }
        public string stud_entry_method { get; set; }
        public string prog_id { get; set; }
        public string stud_sponsor { get; set; }
        public string sponsor_contact { get; set; }
        public string stud_entry_year { get; set; }
        public DateTime stud_birthdate { get; set; }
        public string stud_phone { get; set; }
        public string stud_parent { get; set; }
        public string stud_phy_address { get; set; }
        public string stud_email { get; set; }
        public string stud_session { get; set; }
        public string stud_hall { get; set; }
        public string stud_mar_stat { get; set; }
        public string photo { get; set; }
        public string stud_name_ar { get; set; }
        public string stud_homedist { get; set; }
        public string stud_intake { get; set; }
        public string stud_stream { get; set; }
        public string PROG_NAME { get; set; }
        public string SPEC_NAME { get; set; }
    }

    class StudentSearchModel
    {
        public string stud_reg_no { get; set; }
        public string stud_name { get; set; }
        public string progname { get; set; }
        public string gender { get; set; }
        public string stud_phone { get; set; }
        public string stud_email { get; set; }
        public string nationality { get; set; }
        public string comp_status { get; set; }
        public string grad_year { get; set; }
    }
    class TeachingClaimStringModel
    {
        public string acadyear { get; set; }
        public string claimString { get; set; }
    }
    class TimetableStringModel
    {
        public string TTString { get; set; }
        public string AcadYear { get; set; }
        public string Semester { get; set; }
    }
    class UserModel
    {
        public string user_no { get; set; }
        public string user_names { get; set; }
        public string user_phone { get; set; }
        public string user_email { get; set; }
        public string user_role { get; set; }
        public string user_photo { get; set; }
    }

    /// <summary>
    /// One complaint record; ComplaintantDetails combines the complainant's name and number for
    /// display.
    /// </summary>
    public class ComplaintTickets
    {        
        public int Id { get; set; }
        public string CompCategory { get; set; }
        public string ComplainantNo { get; set; }
        public string ComplainantName { get; set; }
        public DateTime DateCreated { get; set; }
        public string CompStatus { get; set; }
        public string EscalationStat { get; set; }
        public string CompText { get; set; }
        public string CompPriority { get; set; }
        public string CompSubject { get; set; }
        public string CompDept { get; set; }
        public string CompOfficerCode { get; set; }
        public string CompOfficerName { get; set; }
        /// <summary>
        /// Name, then two spaces, a hyphen and two spaces, then the number in brackets: "Ann" and
        /// "42" give "Ann  - [42]".
        /// </summary>
        public string ComplaintantDetails { get => ComplainantName + "  - ["+ComplainantNo+"]"; }
        public int CampusId { get; set; }
    }
    /// <summary>
    /// Ties a department and its staff member to an escalation officer; EscalationPeriod is a plain
    /// int whose unit is not fixed here.
    /// </summary>
    public class TicketManagers
    {
        public int Id { get; set; }
        public string DeptName { get; set; }
        public string StaffCode { get; set; }
        public string StaffName { get; set; }
        public string StaffTitle { get; set; }
        public int EscalationPeriod { get; set; }
        public string EscalationOfficerCode { get; set; }
        public string EscalationOfficerName { get; set; }
        public string EscalationOfficerTitle { get; set; }
        public int CampusId { get; set; }
    }
    /// <summary>
    /// DocSize is a double and CompId a plain int; nothing here checks that CompId matches any
    /// ComplaintTickets.Id.
    /// </summary>
    public class TicketDocuments
    {        
        public int Id { get; set; }
        public string DocName { get; set; }
        public DateTime DateAdded { get; set; }
        public double DocSize { get; set; }
        public int CompId { get; set; }
        public string DocLink { get; set; }
    }
    public class TicketProgress
    {
        public int Id { get; set; }
        public int CompId { get; set; }
        public string NoteText { get; set; }
        public string NewStatus { get; set; }
        public DateTime DateAdded { get; set; }
    }
    /// <summary>
    /// Pairs a success flag with a response text.
    /// </summary>
    public class Comments
    {
        public bool success { get; set; }
        public string mresponse { get; set; }
    }
    /// <summary>
    /// Stored ledger fields plus lowercase display properties. Most of these have empty setters, so
    /// assigned values are discarded and reads are always derived from the stored fields.
    /// </summary>
    public class Transactions
    {
        public int Id { get; set; }
        public DateTime TransDate { get; set; }
        public string Ref { get; set; }
        public string Particulars { get; set; }
        public int DrAmount  { get; set; }
        public int CrAmount { get; set; }
        public string RunningBal { get; set; }
        public int AccNo { get; set; }
        public string AccName { get; set; }
        public DateTime Sdate { get; set; }
        public DateTime Edate { get; set; }

        public int Voucherno { get; set; }
        public string TransCurrency { get; set; }
        /// <summary>
        /// A zero CrAmount shows DrAmount, and any other CrAmount shows CrAmount, so a row with
        /// both set shows only the credit: Dr 2500 and Cr 0 give "2,500", while Dr 2500 and Cr 300
        /// give "300".
        /// </summary>
        public string transaction_amount { get => CrAmount == 0 ? DrAmount.ToString("0,0") : CrAmount.ToString("0,0"); set { } }
        public string particulars { get => Particulars; set { } }
        /// <summary>
        /// Has no setter, unlike its neighbours, so it is read-only.
        /// </summary>
        public string voucherNo { get => Voucherno.ToString(); }
        public string formated_date {get=>TransDate.ToString("dd MMM, yyyy");set{ }}
        /// <summary>
        /// Uses the same zero test as transaction_amount, so "Billing" always goes with the debit
        /// amount and "Payment" with the credit amount.
        /// </summary>
        public string transactionType { get => CrAmount == 0 ? "Billing" : "Payment"; set { }}
        public string teller {get;set; }
        public string timeLog { get; set; }
        /// <summary>
        /// Returns RunningBal as given, with no number formatting.
        /// </summary>
        public string curr_balance { get => RunningBal; set { } }
        /// <summary>
        /// Uses the same test again: black text for billing rows and the hex colour "#0EAE8A" for
        /// payment rows.
        /// </summary>
        public string label_color { get => CrAmount == 0 ? "Black" : "#0EAE8A"; set { } }

    }
}
