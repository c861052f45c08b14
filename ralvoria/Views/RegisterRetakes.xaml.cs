/*
 * Shows the student's retake course registrations for one academic year and semester, and lets the
 * student delete or add retakes. RefreshRegisteredCourses downloads the list as JSON when online
 * and stores it in the "myretakelist" preference, then rebuilds the list view from that stored
 * copy, so offline visits show the last fetched list. Page appearance, pull-to-refresh and
 * deletion all go through this refresh. Tapping a row asks for confirmation before the delete
 * request, and the add button opens a registration popup in "Retake" mode.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ralvoria.Model;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterRetakes : ContentPage
    {
        /// <summary>
        /// Set once by the constructor; acadyear and semester go into every request's query string.
        /// </summary>
        String regno = String.Empty;
        String acadyear = String.Empty;
        string semester = String.Empty;

        /// <summary>
        /// One client instance serves both the delete and list requests for the life of the page.
        /// </summary>
        HttpClient _client = new HttpClient();
        public RegisterRetakes(String reg, String acad, String sem)
        {
            InitializeComponent();
            regno = reg;
            acadyear = acad;
            semester = sem;
        }

        protected override async void OnAppearing()
        {
            try
            {
                // Disposing the loading dialog at the end of the block closes it after the
                // refresh, even when the refresh throws.
                using (UserDialogs.Instance.Loading("Loading..."))
                {
                    await RefreshRegisteredCourses();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Warning", "Data Error! " + ex.Message, "OK");
            }

            base.OnAppearing();
        }

        async void lv_registration_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            RegistrationCourseModel Course = new RegistrationCourseModel();
            Course = (RegistrationCourseModel)e.Item;
            // The two-button alert returns true only when "Yes" is chosen, so "No" leaves the
            // course untouched.
            if (await DisplayAlert("Warning", "Do you want to Delete " + Course.course_name + "?", "Yes", "No"))
            {
                await DeleteCourse(Course.course_id);
            }

        }

        protected async Task DeleteCourse(String courseID)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // The campus base address comes from the "campus" preference. The server's
                    // reply text is shown to the user as-is, as the outcome of the delete.
                    String courseWebPath = Libraries.MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + @"DataFinder.aspx?dataFormat=deleteretakecourse&regno=" + Preferences.Get("userno", "-") + "&acad=" + acadyear + "&sem=" + semester + "&csid=" + courseID;
                    String reply = await _client.GetStringAsync(courseWebPath);
                    await DisplayAlert("NORNETOR Mobile", reply, "OK");
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }
                await RefreshRegisteredCourses();
            }
            else
            {
                // The no-internet popup appears only while the "internet" preference is unset and
                // reads back as its "-" default; otherwise going offline is silent.
                if (Preferences.Get("internet", "-").Equals("-"))
                    await Navigation.PushPopupAsync(new pop_nointernet());
            }
            // This runs even after the refresh above, so an online delete fetches the list twice;
            // offline it redraws from the cached "myretakelist" copy.
            await RefreshRegisteredCourses();

        }

        protected async Task RefreshRegisteredCourses()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    String courseWebPath = Libraries.MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + @"DataFinder.aspx?dataFormat=studretakes&acad=" + acadyear + "&sem=" + semester + "&regno=" + Preferences.Get("userno", "-");
                    String RegisteredCourses = await _client.GetStringAsync(courseWebPath);
                    // The cache is overwritten only after a successful download, so a failed
                    // request leaves the previous list in place.
                    Preferences.Set("myretakelist", RegisteredCourses);
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }
            }
            else
            {
                if (Preferences.Get("internet", "-").Equals("-"))
                    await Navigation.PushPopupAsync(new pop_nointernet());
            }

            try
            {
                // The "[]" default makes a first offline visit produce an empty list and show
                // panel_blank. A cached "null" would deserialize to null and make the List
                // constructor throw, which is caught below.
                List<RegistrationCourseModel> courses = new List<RegistrationCourseModel>(JsonConvert.DeserializeObject<List<RegistrationCourseModel>>(Preferences.Get("myretakelist", "[]")));
                lv_registration.ItemsSource = courses;
                if (courses.Count == 0)
                {
                    panel_blank.IsVisible = true;
                }
                else
                {
                    panel_blank.IsVisible = false;
                }
                // Stops the pull-to-refresh spinner; this step is skipped when parsing throws.
                lv_registration.IsRefreshing = false;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Warning", "Data Error! " + ex.Message, "OK");
            }

        }

        private async void cmdRegisterCourse_Clicked(object sender, EventArgs e)
        {
            // The student number comes from the "userno" preference, and "Retake" tells the popup
            // which kind of registration to make.
            await Navigation.PushPopupAsync(new pop_course_registration(Preferences.Get("userno", "-"), acadyear, semester, "Retake"));
        }

        async private void lv_registration_Refreshing(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshRegisteredCourses();
            }

        }

        private void txt_regCourses_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The register button stays hidden until the student picks an entry in txt_regCourses.
            cmdRegisterCourse.IsVisible = true;
        }
    }
}
