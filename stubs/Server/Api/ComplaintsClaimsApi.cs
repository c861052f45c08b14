// Stand-in for the university web server: complaint tickets (the v4 portal API: CompTicketsWebAPI, CompManagersWebAPI,
// CompTicketNotesWebAPI, CompDocumentsWebAPI, FileManager/FileUpload), teaching claims and salary details.
// v4 rows are kept in their reply shape (tables comp_*, data/complaints.json); v4 replies are one object {data:[...]}
// or {success, mresponse}; "campus" there is the number MobileConfig.GetCampusCode gives (the rows' CampusId).
// Ticket documents are stored under images/staff_images/, where pop_ticket_attachments opens them.
using Newtonsoft.Json.Linq;

namespace Server;

public static class ComplaintsClaimsApi
{
    const string DocFolder = "images/staff_images";

    static object Data(IEnumerable<JObject> rows) => new { data = rows.ToList() };
    static object Reply(bool ok, string text) => new { success = ok, mresponse = text };
    static string Now => DateTime.Now.ToString("s");
    static bool Is(JToken a, string b) => string.Equals((string)a, b, StringComparison.OrdinalIgnoreCase);
    static JObject Ticket(Req r) => r.Store.T("comp_tickets").FirstOrDefault(t => Is(t["Id"], r.Q("ticketID") ?? r.Q("rid")));
    static JObject Claim(Req r) => r.Store.T("teaching_claims").FirstOrDefault(c => Is(c["id"], r.Q("claimID")) && Is(c["emp_code"], r.Q("empcode")));

    // The staff member's classes for a period, one row a weekly lecture slot.
    static IEnumerable<JObject> Timetable(Req r) =>
        from c in r.Store.T("classes")
        where Is(c["staff_code"], r.Q("code")) && Is(c["acad_year"], r.Q("acad")) && Is(c["semester"], r.Q("sem")) && Is(c["study_system"], r.Q("system"))
        from s in r.Store.T("lecture_slots").Where(s => Is(s["SID"], (string)c["SID"]))
        select new JObject
        {
            ["SID"] = c["SID"], ["course_id"] = c["course_id"], ["course_name"] = c["course_name"], ["prog_name"] = c["prog_name"],
            ["duration"] = s["duration"], ["lecture_day"] = s["lecture_day"], ["lecture_status"] = s["lecture_status"]
        };

    static IEnumerable<JObject> Payroll(Req r, string category) => r.Store.T("payroll").Where(p => Is(p["category"], category)
        && Is(p["emp_code"], r.Q("empCode")) && Is(p["year"], r.Q("year") ?? r.Q("years")) && Is(p["month"], r.Q("month") ?? r.Q("months")));

    static object PayrollV4(Req r, string category, string itemField) => Data(Payroll(r, category).Select(p => new JObject
    {
        ["CurrYear"] = p["year"], ["CurrMonth"] = p["month"], ["EmpCode"] = p["emp_code"], ["Amount"] = p["amount"], [itemField] = p["item"]
    }));

    public static void Map()
    {
        Routes.On("CompManagersWebAPI/Get", null, r => Data(r.Store.T("comp_managers").Where(m => Is(m["CampusId"], r.Q("campus")))));
        Routes.On("CompTicketsWebAPI/MobileCreateTicket", null, r =>
        {
            var m = r.Store.T("comp_managers").FirstOrDefault(m => Is(m["CampusId"], r.Q("campus")) && Is(m["DeptName"], r.Q("dept")));
            if (m == null) return Reply(false, "Error! Unknown department.");
            var t = new JObject
            {
                ["Id"] = r.Store.NextId(), ["CompCategory"] = r.Q("ticket_cat"), ["ComplainantNo"] = r.Q("authorcode"),
                ["ComplainantName"] = r.Q("author_name"), ["ComplainantEmail"] = r.Q("authoremail"), ["ComplainantPhone"] = r.Q("authorphone"), ["DateCreated"] = Now, ["CompStatus"] = "New", ["EscalationStat"] = "Not Escalated",
                ["CompText"] = r.Q("ticket_text"), ["CompPriority"] = r.Q("priority"), ["CompSubject"] = r.Q("subject"),
                ["CompDept"] = m["DeptName"], ["CompOfficerCode"] = m["StaffCode"], ["CompOfficerName"] = m["StaffName"], ["CampusId"] = m["CampusId"]
            };
            r.Store.T("comp_tickets").Add(t);
            return Reply(true, $"Success! Ticket #{t["Id"]} was sent to {m["DeptName"]}.");
        });
        Routes.On("CompTicketsWebAPI/MobileGetMyTickets", null, r =>
            Data(r.Store.T("comp_tickets").Where(t => Is(t["ComplainantNo"], r.Q("code")) && Is(t["CampusId"], r.Q("campus")))));
        Routes.On("CompTicketsWebAPI/MobileGetTicketsToHandle", null, r =>
            Data(r.Store.T("comp_tickets").Where(t => Is(t["CompOfficerCode"], r.Q("code")) && Is(t["CampusId"], r.Q("campus")))));
        Routes.On("CompTicketNotesWebAPI/MobileUpdateTicketStatus", null, r =>
        {
            var t = Ticket(r);
            if (t == null) return Reply(false, "Error! No such ticket.");
            t["CompStatus"] = r.Q("status");
            r.Store.T("comp_notes").Add(new JObject
            {
                ["Id"] = r.Store.NextId(), ["CompId"] = t["Id"], ["NoteText"] = r.Q("comments"), ["NewStatus"] = r.Q("status"), ["DateAdded"] = Now
            });
            return Reply(true, $"Ticket #{t["Id"]} is now {r.Q("status")}.");
        });
        Routes.On("CompTicketNotesWebAPI/Get", null, r => Data(r.Store.T("comp_notes").Where(n => Is(n["CompId"], r.Q("ticketID")))));
        Routes.On("CompDocumentsWebAPI/Get", null, r => Data(r.Store.T("comp_docs").Where(d => Is(d["CompId"], r.Q("ticketID")))));
        Routes.On("FileManager/FileUpload", null, r =>
        {
            var t = Ticket(r);
            if (t == null || r.File == null || !Is(r.Q("doc_type"), "Ticket")) return Results.BadRequest("Error! No ticket or file.");
            using var ms = new MemoryStream();
            r.File.CopyTo(ms);
            r.Store.T("comp_docs").Add(new JObject
            {
                ["Id"] = r.Store.NextId(), ["DocName"] = string.IsNullOrWhiteSpace(r.Q("docname")) ? r.File.FileName : r.Q("docname"),
                ["DateAdded"] = Now, ["DocSize"] = Math.Round(ms.Length / 1024.0, 2), ["CompId"] = t["Id"],
                ["DocLink"] = r.Store.SaveFile(DocFolder, r.File.FileName, ms.ToArray())
            });
            return $"File uploaded to ticket #{t["Id"]}.";
        });

        Routes.On("DataFinder.aspx", "personaltimetable", r => Timetable(r).ToList());
        Routes.On("DataFinder.aspx", "myclaims", r => r.Store.T("teaching_claims")
            .Where(c => Is(c["emp_code"], r.Q("empcode")) && Is(c["acad"], r.Q("acad")) && Is(c["sem"], r.Q("sem")))
            .Select(c => new JObject
            {
                ["claimID"] = c["id"].ToString(), ["course_id"] = c["course_id"], ["course_name"] = c["course_name"], ["prog_name"] = c["prog_name"],
                ["lectures"] = r.Store.T("claim_lectures").Count(l => Is(l["claim_id"], (string)c["id"]))
            }).ToList());
        Routes.On("DataFinder.aspx", "newclaim", r =>
        {
            var c = r.Store.T("classes").FirstOrDefault(c => Is(c["staff_code"], r.Q("usr")) && Is(c["acad_year"], r.Q("acad"))
                && Is(c["semester"], r.Q("sem")) && Is(c["course_id"], r.Q("csid")) && Is(c["prog_name"], r.Q("cls")));
            if (c == null) return "Error! That class is not on your timetable.";
            if (r.Store.T("teaching_claims").Any(x => Is(x["SID"], (string)c["SID"]))) return "Error! This class already has a claim.";
            var claim = r.Store.Add("teaching_claims", new JObject
            {
                ["emp_code"] = c["staff_code"], ["acad"] = c["acad_year"], ["sem"] = c["semester"], ["SID"] = c["SID"],
                ["course_id"] = c["course_id"], ["course_name"] = c["course_name"], ["prog_name"] = c["prog_name"]
            });
            return $"Claim #{claim["id"]} Created for {c["course_name"]}.";
        });
        Routes.On("DataFinder.aspx", "newlecture", r =>
        {
            var claim = Claim(r);
            if (claim == null) return "Error! No such claim.";
            if (!Is(claim["SID"], r.Q("SID"))) return "Error! That lecture is not of the claim's class.";
            r.Store.Add("claim_lectures", new JObject { ["claim_id"] = claim["id"], ["SID"] = r.Q("SID"), ["day"] = r.Q("day"), ["date"] = r.Q("date") });
            return $"Lecture of {r.Q("day")} {r.Q("date")} added to claim #{claim["id"]}.";
        });
        Routes.On("DataFinder.aspx", "salarydetails", r => Payroll(r, r.Q("category")).Select(p => new JObject
        {
            ["item"] = p["item"], ["amount"] = ((int)p["amount"]).ToString("N0"), ["months"] = p["month"], ["Years"] = p["year"].ToString(),
            ["category"] = p["category"], ["empCodes"] = p["emp_code"]
        }).ToList());
        Routes.On("External/PayrollAllowances", null, r => PayrollV4(r, "Allowances", "Allowance"));
        Routes.On("External/PayrollDeductions", null, r => PayrollV4(r, "Deductions", "Deduction"));
    }
}
