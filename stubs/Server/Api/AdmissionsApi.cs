// Stand-in for the university web server: the Admissions area's operations. Applicant
// accounts and their application forms ({AdmissionsLink}api.aspx, op=...; keyed on applicant no and form no), the
// programme catalogue (DataFinder.aspx gradprogrammelist) and the admission lists of submitted forms
// (admissionapi.aspx). Seed data/admissions.json: a pending applicant with payments, two submitted applicants, the
// catalogue and the examinations board's results. Uploaded documents are kept at /admissions/docs/.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Server;

public static class AdmissionsApi
{
    const string Api = "admissions/api.aspx", Locked = "Error! This application form has been submitted and can no longer be changed.";

    static bool Is(JToken a, string b) => string.Equals(((string)a)?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
    static JObject Find(Req r, string table, string key, string value) => r.Store.T(table).FirstOrDefault(x => Is(x[key], value));
    static List<JObject> All(Req r, string table, string key, string value) => r.Store.T(table).Where(x => Is(x[key], value)).ToList();
    static JObject Form(Req r, string no) => Find(r, "applic_forms", "firmNo", no);
    static bool Submitted(JObject form) => (string)form?["applic_status"] == "SUBMITTED";
    static JObject Add(Req r, string table, string key, JObject row) { row[key] = r.Store.NextId(); r.Store.T(table).Add(row); return row; }

    // An op that changes the form formNo names: refused for an unknown or a submitted form.
    static void Write(string op, Func<Req, JObject, object> h) => Routes.On(Api, op, r =>
        Form(r, r.Q("formNo")) is not { } f ? "Error! Unknown application form." : Submitted(f) ? Locked : h(r, f));

    // Removes the row of `table` whose `key` is the value of `param`, unless its form (field formKey) was submitted.
    static void Delete(string op, string param, string table, string key, string formKey, string reply, Action<Req, JObject> then = null) =>
        Routes.On(Api, op, r =>
        {
            var row = Find(r, table, key, r.Q(param));
            if (row == null) return "Error! Not found.";
            if (Submitted(Form(r, (string)row[formKey]))) return Locked;
            r.Store.T(table).Remove(row);
            then?.Invoke(r, row);
            return reply;
        });

    static void SaveSchool(Req r, JObject f)
    {
        f["olevel_index"] = r.Q("OIndex"); f["olevel_year"] = r.Q("OYear");
        f["alevel_index"] = r.Q("AIndex"); f["alevel_year"] = r.Q("Ayear");
    }

    public static void Map()
    {
        Routes.On(Api, "Register", r =>
        {
            var no = "APP" + r.Store.NextId();
            var name = r.Q("fullnames")?.ToUpperInvariant() ?? "";
            r.Store.T("applicants").Add(new JObject
            {
                ["username"] = no, ["full_names"] = name, ["phone_no"] = r.Q("phone"), ["email"] = r.Q("email"),
                ["nationality"] = r.Q("nationality"), ["account_stat"] = "Pending", ["date_created"] = DateTime.Now.ToString("s")
            });
            r.Store.T("applic_forms").Add(new JObject
            {
                ["firmNo"] = r.Store.NextId().ToString(), ["user_name"] = no, ["stud_name"] = name, ["stud_phone"] = r.Q("phone"),
                ["stud_email"] = r.Q("email"), ["stud_nationality"] = r.Q("nationality") ?? "", ["applic_status"] = "PENDING", ["statusName"] = "PENDING"
            });
            return $"Account created. Your Applicant No is {no}. Use it to login.";
        });
        Routes.On(Api, "Login", r => Find(r, "applicants", "username", r.Q("unm")) is { } a
            ? new[] { a } : (object)"Access Denied. Unknown Applicant No");
        Routes.On(Api, "FormData", r => All(r, "applic_forms", "user_name", r.Q("username")));
        Write("SaveBioData", (r, f) =>
        {
            foreach (var (field, param) in new[] { ("stud_sex", "sex"), ("stud_nationality", "nationality"), ("stud_religion", "religion"),
                         ("stud_entry_method", "entrymethod"), ("stud_sponsor", "sponsor"), ("sponsor_contact", "sponsor_contact"),
                         ("stud_phone", "mobileno"), ("stud_phy_address", "phyaddress"), ("stud_email", "email"),
                         ("stud_mar_stat", "marital_status"), ("stud_campus", "stud_campus"), ("residence_country", "residence") })
                f[field] = r.Q("applic_" + param);
            f["stud_name"] = r.Q("applic_name").ToUpperInvariant();
            f["stud_birthdate"] = DateTime.ParseExact(r.Q("applic_birthdate"), "MM-dd-yyyy", CultureInfo.InvariantCulture).ToString("s");
            return "Bio Data Saved Successfully.";
        });
        Write("SaveSchoolData", (r, f) => { SaveSchool(r, f); return "School Data Saved Successfully."; });
        // The grades come from the examinations board's records of the O and A level index numbers and years.
        Write("AutoResults", (r, f) =>
        {
            SaveSchool(r, f);
            var board = r.Store.T("exam_board").Where(x => Is(x["index_no"], r.Q("OIndex")) && Is(x["year"], r.Q("OYear"))
                || Is(x["index_no"], r.Q("AIndex")) && Is(x["year"], r.Q("Ayear"))).ToList();
            if (board.Count == 0) return "No results found for the given index numbers.";
            var mine = All(r, "applic_results", "stud_entry_no", (string)f["firmNo"]);
            foreach (var x in board.Where(x => !mine.Any(m => Is(m["sub_level"], (string)x["level"]) && Is(m["sub_name"], (string)x["sub_name"]))))
                Add(r, "applic_results", "ID", new JObject { ["stud_entry_no"] = f["firmNo"], ["sub_level"] = x["level"], ["sub_name"] = x["sub_name"], ["grade"] = x["grade"] });
            return $"{board.Count} results found for the given index numbers.";
        });
        Write("ManualResults", (r, f) =>
        {
            Add(r, "applic_results", "ID", new JObject { ["stud_entry_no"] = f["firmNo"], ["sub_level"] = r.Q("level"), ["sub_name"] = r.Q("subname"), ["grade"] = r.Q("grade") });
            return $"{r.Q("subname")} ({r.Q("grade")}) Added Successfully.";
        });
        Routes.On(Api, "ApplicantResults", r => All(r, "applic_results", "stud_entry_no", r.Q("formNo")));
        Write("NewApplicantDoc", (r, f) =>
        {
            using var data = new MemoryStream();
            r.File.CopyTo(data);
            Add(r, "applic_docs", "DOCID", new JObject
            {
                ["doc_name"] = r.Q("docType"), ["file_name"] = r.Store.SaveFile("admissions/docs", r.File.FileName, data.ToArray()),
                ["formNo"] = int.Parse((string)f["firmNo"])
            });
            return "Upload Complete";
        });
        Routes.On(Api, "ApplicantDocs", r => All(r, "applic_docs", "formNo", r.Q("formNo")));
        Delete("DeleteApplicantDocs", "deldocid", "applic_docs", "DOCID", "formNo", "Document Deleted",
            (r, d) => r.Store.DeleteFile("admissions/docs", (string)d["file_name"]));
        Write("NewQualif", (r, f) =>
        {
            Add(r, "applic_qualifs", "ID", new JObject
            {
                ["stud_entry_no"] = f["firmNo"], ["qualif"] = r.Q("Qualif"), ["institution"] = r.Q("Institution"),
                ["duration"] = r.Q("Duration"), ["awardclass"] = r.Q("awardClass")
            });
            return "Qualification Added Successfully.";
        });
        Routes.On(Api, "OtherQualifs", r => All(r, "applic_qualifs", "stud_entry_no", r.Q("formNo")));
        Delete("DeleteQualif", "QID", "applic_qualifs", "ID", "stud_entry_no", "Qualification Deleted");
        Write("AddCourseChoice", (r, f) =>
        {
            var prog = Find(r, "adm_programmes", "prog_id", r.Q("progid"));
            var n = All(r, "applic_choices", "firmNo", (string)f["firmNo"]).Count + 1;
            if (prog == null) return "Error! Unknown programme.";
            if (n > 3) return "Error! A maximum of 3 course choices is allowed.";
            Add(r, "applic_choices", "ID", new JObject
            {
                ["firmNo"] = f["firmNo"], ["prog_id"] = prog["prog_id"], ["app_session"] = r.Q("StudySession"),
                ["prog_name"] = prog["prog_name"], ["choiceNo"] = n.ToString()
            });
            return $"Choice {n} Added: {prog["prog_name"]} ({r.Q("StudySession")})";
        });
        Routes.On(Api, "CourseChoices", r => All(r, "applic_choices", "firmNo", r.Q("formNo")).OrderBy(c => (string)c["choiceNo"]).ToList());
        Delete("DeleteChoice", "chid", "applic_choices", "ID", "firmNo", "Choice Deleted", (r, c) =>
        {
            var n = 0;
            foreach (var x in All(r, "applic_choices", "firmNo", (string)c["firmNo"]).OrderBy(x => (string)x["choiceNo"])) x["choiceNo"] = (++n).ToString();
        });
        Write("SubmitForm", (r, f) =>
        {
            if (!Is(f["user_name"], r.Q("applic_no"))) return "Error! This application form belongs to another applicant.";
            if (!All(r, "applic_choices", "firmNo", (string)f["firmNo"]).Any()) return "Submission failed: add at least one course choice.";
            f["applic_status"] = "SUBMITTED";
            f["statusName"] = "SUBMITTED";
            f["stud_entry_year"] = DateTime.Today.Year.ToString();
            f["stud_intake"] = DateTime.Today.ToString("MMMM", CultureInfo.InvariantCulture).ToUpperInvariant();
            Find(r, "applicants", "username", (string)f["user_name"])["account_stat"] = "Submitted";
            return $"Application Completed Successfully. Form {f["firmNo"]} was submitted for the {f["stud_intake"]} {f["stud_entry_year"]} intake.";
        });
        Routes.On(Api, "ApplicantPayments", r => All(r, "applic_payments", "applic_no", r.Q("applicNo")));

        Routes.On("DataFinder.aspx", "gradprogrammelist", r => r.Store.T("adm_programmes"));
        // Submitted forms with a choice of the programme, for an entry year (a seeded "2026/2027" counts as 2026) and intake.
        Routes.On("admissionapi.aspx", "AdmissionList", r => r.Store.T("applic_forms")
            .Where(f => Submitted(f) && Is(f["stud_campus"], r.Campus) && ((string)f["stud_entry_year"]).StartsWith(r.Q("entyear")) && Is(f["stud_intake"], r.Q("intake"))
                && All(r, "applic_choices", "firmNo", (string)f["firmNo"]).Any(c => Is(c["prog_id"], r.Q("prog"))))
            .Select(f => new JObject
            {
                ["stud_name"] = f["stud_name"], ["stud_reg_no"] = f["user_name"], ["stud_sex"] = (string)f["stud_sex"] switch { "FEMALE" => "F", "MALE" => "M", var saved => saved },
                ["stud_nationality"] = f["stud_nationality"], ["statusName"] = f["statusName"]
            }).ToList());
    }
}
