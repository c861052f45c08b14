/*
 * Checks the account pages: the signed-in user's details and their refresh, password change and
 * reset, the full profile popups and pages, the device page and the no-connection popup. Tests
 * edit the server's user records through AccountApi.User to stand for changes made elsewhere, then
 * assert on the screen, dialogs and the preferences read with Pref. Photo checks compare the image
 * source with the campus photo base and download it, so the server is shown to return the seeded
 * file bytes. ServerApp.Down and phone.Online drive the failure cases, and reset tests read the
 * outbox table for the mail sent.
 */
using System.Linq;
using System.Net.Http;
using ralvoria.Libraries;
using ralvoria.Views;
using Xamarin.Forms;
using Xunit;

namespace ralvoria.Tests
{
    public class AccountTests : AppTest
    {
        // MyAccount is reached from a class home's quick tiles: its CHATS tile.
        void OpenMyAccount(string userno, string password, string campus = "Main Campus")
        {
            LoginAs(userno, password, campus);
            phone.TapRow("Digital Classes");
            // MyAccount is reached through a class home, so the row must name a class the user
            // belongs to: EMP0402 and 2303104077 take the education class, every other user the
            // data structures class.
            phone.TapRow(userno == "EMP0402" || userno == "2303104077" ? "FOUNDATIONS OF EDUCATION" : "DATA STRUCTURES AND ALGORITHMS");
            // Index 4 is zero-based, the fifth quick tile.
            phone.TapRow("mainFeatures", 4);
            Assert.IsType<MyAccount>(phone.Page);
        }

        // The profile picture's address, and that the server serves the user's seeded photo there.
        void AssertPhoto(string address, string seeded)
        {
            // The cast requires a URI image source; any other source type would make it throw.
            var uri = ((UriImageSource)phone.Page.FindByName<Image>("img_profilepic").Source).Uri;
            Assert.Equal(address, uri.ToString());
            // Downloads the address and compares its bytes with the seeded file, proving the
            // address really serves that photo.
            Assert.Equal(Store.GetFile(seeded), new HttpClient().GetByteArrayAsync(uri).Result);
        }

        void ChangePassword(string current, string next)
        {
            phone.Tap("Change Pasword");
            phone.Type("txt_curpassword", current);
            phone.Type("txt_newpassword", next);
            phone.Type("txt_confirmpassword", next);
            // Both new-password fields get the same value, so the confirmation always matches.
            phone.Tap("Change Password");
        }

        [Fact]
        public void MyAccount_shows_the_user_and_refresh_updates_them()
        {
            OpenMyAccount("2301103045", "amina123");
            var screen = phone.Screen();
            Assert.Contains("NAKATO AMINA", screen);
            Assert.Contains("amina.nakato@mail.example", screen);
            Assert.Contains("0772100101", screen);
            AssertPhoto(MobileConfig.GetPhotoAddress("Main Campus") + "2301103045_photo.jpg", "photos/students/2301103045_photo.jpg");
            // Editing the server record after the page opened shows that Refresh Data fetches
            // again, updates the screen and rewrites the phone preference without a dialog.
            User("2301103045")["phone"] = "0700999888";
            phone.Tap("Refresh Data");
            Assert.Null(phone.Dialog);
            Assert.Contains("0700999888", phone.Screen());
            Assert.Equal("0700999888", Pref("phone"));
        }

        [Fact]
        public void MyAccount_refresh_clears_and_refuses_a_user_no_longer_accepted()
        {
            OpenMyAccount("EMP0101", "okello123");
            // Changing the password on the server makes the saved credentials fail, and the
            // refresh then clears userno and role from preferences.
            User("EMP0101")["password"] = "changed-elsewhere";
            phone.Tap("Refresh Data");
            Assert.Contains("Permission Denied", phone.Dialog);
            phone.Answer("OK");
            Assert.Null(Pref("userno"));
            Assert.Null(Pref("role"));
        }

        [Fact]
        public void Password_change_is_kept_and_MyAccount_still_refreshes()
        {
            OpenMyAccount("EMP0101", "okello123");
            // The new password's #, & and + must reach the server unchanged, as the stored value
            // shows, and the later refresh succeeds with it.
            ChangePassword("okello123", "Kampala#2026&+");
            Assert.Contains("Password Changed Successfully", phone.Dialog);
            phone.Answer("OK");
            Assert.Equal("Kampala#2026&+", (string)User("EMP0101")["password"]);
            phone.Back();
            Assert.IsType<MyAccount>(phone.Page);
            phone.Tap("Refresh Data");
            Assert.Null(phone.Dialog);
            Assert.Equal("EMP0101", Pref("userno"));
            Assert.Contains("OKELLO JAMES", phone.Screen());
        }

        [Fact]
        public void Password_change_with_the_server_down_says_so()
        {
            OpenMyAccount("2301103045", "amina123");
            // With the server down the change fails and the saved password preference keeps its
            // old value.
            Server.ServerApp.Down = true;
            ChangePassword("amina123", "other123");
            Assert.Contains("Error!", phone.Dialog);
            phone.Answer("OK");
            Assert.Equal("amina123", Pref("password"));
        }

        [Fact]
        public void Wrong_current_password_is_refused_with_the_server_text()
        {
            OpenMyAccount("2301103045", "amina123");
            // The refusal text is the server's, and the server password stays unchanged.
            ChangePassword("wrong", "other123");
            Assert.Contains("current password is not correct", phone.Dialog);
            phone.Answer("OK");
            Assert.Equal("amina123", (string)User("2301103045")["password"]);
        }

        void ResetFromLogin(string userno, string email)
        {
            // The user number is typed on Login before the reset page opens.
            phone.Type("txtusername", userno);
            phone.Tap("Reset My Password");
            Assert.IsType<ResetPassword>(phone.Page);
            phone.Type("txt_email", email);
            phone.Tap("Reset Password");
        }

        [Fact]
        public void Reset_sends_a_new_password_and_closes()
        {
            // The email is typed in a different letter case from the stored one and still matches.
            // The dialog shows the stored lower-case address.
            ResetFromLogin("2301103045", "Amina.Nakato@mail.example");
            Assert.Contains("A new password has been sent to amina.nakato@mail.example", phone.Dialog);
            phone.Answer("OK");
            Assert.IsType<Login>(phone.Page);
            var password = (string)User("2301103045")["password"];
            Assert.NotEqual("amina123", password);
            // Exactly one mail is queued, addressed to the user and carrying the newly generated
            // password.
            var mail = Store.T("outbox").Single();
            Assert.Equal("amina.nakato@mail.example", (string)mail["to"]);
            Assert.Contains(password, (string)mail["message"]);
        }

        [Fact]
        public void Reset_with_an_unknown_email_stays_on_the_page()
        {
            // A mismatched email keeps the user on the page and leaves both the password and the
            // outbox unchanged.
            ResetFromLogin("2301103045", "someone@else.example");
            Assert.Contains("does not match", phone.Dialog);
            phone.Answer("OK");
            Assert.IsType<ResetPassword>(phone.Page);
            Assert.Equal("amina123", (string)User("2301103045")["password"]);
            Assert.Empty(Store.T("outbox"));
        }

        [Fact]
        public void Opening_the_reset_page_keeps_the_stored_campus()
        {
            // Logging in at a non-default campus stores it, and the failed reset afterwards must
            // not overwrite that campus preference.
            LoginAs("2302205012", "yusuf123", "Kampala Campus");
            phone.Tap("Logout");
            phone.Answer("Yes");
            ResetFromLogin("2302205012", "someone@else.example");
            phone.Answer("OK");
            Assert.Equal("Kampala Campus", Pref("campus"));
        }

        [Fact]
        public void Student_full_profile_popup_shows_the_profile()
        {
            OpenMyAccount("2303104077", "halima123", "Females Campus");
            phone.Tap("Full Profile");
            Assert.IsType<pop_student_profile>(phone.Page);
            var screen = phone.Screen();
            Assert.Contains("WELCOME NAMULI HALIMA", screen);
            Assert.Contains("DIPLOMA IN EDUCATION", screen);
            Assert.Contains("21 February, 2004", screen);
            Assert.Contains("Maryam Hall", screen);
            // Student photo bases depend on the campus, through GetPhotoAddress.
            AssertPhoto(MobileConfig.GetPhotoAddress("Females Campus") + "2303104077_photo.jpg", "photos/students/2303104077_photo.jpg");
            phone.Tap("Close");
            Assert.IsType<MyAccount>(phone.Page);
        }

        [Fact]
        public void Staff_full_profile_popup_shows_the_profile()
        {
            OpenMyAccount("EMP0402", "sarah123", "Arua Campus");
            phone.Tap("Full Profile");
            Assert.IsType<pop_staff_profile>(phone.Page);
            var screen = phone.Screen();
            Assert.Contains("DRATEJO SARAH", screen);
            Assert.Contains("30 March, 1986", screen);
            Assert.Contains("Centenary Bank", screen);
            Assert.Contains("1000654321", screen);
            // Staff photos use MainCampusStaffPhotolink even for staff signed in at another
            // campus.
            AssertPhoto(MobileConfig.MainCampusStaffPhotolink + "EMP0402_photo.jpg", "photos/staff/EMP0402_photo.jpg");
            phone.Tap("Close");
            Assert.IsType<MyAccount>(phone.Page);
        }

        [Fact]
        public void FullStudentProfile_page_shows_the_profile()
        {
            LoginAs("2302205012", "yusuf123", "Kampala Campus");
            phone.Open("FullStudentProfile");
            var screen = phone.Screen();
            Assert.Contains("WELCOME SSEMPALA YUSUF", screen);
            Assert.Contains("SOFTWARE ENGINEERING", screen);
            Assert.Contains("02 November, 2002", screen);
            AssertPhoto(MobileConfig.GetPhotoAddress("Kampala Campus") + "2302205012_photo.jpg", "photos/students/2302205012_photo.jpg");
        }

        [Fact]
        public void FullStaffProfile_page_shows_the_profile()
        {
            LoginStaff();
            phone.Open("FullStaffProfile");
            var screen = phone.Screen();
            Assert.Contains("OKELLO JAMES", screen);
            Assert.Contains("PhD Computer Science", screen);
            Assert.Contains("NS0101234", screen);
            AssertPhoto(MobileConfig.MainCampusStaffPhotolink + "EMP0101_photo.jpg", "photos/staff/EMP0101_photo.jpg");
        }

        [Fact]
        public void MyPhone_shows_the_device_and_battery()
        {
            // Opens without any login.
            phone.Open("MyPhone");
            var screen = phone.Screen();
            Assert.Contains("Device Name :: Pixel 6", screen);
            Assert.Contains("Platform :: Android", screen);
            Assert.Contains("Battery :: 80%", screen);
        }

        [Fact]
        public void No_connection_shows_the_popup_until_tapped()
        {
            OpenMyAccount("2301103045", "amina123");
            phone.Tap("Change Pasword");
            // Going offline after the page opens makes the submit show pop_nointernet instead of
            // changing the password.
            phone.Online = false;
            phone.Type("txt_curpassword", "amina123");
            phone.Type("txt_newpassword", "x");
            phone.Type("txt_confirmpassword", "x");
            phone.Tap("Change Password");
            Assert.IsType<pop_nointernet>(phone.Page);
            // Tapping the icon returns to the form. The internet preference reads "-" and the
            // server password is unchanged.
            phone.Tap("icon_internet");
            Assert.IsType<ChangePassword>(phone.Page);
            Assert.Equal("-", Pref("internet"));
            Assert.Equal("amina123", (string)User("2301103045")["password"]);
        }

        /// <summary>
        /// Returns the server-side user record by number; tests edit the returned object to change
        /// the user as the server sees it.
        /// </summary>
        Newtonsoft.Json.Linq.JObject User(string no) => Server.AccountApi.User(Store, no);
    }
}
