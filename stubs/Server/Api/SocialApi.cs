// Stand-in for the university web server: the e-learning social area (class discussions, announcements, chats, live
// lectures, e-resources, the digital library, class lists and lecturer evaluation).
// Tables (data/social.json): discussions, discussion_comments, announcements (TargetCategory = class SID), chats (one
// message each: user_id sends to partner_id in class class_id; partner_id = class_id is the class chatroom), live_lectures,
// lecture_attendance, eresources, library_resources (files at digitallib/mobile/content/), library_loans,
// eval_questions, eval_scores, evaluations. Classes and enrolments come from data/classes.json.
using Newtonsoft.Json.Linq;

namespace Server;

public static class SocialApi
{
    static string Now => DateTime.Now.ToString("s");
    static bool Is(JToken t, string field, string value) => (string)t[field] == value;
    static JObject ById(Store s, string table, string id) => s.T(table).FirstOrDefault(x => Is(x, "id", id));
    static JObject Class(Store s, string sid) => s.T("classes").FirstOrDefault(c => Is(c, "SID", sid));

    // The classes student `reg` is enrolled in.
    static IEnumerable<JObject> Enrolled(Store s, string reg) =>
        ElearningApi.Enrolments(s).Where(e => Is(e, "stud_reg_no", reg)).Select(e => Class(s, (string)e["SID"])).Where(c => c != null);

    // The row of `table` whose `keys` hold the request's values of the same names; added if missing.
    static JObject Upsert(Req r, string table, params string[] keys)
    {
        var row = r.Store.T(table).FirstOrDefault(x => keys.All(k => Is(x, k, r.Q(k))));
        if (row != null) return row;
        row = new JObject();
        foreach (var k in keys) row[k] = r.Q(k);
        return r.Store.Add(table, row);
    }

    public static void Map()
    {
        // ---- discussions
        Routes.On("staff_api.aspx", "ClassDiscussions", r => r.Store.T("discussions").Where(d => Is(d, "class_id", r.Q("cid"))).ToList());
        Routes.On("staff_api.aspx", "DiscussionEditor", r =>
        {
            if (r.Q("id") == "0")
            {
                r.Store.Add("discussions", new JObject { ["class_id"] = r.Q("cid"), ["topic"] = r.Q("text"), ["date_posted"] = Now, ["discussion_status"] = "Open" });
                return "Topic Added";
            }
            var d = ById(r.Store, "discussions", r.Q("id"));
            if (d == null) return "Error! Topic not found.";
            d["topic"] = r.Q("text");
            return "Topic Updated";
        });
        Routes.On("staff_api.aspx", "DeleteDiscussion", r =>
        {
            r.Store.T("discussion_comments").RemoveAll(c => Is(c, "topicID", r.Q("id")));
            return r.Store.T("discussions").RemoveAll(d => Is(d, "id", r.Q("id"))) > 0 ? "Topic Deleted" : "Error! Topic not found.";
        });
        // Posts the comment when one is given, then lists the topic's comments.
        Routes.On("staff_api.aspx", "DiscussionComments", r =>
        {
            if (!string.IsNullOrEmpty(r.Q("comments")))
                r.Store.Add("discussion_comments", new JObject
                {
                    ["topicID"] = r.Q("id"), ["posted_by"] = r.Q("postedby"), ["user_id"] = r.Q("username"),
                    ["user_status"] = r.Q("role"), ["post_comments"] = r.Q("comments"), ["time_posted"] = Now
                });
            return r.Store.T("discussion_comments").Where(c => Is(c, "topicID", r.Q("id"))).ToList();
        });

        // ---- class announcements (the class id comes as "role")
        Routes.On("DataFinder.aspx", "announcements", r => r.Store.T("announcements").Where(a => Is(a, "TargetCategory", r.Q("role"))).ToList());
        Handler save = r =>
        {
            var a = r.Op == "NewAnnouncement" ? r.Store.Add("announcements", new JObject()) : ById(r.Store, "announcements", r.Q("id"));
            if (a == null) return "Error! Announcement not found.";
            a["title"] = r.Q("ann_title"); a["text"] = r.Q("ann_text"); a["author"] = r.Q("author"); a["authorid"] = r.Q("username");
            a["dat"] = Now; a["archive_stat"] = r.Q("stat") == "1" ? 1 : 0; a["TargetCategory"] = r.Q("cid");
            return r.Op == "NewAnnouncement" ? "Announcement Posted" : "Announcement Updated";
        };
        Routes.On("staff_api.aspx", "NewAnnouncement", save);
        Routes.On("staff_api.aspx", "EditAnnouncement", save);
        Routes.On("staff_api.aspx", "DeleteAnnouncement", r =>
            r.Store.T("announcements").RemoveAll(a => Is(a, "id", r.Q("id"))) > 0 ? "Announcement Deleted" : "Error! Announcement not found.");

        // ---- chats: classchat=Y (the class room), newchat=Y (send), Mychats=Y (partners), else a private conversation
        Routes.On("chat_api.aspx", null, r =>
        {
            string me = r.Q("username"), other = r.Q("regno"), cid = r.Q("cid");
            var chats = r.Store.T("chats");
            if (r.Q("classchat") == "Y") return chats.Where(m => Is(m, "class_id", cid) && Is(m, "partner_id", cid)).ToList();
            if (r.Q("newchat") == "Y")
            {
                r.Store.Add("chats", new JObject
                {
                    ["user_id"] = me, ["partner_id"] = other, ["class_id"] = cid, ["chat_text"] = r.Q("chattext"),
                    ["user_status"] = r.Q("status"), ["chat_time"] = Now, ["read"] = false
                });
                return "Success";
            }
            if (r.Q("Mychats") == "Y") return MyChats(r.Store, me);
            var talk = chats.Where(m => Is(m, "class_id", cid) && (Is(m, "user_id", me) && Is(m, "partner_id", other)
                || Is(m, "user_id", other) && Is(m, "partner_id", me))).ToList();
            foreach (var m in talk.Where(m => Is(m, "partner_id", me))) m["read"] = true;
            return talk;
        });

        // ---- live lectures
        Routes.On("staff_api.aspx", "LiveLectureList", r => r.Store.T("live_lectures").Where(l => Is(l, "classid", r.Q("cid")))
            .Select(l => new JObject(l.Properties())
            {
                ["ID"] = l["id"],
                ["attendance"] = r.Store.T("lecture_attendance").Count(a => Is(a, "vid", (string)l["id"])).ToString()
            }).ToList());
        Routes.On("staff_api.aspx", "LiveLectureEditor", r =>
        {
            var l = r.Q("id") == "0" ? r.Store.Add("live_lectures", new JObject { ["classid"] = r.Q("cid"), ["file_size"] = "0" })
                : ById(r.Store, "live_lectures", r.Q("id"));
            if (l == null) return "Error! Lecture not found.";
            l["lecture_title"] = r.Q("title"); l["lecture_comments"] = r.Q("comments"); l["lecture_date_time"] = r.Q("date_time");
            l["stored_link"] = r.Q("stored_link"); l["uploaded_by"] = r.Q("username"); l["logdate"] = Now;
            return r.Q("id") == "0" ? "Lecture Added" : "Lecture Updates Saved";
        });
        Routes.On("staff_api.aspx", "DeleteLecture", r =>
            r.Store.T("live_lectures").RemoveAll(l => Is(l, "id", r.Q("id"))) > 0 ? "Lecture Deleted" : "Error! Lecture not found.");
        // Opened in the browser: records the attendance, then sends the browser on to the meeting.
        Routes.On("staff_api.aspx", "JoinClass", r =>
        {
            var l = ById(r.Store, "live_lectures", r.Q("vid"));
            if (l == null) return null;
            Upsert(r, "lecture_attendance", "vid", "username");
            var link = (string)l["stored_link"];
            return Uri.IsWellFormedUriString(link, UriKind.Absolute) ? Results.Redirect(link) : "No meeting link has been set for this lecture yet.";
        });

        // ---- e-resources and the digital library
        Routes.On("staff_api.aspx", "EResources", r => r.Store.T("eresources"));
        Routes.On("digitallib_api.aspx", "Libraries", r => r.Store.T("library_resources").Select(x => (string)x["main_category"]).Distinct()
            .Select(c => new JObject { ["main_category"] = c }).ToList());
        Routes.On("digitallib_api.aspx", "BookSearch", r =>
        {
            string txt = r.Q("txt") ?? "", lib = r.Q("libname") ?? "ALL";
            return r.Store.T("library_resources").Where(x => (lib == "ALL" || Is(x, "main_category", lib))
                && ((string)x["description"] + " " + x["sub_category"]).Contains(txt, StringComparison.OrdinalIgnoreCase)).ToList();
        });
        Routes.On("DataFinder.aspx", "libprofile", r => r.Store.T("library_loans").Where(l => Is(l, "mem_no", r.Q("mem_no"))).ToList());

        // ---- the class list
        Routes.On("staff_api.aspx", "StudentEnrolment", r => r.Store.T("enrolments")
            .Select((e, i) => (e, i)).Where(x => Is(x.e, "SID", r.Q("cid")) && ((string)x.e["status"] ?? "Enrolled") == r.Q("stat"))
            .Select(x =>
            {
                var u = AccountApi.User(r.Store, (string)x.e["stud_reg_no"]);
                return new JObject
                {
                    ["id"] = x.i + 1, ["class_id"] = r.Q("cid"), ["stud_reg_no"] = x.e["stud_reg_no"], ["enrolment_stat"] = r.Q("stat"),
                    ["date_enrolled"] = ((string)Class(r.Store, r.Q("cid"))?["acad_year"] ?? Store.Acad)[..4] + "-08-01T00:00:00",
                    ["login_status"] = "-", ["stud_name"] = u?["names"] ?? x.e["stud_reg_no"], ["stud_status"] = "Normal Progress",
                    ["stud_phone"] = u?["phone"] ?? "-", ["stud_email"] = u?["email"] ?? "-"
                };
            }).ToList());

        // ---- lecturer evaluation: one evaluation a class (ID = SID) for each enrolled student
        Routes.On("DataFinder.aspx", "evalcourselist", r => Enrolled(r.Store, r.Q("reg"))
            .Where(c => Is(c, "acad_year", r.Q("acad")) && Is(c, "semester", r.Q("sem"))).Select(c =>
            {
                var ev = r.Store.T("evaluations").FirstOrDefault(e => Is(e, "RegNo", r.Q("reg")) && Is(e, "ID", (string)c["SID"]));
                return new JObject
                {
                    ["ID"] = c["SID"], ["stud_reg_no"] = r.Q("reg"), ["acadyear"] = c["acad_year"], ["semester"] = c["semester"],
                    ["course_id"] = c["course_id"], ["lecturerID"] = c["staff_code"], ["improveComments"] = ev?["comments"] ?? "-",
                    ["course_name"] = c["course_name"], ["empname"] = c["staff_name"], ["eval_status"] = ev == null ? "Pending" : "Evaluated"
                };
            }).ToList());
        Routes.On("DataFinder.aspx", "course_eval_details", r =>
        {
            string reg = r.Q("reg"), acad = r.Q("acad"), sem = r.Q("sem"), csid = r.Q("csid");
            var c = Enrolled(r.Store, reg).FirstOrDefault(c => Is(c, "course_id", csid) && Is(c, "acad_year", acad) && Is(c, "semester", sem));
            if (c == null) return new JArray();
            return r.Store.T("eval_questions").Select(q => new JObject
            {
                ["ID"] = q["QnID"], ["QnID"] = q["QnID"], ["RegNo"] = reg, ["course_id"] = csid, ["Semester"] = sem, ["Acad_year"] = acad,
                ["ProgID"] = c["prog_id"], ["stud_session"] = AccountApi.User(r.Store, reg)?["session"], ["QnText"] = q["QnText"], ["cyear"] = c["c_year"],
                ["Score"] = r.Store.T("eval_scores").FirstOrDefault(x => Is(x, "RegNo", reg) && Is(x, "course_id", csid) && Is(x, "Semester", sem)
                    && Is(x, "Acad_year", acad) && Is(x, "QnID", (string)q["QnID"]))?["Score"] ?? 0
            }).ToList();
        });
        Routes.On("DataFinder.aspx", "EvaluationResults", r =>
        {
            Upsert(r, "eval_scores", "RegNo", "course_id", "Semester", "Acad_year", "QnID")["Score"] = int.TryParse(r.Q("Score"), out var n) ? n : 0;
            Upsert(r, "evaluations", "RegNo", "ID")["comments"] = r.Q("comments");
            return "Saved";
        });
    }

    // Chat partners of user `me`: everyone they exchanged private messages with, per class, and for a student the
    // lecturers of their classes; pendings = unread messages from that partner.
    static List<JObject> MyChats(Store s, string me)
    {
        var pairs = s.T("chats").Where(m => !Is(m, "partner_id", (string)m["class_id"]) && (Is(m, "user_id", me) || Is(m, "partner_id", me)))
            .Select(m => (other: Is(m, "user_id", me) ? (string)m["partner_id"] : (string)m["user_id"], cid: (string)m["class_id"]));
        if ((string)AccountApi.User(s, me)?["role"] == "Student")
            pairs = Enrolled(s, me).Select(c => ((string)c["staff_code"], (string)c["SID"])).Concat(pairs);
        return pairs.Distinct().Select(p => new JObject
        {
            ["class_id"] = p.cid, ["stud_reg_no"] = p.other, ["stud_name"] = AccountApi.User(s, p.other)?["names"] ?? p.other,
            ["course_name"] = Class(s, p.cid)?["course_name"],
            ["pendings"] = s.T("chats").Count(m => Is(m, "user_id", p.other) && Is(m, "partner_id", me) && Is(m, "class_id", p.cid) && (bool?)m["read"] != true)
        }).ToList();
    }
}
