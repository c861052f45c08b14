// Stand-in for the university web server: the Academics area's operations: exam and test
// timetables, semester and course-unit registration, class marks and the results computed from them.
// Tables (data/academics.json): curriculum (courses of a programme's year and semester), semester_registrations,
// course_registrations (typ Regular|Retake), class_marks (one row a student and class: cw[5], q[10]; its id is both
// cwid and exid), mark_schemes (maxima; course_id "*" is the default), exam_timetables (kind Exam|Test).
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Server;

public static class AcademicsApi
{
    const string DF = "DataFinder.aspx";

    static bool Eq(JToken a, string b) => string.Equals((string)a, b?.Trim(), StringComparison.OrdinalIgnoreCase);
    static string Inv(FormattableString s) => s.ToString(CultureInfo.InvariantCulture);

    // The student's course units of a period (acad, sem and regno from the query).
    static IEnumerable<JObject> Units(Req r, string typ = null) => r.Store.T("course_registrations").Where(c =>
        Eq(c["stud_reg_no"], r.Q("regno") ?? r.Q("code")) && Eq(c["acad"], r.Q("acad")) && Eq(c["sem"], r.Q("sem")) && (typ == null || Eq(c["typ"], typ)));

    static JObject Unit(JObject c) => new JObject(c) { ["coursename"] = c["course_name"], ["stat"] = "Registered" };

    static JObject Period(Req r) => r.Store.T("semester_registrations").FirstOrDefault(g =>
        Eq(g["stud_reg_no"], r.Q("regno")) && Eq(g["AcademicYr"], r.Q("acad")) && Eq(g["Sem"], r.Q("sem")));

    static double Sum(JToken marks) => marks.Sum(x => (double)x);
    static double Total(JObject m) => Sum(m["cw"]) + Sum(m["q"]);
    static string Grade(double t) => t >= 80 ? "A" : t >= 75 ? "B+" : t >= 70 ? "B" : t >= 65 ? "C+" : t >= 60 ? "C" : t >= 55 ? "D+" : t >= 50 ? "D" : "F";
    static JObject Scheme(Store s, string course) =>
        s.T("mark_schemes").FirstOrDefault(x => Eq(x["course_id"], course)) ?? s.T("mark_schemes").First(x => Eq(x["course_id"], "*"));

    // Course units the student may register for the period: the programme's courses of the period's year
    // (Regular), or the courses failed in earlier periods and not passed since (Retake); less those registered.
    static IEnumerable<JObject> Available(Req r, string typ)
    {
        var taken = Units(r).Select(c => (string)c["course_id"]).ToList();
        var u = AccountApi.User(r.Store, r.Q("regno"));
        var courses = typ == "Regular"
            ? r.Store.T("curriculum").Where(c => Eq(c["prog_id"], (string)u?["prog_id"]) && Eq(c["sem"], r.Q("sem"))
                && Eq(c["cyear"], (string)(Period(r)?["cyear"] ?? u?["cyear"])))
            : r.Store.T("class_marks").Where(m => Eq(m["stud_reg_no"], r.Q("regno")) && (bool?)m["ex_saved"] == true
                    && string.CompareOrdinal((string)m["acad"] + m["sem"], r.Q("acad") + r.Q("sem")) < 0)
                .GroupBy(m => (string)m["course_id"]).Where(g => g.Max(Total) < 50).Select(g => g.Last());
        return courses.Where(c => !taken.Contains((string)c["course_id"])).Select(c => new JObject
            { ["course_id"] = c["course_id"], ["course_name"] = c["course_name"], ["credit_units"] = c["credit_units"] });
    }

    static object Register(Req r, string typ)
    {
        var c = Available(r, typ).FirstOrDefault(c => Eq(c["course_id"], r.Q("courseID")));
        if (c == null) return "Error! This course unit is not open to you for registration.";
        c["stud_reg_no"] = r.Q("regno"); c["acad"] = r.Q("acad"); c["sem"] = r.Q("sem"); c["typ"] = typ;
        r.Store.Add("course_registrations", c);
        return $"{c["course_id"]} {c["course_name"]} Registered Successfully";
    }

    static object Remove(Req r, JObject c)
    {
        if (c == null) return "Error! Course unit not found.";
        r.Store.T("course_registrations").Remove(c);
        return $"{c["course_id"]} {c["course_name"]} Removed Successfully";
    }

    static object Timetable(Req r, string kind)
    {
        var code = r.Q("code");
        var student = (string)AccountApi.User(r.Store, code)?["role"] == "Student";
        var units = Units(r).ToList();
        var y = int.Parse(r.Q("acad")[..4]);
        var start = r.Q("sem") == "1" ? new DateTime(y, 8, 1) : r.Q("sem") == "2" ? new DateTime(y + 1, 1, 10) : new DateTime(y + 1, 6, 1);
        return r.Store.T("exam_timetables").Where(t => Eq(t["kind"], kind) && Eq(t["acad"], r.Q("acad")) && Eq(t["sem"], r.Q("sem"))
                && Eq(t["system"], r.Q("system")) && (student ? units.Any(c => Eq(c["course_id"], (string)t["course_id"])) : Eq(t["invigilator"], code)))
            .Select(t => new JObject
            {
                ["course_id"] = t["course_id"], ["course_name"] = t["course_name"], ["roomNo"] = t["roomNo"], ["examClass"] = t["examClass"],
                ["exam_date"] = start.AddDays((int)t["day"]).ToString("ddd dd-MMM-yyyy", CultureInfo.InvariantCulture), ["exam_time"] = t["time"],
                ["invigilator"] = "INVIGILATOR: " + AccountApi.User(r.Store, (string)t["invigilator"])?["names"],
                ["invigStatus"] = student ? ((string)units.First(c => Eq(c["course_id"], (string)t["course_id"]))["typ"]).ToUpper() : "INVIGILATING",
                ["acad"] = r.Q("acad"), ["sems"] = r.Q("sem")
            }).ToList();
    }

    // The marks rows of the class the query names, one per enrolled student (made at zero on first listing).
    static IEnumerable<(JObject m, JObject u)> ClassMarks(Req r)
    {
        var classes = r.Store.T("classes").Where(c => Eq(c["staff_code"], r.Q("empcode")) && Eq(c["course_id"], r.Q("csid"))
            && Eq(c["acad_year"], r.Q("acad")) && Eq(c["semester"], r.Q("sem")) && Eq(c["c_year"], r.Q("cyear"))
            && Eq(c["prog_id"], r.Q("prog")) && Eq(c["session"], r.Q("sess"))).ToList();
        foreach (var c in classes)
            foreach (var e in ElearningApi.Enrolments(r.Store).Where(e => Eq(e["SID"], (string)c["SID"])).ToList())
            {
                var no = (string)e["stud_reg_no"];
                var m = r.Store.T("class_marks").FirstOrDefault(m => Eq(m["SID"], (string)c["SID"]) && Eq(m["stud_reg_no"], no))
                    ?? r.Store.Add("class_marks", new JObject
                    {
                        ["SID"] = c["SID"], ["stud_reg_no"] = no, ["acad"] = c["acad_year"], ["sem"] = c["semester"], ["course_id"] = c["course_id"],
                        ["course_name"] = c["course_name"], ["credit_units"] = c["credit_units"],
                        ["typ"] = r.Store.T("course_registrations").Any(x => Eq(x["stud_reg_no"], no) && Eq(x["acad"], (string)c["acad_year"])
                            && Eq(x["sem"], (string)c["semester"]) && Eq(x["course_id"], (string)c["course_id"]) && Eq(x["typ"], "Retake")) ? "Retake" : "Regular",
                        ["cw"] = new JArray(0, 0, 0, 0, 0), ["q"] = new JArray(Enumerable.Repeat(0, 10))
                    });
                yield return (m, AccountApi.User(r.Store, no));
            }
    }

    static JObject Flat(JObject o, string prefix, JToken values)
    {
        for (var i = 0; i < values.Count(); i++) o[prefix + (i + 1)] = values[i];
        return o;
    }

    static JArray Marks(Req r, string prefix, int n) =>
        new(Enumerable.Range(1, n).Select(i => double.Parse(r.Q(prefix + i), CultureInfo.InvariantCulture)));

    public static void Map()
    {
        Routes.On(DF, "personalexamtimetable", r => Timetable(r, "Exam"));
        Routes.On(DF, "personalteststimetable", r => Timetable(r, "Test"));

        Routes.On(DF, "reghistory", r => r.Store.T("semester_registrations").Where(g => Eq(g["stud_reg_no"], r.Q("regno")))
            .OrderByDescending(g => (string)g["AcademicYr"] + g["Sem"])
            .Select(g => new JObject(g) { ["sem_label"] = "SEMESTER " + g["Sem"], ["disp_stat"] = true }).ToList());
        Routes.On(DF, "studcourses", r => Units(r, "Regular").Select(Unit).ToList());
        Routes.On(DF, "studretakes", r => Units(r, "Retake").Select(Unit).ToList());
        Routes.On(DF, "regcourses", r => Available(r, "Regular").ToList());
        Routes.On(DF, "retakecourses", r => Available(r, "Retake").ToList());
        Routes.On(DF, "regularregister", r => Register(r, "Regular"));
        Routes.On(DF, "retakeregister", r => Register(r, "Retake"));
        Routes.On(DF, "deleteregcourse", r => Remove(r, r.Store.T("course_registrations").FirstOrDefault(c => Eq(c["id"], r.Q("_id")))));
        Routes.On(DF, "deleteretakecourse", r => Remove(r, Units(r, "Retake").FirstOrDefault(c => Eq(c["course_id"], r.Q("csid")))));
        Routes.On(DF, "facultyregistration", r =>
        {
            var g = Period(r) ?? r.Store.Add("semester_registrations", new JObject
            {
                ["stud_reg_no"] = r.Q("regno"), ["AcademicYr"] = r.Q("acad"), ["Sem"] = r.Q("sem"), ["cyear"] = r.Q("cyear"),
                ["WardenRegStatus"] = "PENDING", ["Clearance"] = "NOT CLEARED"
            });
            g["stat_name"] = "REGISTERED";
            return $"Faculty Registration Successful: {r.Q("acad")} Semester {r.Q("sem")} Registered with {Units(r).Count()} course unit(s).";
        });

        Routes.On(DF, "classcourseworkresults", r => ClassMarks(r).Select(x => Flat(Flat(new JObject
        {
            ["cwid"] = x.m["id"], ["stud_reg_no"] = x.m["stud_reg_no"], ["stud_name"] = x.u?["names"]
        }, "cw", x.m["cw"]), "cw_max_", Scheme(r.Store, (string)x.m["course_id"])["cw_max"])).ToList());
        Routes.On(DF, "classexamresults", r => ClassMarks(r).Select(x => Flat(Flat(new JObject
        {
            ["exid"] = x.m["id"], ["stud_reg_no"] = x.m["stud_reg_no"], ["stud_name"] = x.u?["names"], ["examstat"] = x.m["typ"]
        }, "q", x.m["q"]), "max_", Scheme(r.Store, (string)x.m["course_id"])["max"])).ToList());
        Routes.On(DF, "MobileUpdateCourseWork", r =>
        {
            var m = r.Store.T("class_marks").FirstOrDefault(m => Eq(m["id"], r.Q("cwid")));
            if (m == null) return "Error! Coursework record not found.";
            m["cw"] = Marks(r, "cw", 5);
            m["cw_saved"] = true;
            return Inv($"Coursework marks of {m["stud_reg_no"]} saved. Total: {Sum(m["cw"])}");
        });
        Routes.On(DF, "MobileUpdateExamMarks", r =>
        {
            var m = r.Store.T("class_marks").FirstOrDefault(m => Eq(m["id"], r.Q("exid")) && Eq(m["stud_reg_no"], r.Q("regno")));
            if (m == null) return "Error! Exam record not found.";
            m["q"] = Marks(r, "q", 10);
            m["typ"] = r.Q("typ");
            m["ex_saved"] = true;
            return Inv($"{m["typ"]} exam marks of {m["stud_reg_no"]} saved. Total: {Sum(m["q"])}");
        });
        Routes.On(DF, "studentresults", r => Results(r, "ex_saved", m =>
        {
            var s = Scheme(r.Store, (string)m["course_id"]);
            return Inv($"CW {Sum(m["cw"])}/{Sum(s["cw_max"])}  EXAM {Sum(m["q"])}/{Sum(s["max"])}  TOTAL {Total(m)}  GRADE {Grade(Total(m))}");
        }));
        Routes.On(DF, "studentcourseworkresults", r => Results(r, "cw_saved", m =>
            Inv($"ASSMT: {m["cw"][0]} | {m["cw"][1]} | {m["cw"][2]}   TESTS: {m["cw"][3]} | {m["cw"][4]}   TOTAL: {Sum(m["cw"])}/{Sum(Scheme(r.Store, (string)m["course_id"])["cw_max"])}")));
    }

    // One line a course of the student whose marks (coursework or exam) a lecturer has saved, latest period first.
    static object Results(Req r, string saved, Func<JObject, string> marks) => r.Store.T("class_marks")
        .Where(m => Eq(m["stud_reg_no"], r.Q("regno")) && (bool?)m[saved] == true)
        .OrderByDescending(m => (string)m["acad"] + m["sem"])
        .Select(m => new JObject { ["resultString"] = $"{m["acad"]} SEMESTER {m["sem"]}: {m["course_id"]} {m["course_name"]} ({((string)m["typ"]).ToUpper()})\n{marks(m)}" })
        .ToList();
}
