// Stand-in for the university web server: exam cards, exam attendance and passouts.
// Exam-card verification: faculties, exam sittings (one per class SID of data/classes.json), students' exam cards
// (regid is the card's QR code) and the attendance invigilators upload, kept once per (SID, regno).
// Passouts: female students' leave requests, processed by staff whose user row has a passout_role (Warden, Security).
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Server;

public static class ExamsPassoutsApi
{
    static string S(JToken t) => (string)t;

    // The sittings joined with their classes, in the FacultyExamModel shape.
    static IEnumerable<JObject> Exams(Store s) =>
        from e in s.T("exam_sittings")
        join c in s.T("classes") on S(e["SID"]) equals S(c["SID"])
        let start = new DateTime(int.Parse(S(c["acad_year"])[..4]), 7, 1).AddDays((int)e["day"]) + TimeSpan.Parse(S(e["start"]))
        let present = s.T("exam_attendance").Count(a => S(a["SID"]) == S(e["SID"]))
        select new JObject
        {
            ["SID"] = e["SID"], ["fac_id"] = e["fac_id"], ["course_id"] = c["course_id"], ["course_name"] = c["course_name"],
            ["prog_id"] = c["prog_id"], ["abbrev"] = c["prog_id"], ["acad_year"] = c["acad_year"], ["sem"] = c["semester"],
            ["cyear"] = c["c_year"], ["study_system"] = c["study_system"], ["ExamDateTime"] = start.ToString("s"),
            ["StartTime"] = start.ToString("s"), ["EndTime"] = start.AddHours((int)e["hours"]).ToString("s"),
            ["roomNo"] = e["roomNo"], ["Invigilator"] = AccountApi.User(s, S(e["invig_code"]))?["names"],
            ["ExamFormat"] = e["ExamFormat"], ["ExamSession"] = c["session"], ["ExamIntake"] = c["intake"],
            ["invigStatus"] = present == 0 ? "ATTENDANCE NOT RECORDED" : $"{present} CANDIDATE(S) RECORDED"
        };

    static JObject Passout(Req r, JObject p, string roles)
    {
        var no = S(p["stud_reg_no"]);
        var o = (JObject)p.DeepClone();
        o["_id"] = p["id"];
        o["semester"] = int.Parse(S(p["semester"]));
        o["disp_stat"] = true;
        o["ExitPeriod"] = $"{(DateTime.Parse(S(p["ExpectedReturnDate"])) - DateTime.Parse(S(p["ExitDate"]))).Days} day(s)";
        o["stud_name"] = AccountApi.User(r.Store, no)?["names"];
        o["photolink"] = $"https://{r.Ctx.Request.Host}/photos/students/{no}_photo.jpg";
        o["usr_roles"] = roles;
        return o;
    }

    static bool Date(string s, out DateTime d) => DateTime.TryParseExact(s, "MM-dd-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out d);

    public static void Map()
    {
        // Element 0 is a placeholder: the page never lists the exams of the first faculty.
        Routes.On("DataFinder.aspx", "facultylist", r =>
            r.Store.T("faculties").Prepend(new JObject { ["noProgs"] = 0, ["fac_id"] = "0", ["fac_name"] = "-- Select Faculty --" }).ToList());
        Routes.On("DataFinder.aspx", "FacultyExams", r => Exams(r.Store).Where(e => S(e["fac_id"]) == r.Q("fax")
            && S(e["acad_year"]) == r.Q("acad") && S(e["sem"]) == r.Q("semester") && S(e["study_system"]) == r.Q("sys")).ToList());
        Routes.On("DataFinder.aspx", "ExamCardVerification", r =>
        {
            var faculty = S(r.Store.T("faculties").FirstOrDefault(f => S(f["fac_id"]) == r.Q("fax"))?["fac_name"]);
            var cards = (from c in r.Store.T("exam_cards")
                         let u = AccountApi.User(r.Store, S(c["stud_reg_no"]))
                         where S(u?["faculty"]) == faculty && S(c["academicyr"]) == r.Q("acad") && S(c["semester"]) == r.Q("semester")
                         select new JObject(c.Properties()) { ["stud_name"] = u["names"], ["prog"] = $"{u["prog_id"]} | {u["session"]}",
                             ["cyear"] = S(u["cyear"]), ["residence"] = u["hall"] }).ToList();
            return cards.Count > 0 ? cards : $"Error! No exam cards found for {faculty ?? "this faculty"} in {r.Q("acad")} semester {r.Q("semester")}.";
        });
        // The body is the app's comma-joined {"regno","scriptno"} objects; it is re-sent whole, so rows are kept per (SID, regno).
        Routes.On("DataFinder.aspx", "RecordExamAttendance", r =>
        {
            var exam = Exams(r.Store).FirstOrDefault(e => S(e["SID"]) == r.Q("SID"));
            if (exam == null) return "Error! Unknown exam.";
            var list = JArray.Parse("[" + r.Body + "]");
            if (list.Count == 0) return "Error! No attendance to upload.";
            var added = 0;
            foreach (var x in list)
            {
                var row = r.Store.T("exam_attendance").FirstOrDefault(a => S(a["SID"]) == r.Q("SID") && S(a["regno"]) == S(x["regno"]));
                if (row == null) { added++; row = r.Store.Add("exam_attendance", new JObject { ["SID"] = r.Q("SID"), ["regno"] = x["regno"] }); }
                foreach (var k in new[] { "acad", "sem", "room_no", "invig_code", "invig_name", "deviceid", "device_type", "prog" }) row[k] = r.Q(k);
                row["scriptno"] = x["scriptno"];
                row["time"] = DateTime.Now.ToString("s");
            }
            var total = r.Store.T("exam_attendance").Count(a => S(a["SID"]) == r.Q("SID"));
            return $"Success! {added} new attendance record(s); {total} candidate(s) recorded for {exam["course_id"]}.";
        });

        Routes.On("DataFinder.aspx", "studentpassouts", r => r.Store.T("passouts").Where(p => S(p["stud_reg_no"]) == r.Q("regno")
            && S(p["acadyear"]) == r.Q("acad") && S(p["semester"]) == r.Q("sem")).Select(p => Passout(r, p, "Student")).ToList());
        Routes.On("DataFinder.aspx", "NewPassout", r =>
        {
            if (S(AccountApi.User(r.Store, r.Q("regno"))?["role"]) != "Student") return "Error! Unknown student.";
            if (!Date(r.Q("exit_date"), out var exit) || !Date(r.Q("return_date"), out var back)) return "Error! Give the exit and return dates.";
            if (back < exit) return "Error! The return date cannot come before the exit date.";
            if (string.IsNullOrWhiteSpace(r.Q("reason"))) return "Error! Give the reason for the passout.";
            var p = r.Store.Add("passouts", new JObject
            {
                ["stud_reg_no"] = r.Q("regno"), ["acadyear"] = r.Q("acad"), ["semester"] = r.Q("sem"), ["PassoutStatus"] = "PENDING",
                ["ExitDate"] = exit.ToString("s"), ["ExpectedReturnDate"] = back.ToString("s"), ["ReturnDate"] = "",
                ["reason"] = r.Q("reason"), ["PassoutComments"] = ""
            });
            return $"Success! Passout No {p["id"]} has been sent for approval.";
        });
        Routes.On("DataFinder.aspx", "periodicpassouts", r =>
        {
            var role = S(AccountApi.User(r.Store, r.Q("usercode"))?["passout_role"]);
            return r.Store.T("passouts").Where(p => role != null && S(p["acadyear"]) == r.Q("acad") && S(p["semester"]) == r.Q("sem")
                && S(p["PassoutStatus"]) == r.Q("stat")).Select(p => Passout(r, p, role)).ToList();
        });
        // Wardens decide (PENDING, APPROVED, REJECTED, with comments); security checks an approved student out and back in.
        Routes.On("DataFinder.aspx", "ProcessPassout", r =>
        {
            var role = S(AccountApi.User(r.Store, r.Q("usr"))?["passout_role"]);
            var p = r.Store.T("passouts").FirstOrDefault(x => S(x["id"]) == r.Q("pno"));
            if (p == null) return "Error! Passout not found.";
            string from = S(p["PassoutStatus"]), to = r.Q("newstat");
            string[] decided = { "PENDING", "APPROVED", "REJECTED" };
            var ok = role == "Security" ? (from, to) is ("APPROVED", "EXITED") or ("EXITED", "RETURNED")
                : role == "Warden" && decided.Contains(from) && decided.Contains(to);
            if (!ok) return $"Error! You cannot change a {from} passout to {to}.";
            if (role == "Warden") p["PassoutComments"] = r.Q("comments");
            if (to == "RETURNED")
            {
                p["ReturnDate"] = DateTime.Now.ToString("dd MMM yyyy HH:mm");
                if (DateTime.Today > DateTime.Parse(S(p["ExpectedReturnDate"]), CultureInfo.InvariantCulture)) to = "RETURNED LATE";
            }
            p["PassoutStatus"] = to;
            return $"Success! Passout No {p["id"]} is now {to}.";
        });
        Routes.On("DataFinder.aspx", "DeletePassout", r =>
            r.Store.T("passouts").RemoveAll(p => S(p["id"]) == r.Q("_id")) > 0 ? "Passout Deleted Successfully." : "Error! Passout not found.");
    }
}
