/*
 * Checks login and logout through the scripted phone: the home page each role reaches, the values
 * kept in preferences and app properties, and how a wrong password or an empty field is refused.
 * Every test starts on the Login page, as the first test asserts.
 */
using System.Linq;
using ralvoria.Views;
using Xunit;

namespace ralvoria.Tests
{
    public class LoginTests : AppTest
    {
        [Fact]
        public void App_starts_on_login()
        {
            Assert.IsType<Login>(phone.Page);
        }

        [Fact]
        public void Student_logs_in_to_student_home_with_details_stored()
        {
            // The third argument is the campus, which is stored unchanged in the campus
            // preference.
            LoginAs("2302205012", "yusuf123", "Kampala Campus");
            Assert.IsType<EL_StudHome>(phone.Page);
            Assert.Equal("Kampala Campus", Pref("campus"));
            Assert.Equal("2302205012", Pref("userno"));
            Assert.Equal("SSEMPALA YUSUF", Pref("username"));
            Assert.Equal("Student", Pref("role"));
            // The role is kept twice, as a preference and in Application.Properties, and both must
            // agree.
            Assert.Equal("Student", phone.App.Properties["role"]);
            Assert.Contains("MY CLASSES", phone.Screen());
        }

        [Fact]
        public void Staff_logs_in_to_staff_home()
        {
            LoginStaff();
            Assert.IsType<EL_StaffHome>(phone.Page);
            Assert.Equal("Staff", Pref("role"));
            // The password is also saved as a preference for the logged-in staff member.
            Assert.Equal("okello123", Pref("password"));
        }

        [Fact]
        public void Wrong_password_is_denied_and_stays_on_login()
        {
            LoginAs("2301103045", "wrong");
            Assert.Contains("Permission Denied", phone.Dialog);
            phone.Answer("OK");
            Assert.IsType<Login>(phone.Page);
            // A denied login saves no user number.
            Assert.Null(Pref("userno"));
        }

        [Fact]
        public void Empty_field_gives_the_data_error()
        {
            // Only the username is filled in, so the empty password field alone triggers the data
            // error.
            phone.Type("txtusername", "2301103045");
            phone.Tap("Login");
            Assert.Contains("Data Error!", phone.Dialog);
        }

        [Fact]
        public void Logout_clears_the_user_and_returns_to_login()
        {
            LoginStudent();
            phone.Tap("Logout");
            phone.Answer("Yes");
            Assert.IsType<Login>(phone.Page);
            Assert.Null(Pref("userno"));
            Assert.Null(Pref("role"));
            // After logout the fields are empty again, so tapping Login at once gives the same
            // data error as a blank form.
            phone.Tap("Login");
            Assert.Contains("Data Error!", phone.Dialog);
        }
    }
}
