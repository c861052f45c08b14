using Host;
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
        protected readonly Phone phone;

        protected AppTest()
        {
            _ = started;
            ServerApp.Store.Reset();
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

        protected void LoginStudent() => LoginAs("2301103045", "amina123");
        protected void LoginStaff() => LoginAs("EMP0101", "okello123");

        protected static string Pref(string key) => Preferences.Get(key, null);
    }
}
