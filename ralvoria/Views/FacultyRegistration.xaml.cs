/*
 * Shows a student's registered courses for one academic year and semester, and sends a faculty
 * registration request for a year of study. The period and year come from the constructor and are
 * reused by both the course query and the registration. OnAppearing reloads the courses each time
 * the page shows; the reply is cached in preferences and the list is bound from that cache. When
 * registration gets a reply, that reply is shown and the page pops back to the previous page.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ralvoria.Libraries;
using ralvoria.Model;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FacultyRegistration : ContentPage
    {
        HttpClient _client = new HttpClient();
        string acadyear, semester;
        int _cyear;
        /// <summary>
        /// cyear is the year of study sent with the registration. acadyear and semester select both
        /// the listed courses and the registration.
        /// </summary>
        public FacultyRegistration(string acadyear, string semester, int cyear)
        {
            InitializeComponent();
            this.acadyear = acadyear;
            this.semester = semester;
            _cyear = cyear;
            lbl_header.Text = "FACULTY REGISTRATION\n" + acadyear + ", SEMESTER " + semester + ", YEAR " + cyear;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshRegisteredCourses();
            }
        }

        /// <summary>
        /// The same list and cache ("mycourseslist") as RegisterCourseUnits.
        /// </summary>
        protected async Task RefreshRegisteredCourses()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // The placeholders are out of order: {0}, the user number, is placed last as
                    // regno, after acad and sem.
                    string url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) +
                        string.Format("DataFinder.aspx?dataFormat=studcourses&acad={1}&sem={2}&regno={0}", Preferences.Get("userno", "-"), acadyear, semester);
                    // On a fetch error the cache keeps its previous content, so the list below
                    // shows the last stored courses.
                    Preferences.Set("mycourseslist", await _client.GetStringAsync(url));
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }
            }
            else if (Preferences.Get("internet", "-") == "-")
            {
                await Navigation.PushPopupAsync(new pop_nointernet());
            }
            try
            {
                // The deserialization sits in its own try block, so a malformed cache raises a
                // warning instead of an unhandled exception from OnAppearing.
                lv_regularCourses.ItemsSource = new List<RegistrationCourseModel>(JsonConvert.DeserializeObject<List<RegistrationCourseModel>>(Preferences.Get("mycourseslist", "[]")));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Warning", "Data Error! " + ex.Message, "OK");
            }
        }

        private async void cmdRegister_Clicked(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Stays null when the request fails. That skips the reply dialog and keeps the
                // page open.
                string reply = null;
                // The loading dialog closes before any reply alert appears, because the alert
                // follows this using block.
                using (UserDialogs.Instance.Loading("Registering..."))
                {
                    try
                    {
                        string url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) +
                            string.Format("DataFinder.aspx?dataFormat=facultyregistration&regno={0}&acad={1}&sem={2}&cyear={3}", Preferences.Get("userno", "-"), acadyear, semester, _cyear);
                        reply = await _client.GetStringAsync(url);
                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.Alert("Error! " + ex.Message);
                    }
                }
                if (reply != null)
                {
                    // The server's reply text is shown as-is, then the page returns to the course units.
                    await DisplayAlert("NORNETOR Mobile", reply, "OK");
                    await Navigation.PopAsync();
                }
            }
            else if (Preferences.Get("internet", "-") == "-")
            {
                // When offline, nothing is sent. The popup appears only while the "internet"
                // preference is unset.
                await Navigation.PushPopupAsync(new pop_nointernet());
            }
        }
    }
}
