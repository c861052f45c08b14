// Stand-in for the university web server: the e-learning area's operations (classes, homes, course content).
// Classes and enrolments: data/classes.json; course content: table "content" (files under /content/);
// general announcements: table "general_announcements" (data/elearning.json).
using System.Net;
using Newtonsoft.Json.Linq;

namespace Server;

public static class ElearningApi
{
    // ContentUpload.aspx takes every upload of the e-learning pages; its query's "type" picks the handler
    // (course content here; coursework and test files in CourseworkApi).
    public static readonly Dictionary<string, Handler> Uploads = new(StringComparer.OrdinalIgnoreCase);

    static readonly string[] ClassFields = { "SID", "staff_code", "staff_name", "prog_name", "acad_year", "semester", "course_id",
        "course_name", "hours", "study_system", "c_year", "stream", "intake" };

    static IEnumerable<JObject> Classes(Req r, string acad, string sem) =>
        r.Store.T("classes").Where(c => (string)c["acad_year"] == acad && (string)c["semester"] == sem);

    static JObject Allocation(JObject c) => new JObject(ClassFields.Select(f => new JProperty(f, c[f])));

    // A class as a CourseAllocationModel (mycourses, mycontentcourses).
    static JObject Course(JObject c) => new JObject
    {
        ["course_id"] = c["course_id"], ["course_name"] = c["course_name"], ["progname"] = c["prog_name"], ["prog_id"] = c["prog_id"],
        ["cyear"] = (int)c["c_year"], ["sem"] = (int)c["semester"], ["acad_year"] = c["acad_year"], ["lecturerID"] = c["staff_code"],
        ["empname"] = c["staff_name"], ["lect_session"] = c["session"], ["CreditUnits"] = c["credit_units"]
    };

    static object AddContent(Req r)
    {
        var type = r.Q("type");
        var link = r.Q("videolink");
        string name;
        if (type.Contains("Youtube"))
        {
            if (string.IsNullOrWhiteSpace(link)) return "Error! No video link given.";
            name = link.Trim();
        }
        else
        {
            if (r.File == null) return "Error! No file received.";
            using var ms = new MemoryStream();
            r.File.CopyTo(ms);
            name = r.Store.SaveFile("content", r.File.FileName, ms.ToArray());
        }
        r.Store.Add("content", new JObject
        {
            ["type"] = type, ["uploaddate"] = DateTime.Now.ToString("s"), ["staffid"] = r.Q("username"), ["course_id"] = r.Q("courseID"),
            ["acadyear"] = r.Q("acad"), ["file_name"] = name, ["descs"] = r.Q("title")
        });
        return "Content Uploaded Successfully.";
    }

    // The enrolments that stand: a Pending one (awaiting the lecturer) is listed only by the class list's "Pending" filter.
    public static IEnumerable<JObject> Enrolments(Store s) => s.T("enrolments").Where(e => ((string)e["status"] ?? "Enrolled") == "Enrolled");

    public static void Map()
    {
        Routes.On("ContentUpload.aspx", null, r =>
            Uploads.TryGetValue(r.Q("type") ?? "", out var h) ? h(r) : "Error! Unknown upload type.");
        foreach (var t in new[] { "Document", "Youtube Video", "Video|Audio File" }) Uploads[t] = AddContent;

        Routes.On("stud_api.aspx", "DigitalClasses", r =>
        {
            var mine = Enrolments(r.Store).Where(e => (string)e["stud_reg_no"] == r.Q("username")).Select(e => (string)e["SID"]).ToHashSet();
            return Classes(r, r.Q("acad"), r.Q("sem")).Where(c => mine.Contains((string)c["SID"])).Select(Allocation).ToList();
        });
        Routes.On("staff_api.aspx", "StaffAllocations", r => Classes(r, r.Q("acad"), r.Q("sem"))
            .Where(c => (string)c["staff_code"] == r.Q("username") && (string)c["study_system"] == r.Q("stud_system")).Select(Allocation).ToList());
        Routes.On("staff_api.aspx", "ClassSummary", r =>
        {
            var c = Classes(r, r.Q("acad"), r.Q("sem")).FirstOrDefault(c => (string)c["SID"] == r.Q("cid"));
            if (c == null) return new JArray();
            int Count(string table, Func<JObject, bool> f) => r.Store.T(table).Count(f);
            return new[]
            {
                Tile("Students", Enrolments(r.Store).Count(e => (string)e["SID"] == r.Q("cid")), "enrolled"),
                Tile("Period", c["acad_year"], c["study_system"] + " " + c["semester"]),
                Tile("Coursework", Count("coursework", w => (string)w["class_id"] == r.Q("cid")), "tasks set"),
                Tile("Content", Count("content", x => (string)x["course_id"] == (string)c["course_id"] && (string)x["acadyear"] == r.Q("acad")), "items uploaded"),
                Tile("Chats", Count("chats", m => (string)m["partner_id"] == r.Q("cid")), "class messages")
            };
        });
        Routes.On("DataFinder.aspx", "mycourses", r => Classes(r, r.Q("acad"), r.Q("sem"))
            .Where(c => (string)c["staff_code"] == r.Q("empcode") && (string)c["course_id"] == r.Q("csid")).Select(Course).ToList());
        Routes.On("DataFinder.aspx", "mycontentcourses", r => Classes(r, r.Q("acad"), r.Q("sem"))
            .Where(c => (string)c["staff_code"] == r.Q("empcode")).Select(Course).ToList());

        // Listed by course and year for the lecturer and the students alike.
        Routes.On("staff_api.aspx", "CourseContent", r =>
            r.Store.T("content").Where(x => (string)x["course_id"] == r.Q("csid") && (string)x["acadyear"] == r.Q("acad")).ToList());
        Routes.On("DeleteContent.aspx", null, r =>
        {
            var row = r.Store.T("content").FirstOrDefault(x => (string)x["id"] == r.Q("fid"));
            if (row == null) return "Error! Content not found.";
            r.Store.T("content").Remove(row);
            if (!((string)row["type"]).Contains("Youtube")) r.Store.DeleteFile("content", (string)row["file_name"]);
            return "Content Deleted Successfully.";
        });

        // The announcements page WebsiteViewer shows: those for everyone and those for the role, newest first.
        Routes.On("MobileAnnouncements.aspx", null, r =>
        {
            var role = r.Q("role");
            var items = r.Store.T("general_announcements").Where(a => (string)a["audience"] == "All" || (string)a["audience"] == role)
                .OrderByDescending(a => (string)a["date"])
                .Select(a => $"<h3>{WebUtility.HtmlEncode((string)a["title"])}</h3><p><i>{a["date"]}</i></p><p>{WebUtility.HtmlEncode((string)a["message"])}</p>");
            return Results.Content($"<html><body><h2>Announcements</h2>{string.Concat(items)}</body></html>", "text/html");
        });
    }

    static JObject Tile(string name, object fact1, string fact2) =>
        new JObject { ["ItemName"] = name, ["data_fact_1"] = fact1.ToString(), ["data_fact_2"] = fact2 };
}
