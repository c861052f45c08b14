// Stand-in for the university web server: accounts (log-in, passwords, profiles, e-mail relay) and the student
// home tiles. Users are table "users" (data/core.json); their photos are data/files/photos/{students,staff}/.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Server;

public static class AccountApi
{
    // The user whose number is `no` (case-insensitive), or null.
    public static JObject User(Store s, string no) =>
        s.T("users").FirstOrDefault(u => string.Equals((string)u["user_no"], no?.Trim(), StringComparison.OrdinalIgnoreCase));

    static bool IsStudent(JObject u) => (string)u?["role"] == "Student";

    // Each campus is its own server: it knows only the users of its campus.
    static bool OtherCampus(Req r, JObject u) => (string)u["campus"] != r.Campus;

    public static void Map()
    {
        Routes.On("remote_login.aspx", "Login", r =>
        {
            var u = User(r.Store, r.Q("unm"));
            if (u == null || OtherCampus(r, u) || (string)u["password"] != r.Q("passwd")) return new JArray();
            var folder = IsStudent(u) ? "students" : "staff";
            return new JArray(new JObject
            {
                ["user_no"] = u["user_no"], ["user_names"] = u["names"], ["user_phone"] = u["phone"],
                ["user_email"] = u["email"], ["user_role"] = u["role"],
                ["user_photo"] = $"https://{r.Ctx.Request.Host}/photos/{folder}/{u["user_no"]}_photo.jpg"
            });
        });
        Routes.On("remote_login.aspx", "PasswordChange", r =>
        {
            var u = User(r.Store, r.Q("unm"));
            if (u == null || (string)u["password"] != r.Q("ups")) return "Error! The current password is not correct.";
            if (string.IsNullOrEmpty(r.Q("newups"))) return "Error! The new password cannot be empty.";
            u["password"] = r.Q("newups");
            return "Password Changed Successfully.";
        });
        Routes.On("remote_login.aspx", "Reset", r =>
        {
            var u = User(r.Store, r.Q("unm"));
            var email = r.Q("email")?.Trim();
            if (u != null && OtherCampus(r, u)) return $"Error! Permission Denied: {u["user_no"]} is not a user of {r.Campus}.";
            if (u == null || string.IsNullOrEmpty(email) || !string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase))
                return "Error! The e-mail address does not match our records.";
            u["password"] = Random.Shared.Next(100000, 1000000).ToString();
            r.Store.Outbox("email", (string)u["email"], "NORNETOR Password Reset",
                $"Dear {u["names"]}, your new password is {u["password"]}");
            return $"A new password has been sent to {u["email"]}.";
        });
        Routes.On("DataFinder.aspx", "send_email", r =>
        {
            if (string.IsNullOrWhiteSpace(r.Q("receipient"))) return "Error! No recipient given.";
            r.Store.Outbox("email", r.Q("receipient"), r.Q("subject"), r.Q("message"));
            return "Email Sent Successfully.";
        });
        // The SMS gateway (SMSSenderDLL): one message to each number of a comma-separated list.
        Routes.On("sms_gateway.aspx", null, r =>
        {
            var phones = (r.Q("phones") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (phones.Length == 0) return "Error! No phone number given.";
            foreach (var p in phones) r.Store.Outbox("sms", p, r.Q("sender"), r.Q("message"));
            return $"Message sent to {phones.Length} number(s).";
        });
        Routes.On("DataFinder.aspx", "singlestaffprofile", r =>
        {
            var u = User(r.Store, r.Q("scode"));
            if (u == null || IsStudent(u)) return new JArray();
            return new JArray(new JObject
            {
                ["Code"] = u["user_no"], ["emp_name"] = u["names"], ["birthdate"] = u["birthdate"], ["gender"] = u["gender"],
                ["phone"] = u["phone"], ["e_mail"] = u["email"], ["nationality"] = u["nationality"], ["religion"] = u["religion"],
                ["qualif"] = u["qualif"], ["curr_qualif_level"] = u["qualif_level"], ["BankName"] = u["bank"],
                ["accountNo"] = u["account_no"], ["NSSFNo"] = u["nssf_no"], ["TIN"] = u["tin"]
            });
        });
        Routes.On("DataFinder.aspx", "studentprofile", r =>
        {
            var u = User(r.Store, r.Q("regno"));
            if (!IsStudent(u)) return new JArray();
            return new JArray(new JObject
            {
                ["stud_reg_no"] = u["user_no"], ["stud_name"] = u["names"], ["stud_sex"] = u["gender"],
                ["stud_nationality"] = u["nationality"], ["stud_religion"] = u["religion"], ["stud_birthdate"] = u["birthdate"],
                ["stud_phone"] = u["phone"], ["stud_email"] = u["email"], ["stud_session"] = u["session"],
                ["stud_hall"] = u["hall"], ["prog_id"] = u["prog_id"], ["PROG_NAME"] = u["prog_name"],
                ["SPEC_NAME"] = u["spec_name"], ["stud_sponsor"] = u["sponsor"], ["stud_entry_year"] = u["entry_year"],
                ["stud_intake"] = u["intake"], ["stud_stream"] = u["stream"]
            });
        });
        Routes.On("stud_api.aspx", "HomeData", r =>
        {
            var u = User(r.Store, r.Q("username"));
            if (!IsStudent(u)) return new JArray();
            var no = (string)u["user_no"];
            var classes = r.Store.T("classes").Select(c => (string)c["SID"]).ToHashSet();
            var mine = ElearningApi.Enrolments(r.Store).Where(e => (string)e["stud_reg_no"] == no && classes.Contains((string)e["SID"]))
                .Select(e => (string)e["SID"]).ToHashSet();
            var chats = r.Store.T("chats").Count(m => (string)m["partner_id"] == no);
            var deadlines = r.Store.T("coursework").Count(w => mine.Contains((string)w["class_id"])
                && DateTime.TryParse((string)w["deadline"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) && d > DateTime.Now);
            return new[]
            {
                new JObject { ["ItemName"] = "My Classes", ["data_fact_1"] = mine.Count.ToString(), ["data_fact_2"] = "enrolled" },
                new JObject { ["ItemName"] = "Chats", ["data_fact_1"] = chats.ToString(), ["data_fact_2"] = "messages to you" },
                new JObject { ["ItemName"] = "Deadlines", ["data_fact_1"] = deadlines.ToString(), ["data_fact_2"] = "coursework ahead" }
            };
        });
    }
}
