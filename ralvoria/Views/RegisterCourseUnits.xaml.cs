/*
 * Shows a student's registered course units for one academic year and semester, lets the student
 * delete them, and leads on to adding units or to faculty registration. RefreshRegisteredCourses
 * fetches the list from the campus web address when online and caches the raw reply in the
 * "mycourseslist" preference. The list view is always filled from that cache, so offline it shows
 * the last reply fetched. Deleting a unit and opening faculty registration both run the refresh
 * first or afterwards, through the one HttpClient the page holds.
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
    public partial class RegisterCourseUnits : ContentPage
    {
        /// <summary>
        /// The fetch and the delete requests both use this one client for as long as the page
        /// exists.
        /// </summary>
        HttpClient _client = new HttpClient();
        /// <summary>
        /// The academic year and semester go into the list query and are passed on to the add-units
        /// popup and to FacultyRegistration.
        /// </summary>
        string regno, acadyear, semester;
        /// <summary>
        /// Used only as an argument to FacultyRegistration.
        /// </summary>
        int _cyear;
        public RegisterCourseUnits(string reg, string acad, string sem, int cyear)
        {
            InitializeComponent();
            this.regno = reg;
            this.acadyear = acad;
            this.semester = sem;
            _cyear = cyear;

            UserDialogs.Instance.Toast("Info: Pull list downwards to refresh");
            lbl_header.Text = "COURSE UNITS AND FACULTY REGISTRATION" + "\n" + acad + ", SEMESTER " + sem;
        }
        /// <summary>
        /// The list reloads each time the page appears, and base.OnAppearing runs only after that
        /// finishes or fails.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                await RefreshRegisteredCourses();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Warning", "Data Error! " + ex.Message, "OK");
            }
            base.OnAppearing();
        }

        /// <summary>
        /// Tapping any row asks whether to delete it, and the server deletes it by the row's id.
        /// </summary>
        async void lv_regularCourses_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            RegistrationCourseModel Course = (RegistrationCourseModel)e.Item;
            var answer = await DisplayAlert("Warning", string.Format("Do you want to Delete {0}?", Course.course_name), "Yes", "No");
            if (answer)
            {
                await DeleteCourse(Course.id);
            }
        }

        /// <summary>
        /// The loading dialog stays open until the using block ends, which covers both the fetch
        /// and the rebuild from cache.
        /// </summary>
        protected async Task RefreshRegisteredCourses()
        {
            using (UserDialogs.Instance.Loading("Loading...", null, null, true, null))
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        // The format fills {0} with the "userno" preference, {1} with the academic
                        // year and {2} with the semester, so acad "A1" and sem "2" give
                        // "...acad=A1&sem=2&regno=" followed by that preference.
                        String _url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) +
                        string.Format("DataFinder.aspx?dataFormat=studcourses&acad={1}&sem={2}&regno={0}", Preferences.Get("userno", "-"), acadyear, semester);

                        var result = await _client.GetStringAsync(_url);

                        // The reply is cached before it is parsed, so a bad reply replaces the
                        // cache and then fails in the parse below. A failed request leaves the old
                        // cache in place.
                        Preferences.Set("mycourseslist", result);
                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.Alert("Error! " + ex.Message);
                    }
                }
                else
                {
                    // The no-internet popup appears only while the "internet" preference is unset,
                    // which reads as its "-" default.
                    if (Preferences.Get("internet", "-").Equals("-"))
                    {
                        await Navigation.PushPopupAsync(new Views.pop_nointernet());
                    }
                }

                try
                {
                    // If nothing has ever been cached, the "[]" default gives an empty list, which
                    // shows the blank panel.
                    List<RegistrationCourseModel> myList = new List<RegistrationCourseModel>(JsonConvert.DeserializeObject<List<RegistrationCourseModel>>(Preferences.Get("mycourseslist", "[]")));
                    lv_regularCourses.ItemsSource = myList;
                    // This stops the spinner left by a pull-to-refresh.
                    lv_regularCourses.IsRefreshing = false;
                    if (myList.Count == 0)
                    {
                        panel_blank.IsVisible = true;
                    }
                    else
                    {
                        panel_blank.IsVisible = false;
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Warning", "Data Error! " + ex.Message, "OK");
                }
            }
        }
        /// <summary>
        /// No request is sent and no refresh runs when there is no internet.
        /// </summary>
        protected async Task DeleteCourse(string _id)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    String _url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) +
                   string.Format("DataFinder.aspx?dataFormat=deleteregcourse&_id={0}", _id);

                    var result = await _client.GetStringAsync(_url);
                    // The server's reply text is shown to the user as it is.
                    await DisplayAlert("NORNETOR Mobile", result, "OK");
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }
                // The refresh also runs after a failed delete, so the list shows what the server
                // now holds.
                await RefreshRegisteredCourses();

            }
            else
            {
                if (Preferences.Get("internet", "-").Equals("-"))
                {
                    await Navigation.PushPopupAsync(new Views.pop_nointernet());
                }
            }

        }
        async void cmdAddCourseUnits_Clicked(object sender, EventArgs e)
        {
            // The popup is opened for the "Regular" course type.
            await Navigation.PushPopupAsync(new pop_course_registration(Preferences.Get("userno", "-"), acadyear, semester, "Regular"));
        }
        async void lv_regularCourses_Refreshing(object sender, EventArgs e)
        {
            await RefreshRegisteredCourses();
        }
        async void cmdFaculty_Clicked(object sender, EventArgs e)
        {
            // The refresh comes first, so the check below uses the newest cached list.
            await RefreshRegisteredCourses();
            try
            {
                // A cached reply that is not a JSON list makes this parse throw; the catch below
                // shows it.
                List<RegistrationCourseModel> myList = new List<RegistrationCourseModel>(JsonConvert.DeserializeObject<List<RegistrationCourseModel>>(Preferences.Get("mycourseslist", "[]")));
                // For an empty list, character seven of "userno" is parsed as a digit; a value
                // shorter than seven characters or a non-digit there throws into the catch below.
                // Only values of 3 or less are blocked from faculty registration with no units.
                if ((myList.Count == 0) && Int32.Parse(Preferences.Get("userno","-").Substring(6, 1)) <= 3)
                {
                    UserDialogs.Instance.Alert("Error! Please Add Course Units first!", "NORNETOR Mobile", "OK");
                    return;
                }
                // A student with no units can reach this line only when the digit check above
                // gives more than 3.
                await Navigation.PushAsync(new FacultyRegistration(acadyear, semester, _cyear));
            }
            catch (Exception ex)
            {
                await DisplayAlert("NORNETOR Mobile ", "Error! " + ex.Message, "OK");
            }
        }
    }
}
