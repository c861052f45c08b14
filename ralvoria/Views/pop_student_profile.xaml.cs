/*
 * Shows the signed-in student's profile in a popup, keyed by the "campus" and "userno"
 * preferences. On appearing, it first draws whatever profile JSON is cached under "stud_json". It
 * then downloads fresh JSON under a loading dialog, replaces the cache and draws again. The
 * refresh button repeats the download, and the close button dismisses the popup. Download and
 * display errors are swallowed, so the page keeps showing its previous values.
 */
using ralvoria.Libraries;
using ralvoria.Model;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pop_student_profile : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// One client per page instance, reused by every refresh.
        /// </summary>
        HttpClient _client = new HttpClient();

        public pop_student_profile()
        {
            InitializeComponent();
            // The photo name is the user number plus "_photo.jpg"; user "123" gives
            // "123_photo.jpg", and a missing number gives "-_photo.jpg".
            img_profilepic.Source = ImageSource.FromUri(new Uri(MobileConfig.GetPhotoAddress(Xamarin.Essentials.Preferences.Get("campus", "-")) + Xamarin.Essentials.Preferences.Get("userno", "-") + "_photo.jpg"));
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Cached data shows at once, before the network call; with no cache, "[]" yields an
            // empty list and the fields stay blank.
            ProfileDisplay();

            // The dialog closes when the using block ends, which is after the fetch finishes or
            // fails.
            using (Acr.UserDialogs.UserDialogs.Instance.Loading("Loading...", null, null, true, null))
            {
                await RefreshStudentProfile();
            }
        }

        private async void cmdRefresh_Clicked(object sender, EventArgs e)
        {
            using (Acr.UserDialogs.UserDialogs.Instance.Loading("Loading...", null, null, true, null))
            {
                await RefreshStudentProfile();
            }
        }

        protected async System.Threading.Tasks.Task RefreshStudentProfile()
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    string _url = MobileConfig.GetWebAddress(Xamarin.Essentials.Preferences.Get("campus", "-")) + string.Format("DataFinder.aspx?dataFormat=studentprofile&regno=" + Xamarin.Essentials.Preferences.Get("userno", "-"));
                    // The cache is overwritten only after a successful download, so a failed
                    // request leaves the old profile in place.
                    Xamarin.Essentials.Preferences.Set("stud_json", await _client.GetStringAsync(_url));
                    ProfileDisplay();
                }
                catch (Exception ex)
                {
                    // Unable to fetch / refresh student profile
                }
            }
            else
            {
                // When offline, the no-internet popup appears only while the "internet" preference
                // is unset and reads as "-".
                if (Xamarin.Essentials.Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
        }

        private void ProfileDisplay()
        {
            try
            {
                // Only the first record is displayed, and an empty list throws into the catch
                // below.
                List<StudentModel> result = Newtonsoft.Json.JsonConvert.DeserializeObject<List<StudentModel>>(Xamarin.Essentials.Preferences.Get("stud_json", "[]"));
                List<StudentModel> StudentData = new List<StudentModel>(result);
                txt_profile_username.Text = "WELCOME " + StudentData[0].stud_name;
                txt_regno.Text = StudentData[0].stud_reg_no;
                txt_profile_phone.Text = StudentData[0].stud_phone;
                txt_profile_email.Text = StudentData[0].stud_email;
                // For example, this format gives "05 March, 2001".
                txt_birthdate.Text = StudentData[0].stud_birthdate.ToString("dd MMMM, yyyy");
                txt_gender.Text = StudentData[0].stud_sex;
                txt_nationality.Text = StudentData[0].stud_nationality;
                txt_session.Text = StudentData[0].stud_session;
                txt_prog.Text = StudentData[0].PROG_NAME;
                txt_specialisation.Text = StudentData[0].SPEC_NAME;
                txt_hall.Text = StudentData[0].stud_hall;
                txt_religion.Text = StudentData[0].stud_religion;
            }
            catch (Exception ex)
            {
                // unable to set profile data
            }
        }

        private async void cmdClose_Clicked(object sender, EventArgs e)
        {
            // Removes this popup from the popup stack.
            await Navigation.PopPopupAsync();
        }
    }
}
