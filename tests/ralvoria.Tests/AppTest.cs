using Host;
using ralvoria.Views;
using Server;
using Xamarin.Essentials;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ralvoria.Tests
{
    /// <summary>
    /// The server stand-in runs in-process once; each test gets a fresh store and a freshly started app.
    /// </summary>
    public abstract class AppTest
    {
        static readonly object started = ServerApp.Start();
        protected Phone phone;

        protected AppTest()
        {
            _ = started;
            ServerApp.Store.Reset();
            ServerApp.Down = false;
            phone = Phone.Start();
        }

        protected Store Store => ServerApp.Store;

        /// <summary>Logs in from the Login page as a user of the seed.</summary>
        protected void LoginAs(string userno, string password, string campus = "Main Campus")
        {
            phone.Pick("picker_campus", campus);
            phone.Type("txtusername", userno);
            phone.Type("txtpassword", password);
            phone.Tap("Login");
        }

        /// <summary>Another user on another phone: the app started afresh; the server keeps what was written.</summary>
        protected void SwitchTo(string userno, string password, string campus = "Main Campus")
        {
            phone = Phone.Start();
            LoginAs(userno, password, campus);
        }

        protected void LoginStudent() => LoginAs("2301103045", "amina123");
        protected void LoginStaff() => LoginAs("EMP0101", "okello123");

        protected static string Pref(string key) => Preferences.Get(key, null);

        /// <summary>
        /// From the user's home (or the class home), opens a page of a class as the user reaches it: Digital Classes, the class, then the
        /// class home's menu row for that page.
        /// </summary>
        protected void OpenClassPage(string page, string course = "DATA STRUCTURES AND ALGORITHMS")
        {
            bool student = Pref("role") == "Student";
            var row = page switch
            {
                "EL_CourseWork" => "Course Work", "EL_TestList" => "Class Tests", "EL_ClassAnnoucements" => "Class Announcements",
                "EL_ClassChat" => "Class Chatroom", "EL_Discussions" => "Class Discussions", "EL_LiveLectures" => "Live Lectures",
                "EL_StudentEnrolmentCentre" => student ? "Classmates" : "Student Enrolment",
                "EL_MyChatList" => student ? "Lecturer Chats" : "Student Chats", _ => page
            };
            if (phone.Page is not EL_CourseHome)
            {
                phone.TapRow("Digital Classes");
                phone.TapRow(course);
            }
            phone.TapRow(row);
            Assert.Equal(page, phone.Page.GetType().Name);
        }
    }
}
