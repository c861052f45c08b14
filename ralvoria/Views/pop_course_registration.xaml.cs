/*
 * Shows a popup listing the courses a student can register for in one academic year and semester,
 * either regular or retake depending on the type passed in. On appearing, it fetches the matching
 * list from the campus web service, stores the raw JSON under the "regcourseslist" preference, and
 * binds the parsed list to the list view. Tapping a course asks for confirmation, calls the
 * matching register endpoint, shows the reply and reloads the list. The list view always renders
 * whatever JSON was last stored under that preference, so it can show cached data when the fetch
 * is skipped or fails.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Net;

using ZXing.Net.Mobile.Forms;
using ZXing;
using ZXing.Common;

using ralvoria.Libraries;
using ralvoria.Model;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pop_course_registration : PopupPage
    {
        /// <summary>
        /// Request URLs read the student number from the "userno" preference, not from this field.
        /// </summary>
        string regno;
        string acadyear;
        string semester;
        /// <summary>
        /// "Regular" selects the regular endpoints; any other value, including null, selects the
        /// retake ones.
        /// </summary>
        string type;
        /// <summary>
        /// One client is reused for every request this popup makes.
        /// </summary>
        HttpClient _client = new HttpClient();
        public pop_course_registration(string reg, string acad, string sem, string typ)
        {
            InitializeComponent();

            regno = reg;
            acadyear = acad;
            semester = sem;
            type = typ;

            // The comparison is exact and case-sensitive, so "regular" would get the retake header
            // and the retake endpoints.
            if (typ == "Regular")
            {
                lbl_header.Text = "AVAILABLE REGULAR COURSES";
            }
            else
            {
                lbl_header.Text = "AVAILABLE RETAKE|TAKE COURSES";
            }
            UserDialogs.Instance.Alert("Info: Tap a course unit to register", "Course Registration");
        } 
        protected override async void OnAppearing()
        {
            // The loading mask stays up until both the fetch and the list binding finish, because
            // the using block disposes it only after the await completes.
            using (UserDialogs.Instance.Loading(title: "Loading...", cancelText: null, maskType: MaskType.Clear))
            {
                if (type == "Regular")
                {
                    await RefreshCourses();
                }
                else
                {
                    await RefreshRetakeCourses();
                }
            }
            base.OnAppearing();
        }
        protected override async void OnDisappearing()
        {
            // On closing, the list reloads from the regular endpoint whatever the type is. This
            // overwrites the shared "regcourseslist" cache with regular courses.
            await RefreshCourses();
            base.OnDisappearing();
        }
        private async void lv_available_courses_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The cast relies on the list view being bound to RegistrationCourseModel items by the
            // refresh methods.
            RegistrationCourseModel coursedata = (RegistrationCourseModel)e.Item;
            if (await DisplayAlert("Confirmation", $"Do you want to Register {coursedata.course_name}?", "Yes", "No"))
            {
                using (UserDialogs.Instance.Loading(title: "Registering...", cancelText: null, maskType: MaskType.Clear))
                {
                    if (type == "Regular")
                    {
                        await AddCourse(coursedata.course_id);
                    }
                    else
                    {
                        await AddRetake(coursedata.course_id);
                    }
                }
            }
            return;
        }
        protected async Task AddCourse(string courseID)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // Query values are inserted as they are, with no URL encoding.
                    string uri = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + $"DataFinder.aspx?dataFormat=regularregister&regno={Preferences.Get("userno", "-")}&acad={acadyear}&sem={semester}&courseID={courseID}";
                    string response = await _client.GetStringAsync(uri);

                    // Success is judged only by the substring "Registered" in the reply, and the
                    // server's own text is shown. Any other reply, such as an error page, gets the
                    // generic message.
                    if (response.Contains("Registered"))
                    {
                        await DisplayAlert("NORNETOR Mobile", response, "OK");
                    }
                    else
                    {
                        await DisplayAlert("NORNETOR Mobile", "An Error Occurred. Try again", "OK");
                    }
                    // This refresh sits inside the try block, so a failed request skips it.
                    // AddRetake refreshes after its try block in every case.
                    await RefreshCourses();

                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }
            }
            else
            {
                // "-" is the default returned when the key is absent, so the no-internet popup
                // appears only when that preference is unset.
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
        }
        protected async Task RefreshCourses()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string uri = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + $"DataFinder.aspx?dataFormat=regcourses&acad={acadyear}&sem={semester}&regno={Preferences.Get("userno", "-")}";
                    string response = await _client.GetStringAsync(uri);

                    // The raw response is cached without checking it, and parsing happens below.
                    // If the server returns non-JSON text, parsing fails each time until a later
                    // fetch replaces it.
                    Preferences.Set("regcourseslist", response);
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }
            }
            else
            {
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
            // This runs even when offline or after a fetch error. It falls back to the cached
            // JSON, or to "[]", which gives an empty list.
            try
            {
                // A cached JSON "null" makes DeserializeObject return null. The List constructor
                // then throws ArgumentNullException, which the catch below reports as a data
                // error.
                List<RegistrationCourseModel> _data = new List<RegistrationCourseModel>(JsonConvert.DeserializeObject<List<RegistrationCourseModel>>(Preferences.Get("regcourseslist", "[]")));
                lv_available_courses.ItemsSource = _data;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Warning", "Data Error! " + ex.Message, "OK");
            }
            return;
        }
        private async void cmdClose_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }
        protected async Task AddRetake(string courseID)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string uri = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + $"DataFinder.aspx?dataFormat=retakeregister&regno={Preferences.Get("userno", "-")}&acad={acadyear}&sem={semester}&courseID={courseID}";
                    string response = await _client.GetStringAsync(uri);
                    if (response.Contains("Registered"))
                    {
                        await DisplayAlert("NORNETOR Mobile", response, "OK");
                    }
                    else
                    {
                        await DisplayAlert("NORNETOR Mobile", "An Error Occurred. Try again", "OK");
                    }
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }
            }
            else
            {
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
            // This runs after success, failure or the offline branch alike, so the list is always
            // rebuilt from the cache.
            await RefreshRetakeCourses();
        }
        protected async Task RefreshRetakeCourses()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string uri = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + $"DataFinder.aspx?dataFormat=retakecourses&acad={acadyear}&sem={semester}&regno={Preferences.Get("userno", "-")}";
                    string response = await _client.GetStringAsync(uri);

                    // This uses the same key as the regular list, so each refresh replaces
                    // whatever list the other type stored.
                    Preferences.Set("regcourseslist", response);
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }
            }
            else
            {
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
            try
            {
                // The parsing and fallback behave exactly as in RefreshCourses.
                List<RegistrationCourseModel> _data = new List<RegistrationCourseModel>(JsonConvert.DeserializeObject<List<RegistrationCourseModel>>(Preferences.Get("regcourseslist", "[]")));
                lv_available_courses.ItemsSource = _data;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Warning", "Data Error! " + ex.Message, "OK");
            }
            return;
        }
    }
}
