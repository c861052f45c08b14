// Stand-in for the university web server: a class's coursework tasks and tests (cid = the class SID), their
// attachments and the students' submissions (spec api_elearning_core.md §5 #10-#28). Tables: coursework {id, class_id,
// task_text, date_created, deadline} and tests (+ start_time, end_time), both taking ids from Store.NextId, so a cwid
// names exactly one of them; attachments {id, cid (= that id), docname, doc_comments}; submissions {id, cid, stud_reg_no,
// stud_name, doc_name, date_submitted, doc_comments, mark_comments, score}. Files live in folder "coursework", served
// at GetCourseWorkLink. Dates are ISO text.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Server;

public static class CourseworkApi
{
    const string Folder = "coursework";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static string Iso(DateTime d) => d.ToString("s");
    static JObject Row(Req r, string table, string id) => r.Store.T(table).FirstOrDefault(x => (string)x["id"] == id);
    static List<JObject> Where(Req r, string table, string key, string value) => r.Store.T(table).Where(x => (string)x[key] == value).ToList();

    public static void Map()
    {
        Routes.On("staff_api.aspx", "CourseWork", r => Where(r, "coursework", "class_id", r.Q("cid")));
        Routes.On("staff_api.aspx", "NewCourseWork", SaveCourseWork);
        Routes.On("staff_api.aspx", "EditCourseWork", SaveCourseWork);
        Routes.On("staff_api.aspx", "DeleteCourseWork", r => Delete(r, "coursework", "Task"));

        // Staff see a test Open or Locked; a student (stud_api, username given) also sees Submitted.
        Handler tests = r => Where(r, "tests", "class_id", r.Q("cid")).Select(t =>
        {
            var c = (JObject)t.DeepClone();
            c["uploadStatus"] = DateTime.Parse((string)t["end_time"], Inv) < DateTime.Now ? "Locked"
                : Where(r, "submissions", "cid", (string)t["id"]).Any(s => (string)s["stud_reg_no"] == r.Q("username")) ? "Submitted" : "Open";
            return c;
        }).ToList();
        Routes.On("staff_api.aspx", "TestList", tests);
        Routes.On("stud_api.aspx", "TestList", tests);
        Routes.On("staff_api.aspx", "NewTest", SaveTest);
        Routes.On("staff_api.aspx", "EditTest", SaveTest);
        Routes.On("staff_api.aspx", "DeleteTest", r => Delete(r, "tests", "Test"));

        Handler attachments = r => Where(r, "attachments", "cid", r.Q("id"));
        Routes.On("staff_api.aspx", "CWAttachments", attachments);
        Routes.On("staff_api.aspx", "TestAttachments", attachments);
        ElearningApi.Uploads["TestAttachment"] = r =>
        {
            r.Store.Add("attachments", new JObject { ["cid"] = int.Parse(r.Q("id")), ["docname"] = Save(r), ["doc_comments"] = r.Q("comments") });
            return "Attachment Uploaded Successfully.";
        };

        ElearningApi.Uploads["CourseWork"] = Submit;
        ElearningApi.Uploads["TestSubmission"] = Submit;
        Handler all = r => Where(r, "submissions", "cid", r.Q("id"));
        Handler mine = r => Where(r, "submissions", "cid", r.Q("id")).Where(s => (string)s["stud_reg_no"] == r.Q("username")).ToList();
        Routes.On("staff_api.aspx", "CourseWorkSubmissions", all);
        Routes.On("staff_api.aspx", "TestSubmissions", all);
        Routes.On("stud_api.aspx", "StudCWSubmissions", mine);
        Routes.On("stud_api.aspx", "StudTestSubmissions", mine);
        Routes.On("stud_api.aspx", "DeleteCW", DeleteSubmission);
        Routes.On("stud_api.aspx", "DeleteTest", DeleteSubmission);
        Routes.On("staff_api.aspx", "MarkTest", r =>
        {
            var s = Row(r, "submissions", r.Q("cid"));
            if (s == null) return "Error! The submission was not found.";
            if (!double.TryParse(r.Q("score"), NumberStyles.Float, Inv, out var score)) return "Error! The score must be a number.";
            s["score"] = score;
            s["mark_comments"] = r.Q("comments");
            return "Scores Submitted Successfully.";
        });
    }

    // deadline MM-dd-yyyy, as for tests.
    static object SaveCourseWork(Req r)
    {
        var deadline = DateTime.Parse(r.Q("deadline"), Inv);
        var w = r.Op == "EditCourseWork" ? Row(r, "coursework", r.Q("id"))
            : r.Store.Add("coursework", new JObject { ["class_id"] = r.Q("cid"), ["date_created"] = Iso(DateTime.Now) });
        if (w == null) return "Error! The coursework task was not found.";
        w["task_text"] = r.Q("question");
        w["deadline"] = Iso(deadline);
        return "Coursework Task Saved Successfully.";
    }

    // deadline MM-dd-yyyy; start_time "09:30" (morning); end_time "17:30", except 07:30 PM, which comes as "07:30".
    static object SaveTest(Req r)
    {
        var day = DateTime.ParseExact(r.Q("deadline"), "MM-dd-yyyy", Inv);
        var start = day + TimeSpan.Parse(r.Q("start_time"), Inv);
        var end = day + TimeSpan.Parse(r.Q("end_time"), Inv);
        if (end <= start) end = end.AddHours(12);
        var t = r.Op == "EditTest" ? Row(r, "tests", r.Q("id"))
            : r.Store.Add("tests", new JObject { ["class_id"] = r.Q("cid"), ["date_created"] = Iso(DateTime.Now) });
        if (t == null) return "Error! The test was not found.";
        t["task_text"] = r.Q("question");
        t["deadline"] = Iso(day);
        t["start_time"] = Iso(start);
        t["end_time"] = Iso(end);
        return "Test Saved Successfully.";
    }

    // Removes a task or test (cwid) with its attachments, submissions and their files.
    static object Delete(Req r, string table, string what)
    {
        var row = Row(r, table, r.Q("cwid"));
        if (row == null) return $"Error! The {what.ToLower()} was not found.";
        r.Store.T(table).Remove(row);
        foreach (var t in new[] { "attachments", "submissions" })
            foreach (var x in Where(r, t, "cid", (string)row["id"]))
            {
                r.Store.T(t).Remove(x);
                r.Store.DeleteFile(Folder, (string)(x["docname"] ?? x["doc_name"]));
            }
        return $"{what} Deleted Successfully.";
    }

    static string Save(Req r)
    {
        using var m = new MemoryStream();
        r.File.CopyTo(m);
        return r.Store.SaveFile(Folder, r.File.FileName, m.ToArray());
    }

    // A student's answer (type CourseWork or TestSubmission) to task or test `id`.
    static object Submit(Req r)
    {
        var u = AccountApi.User(r.Store, r.Q("username"));
        if (u == null) return "Error! Unknown student.";
        r.Store.Add("submissions", new JObject
        {
            ["cid"] = int.Parse(r.Q("id")), ["stud_reg_no"] = u["user_no"], ["stud_name"] = u["names"], ["doc_name"] = Save(r),
            ["date_submitted"] = Iso(DateTime.Now), ["doc_comments"] = r.Q("comments"), ["mark_comments"] = null, ["score"] = null
        });
        return "Submitted Successfully.";
    }

    // id: the submission; its own stored file is removed (the fname sent is that same name).
    static object DeleteSubmission(Req r)
    {
        var s = Row(r, "submissions", r.Q("id"));
        if (s == null) return "Error! The submission was not found.";
        r.Store.T("submissions").Remove(s);
        r.Store.DeleteFile(Folder, (string)s["doc_name"]);
        return "Submission Deleted Successfully.";
    }
}
