/*
 * Shows the signed-in student's profile. Data comes from a JSON string cached in Preferences under
 * "stud_json". The page first draws whatever is cached, then fetches fresh data over HTTP when
 * internet is available. It saves the response back to the same key and redraws, so the last good
 * profile still shows when offline.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FullStudentProfile : ContentPage
    {
        /// <summary>
        /// One client instance serves every refresh made by this page.
        /// </summary>
        readonly HttpClient _client = new HttpClient();

        public FullStudentProfile()
        {
            InitializeComponent();

            // The photo URL is the campus photo address, then the stored user number, then
            // "_photo.jpg"; missing preferences fall back to "-".
            img_profilepic.Source = ImageSource.FromUri(new Uri(MobileConfig.GetPhotoAddress(Preferences.Get("campus",
                "-")) + Preferences.Get("userno", "-") + "_photo.jpg"));
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The cached profile is drawn before the network call, so the page is filled while the
            // loading dialog is up.
            ProfileDisplay();
            using (UserDialogs.Instance.Loading("Loading...", null, null, true))
            {
                await RefreshStudentProfile();
            }
        }

        private async void cmdRefresh_Clicked(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Loading...", null, null, true))
            {
                await RefreshStudentProfile();
            }
        }

        protected async Task RefreshStudentProfile()
        {
            // A fetch only runs with full internet access; otherwise the no-internet popup shows
            // only while the "internet" preference is still "-".
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                try
                {
                    var url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) +
                                        string.Format("DataFinder.aspx?dataFormat=studentprofile&regno=" +
                                                      Preferences.Get("userno", "-"));

                    // The raw response is cached unchanged; ProfileDisplay parses it from
                    // Preferences instead of from a local variable.
                    Preferences.Set("stud_json", await _client.GetStringAsync(url));

                    ProfileDisplay();
                }
                catch (Exception)
                {
                }
            else if (Preferences.Get("internet", "-") == "-")
                await Navigation.PushPopupAsync(new pop_nointernet());
        }

        private void ProfileDisplay()
        {
            try
            {
                // With no cache the default "[]" gives an empty list, so stud[0] throws, the catch
                // swallows it, and the labels stay as they were.
                var stud = new List<StudentModel>(
                    JsonConvert.DeserializeObject<List<StudentModel>>(Preferences.Get("stud_json", "[]")));

                //displaying student profile
                txt_profile_username.Text = "WELCOME " + stud[0].stud_name;
                txt_regno.Text = stud[0].stud_reg_no;
                txt_profile_phone.Text = stud[0].stud_phone;
                txt_profile_email.Text = stud[0].stud_email;
                // For example, 5 March 2001 shows as "05 March, 2001".
                txt_birthdate.Text = stud[0].stud_birthdate.ToString("dd MMMM, yyyy");
                txt_gender.Text = stud[0].stud_sex;
                txt_nationality.Text = stud[0].stud_nationality;
                txt_session.Text = stud[0].stud_session;
                txt_prog.Text = stud[0].PROG_NAME;
                txt_specialisation.Text = stud[0].SPEC_NAME;
                txt_hall.Text = stud[0].stud_hall;
                txt_religion.Text = stud[0].stud_religion;
            }
            catch (Exception)
            {
            }
        }
    }
}
