/*
 * Shows the submissions for one coursework in a pull-to-refresh list, fetched as JSON from a
 * campus staff API. RefreshSubmissions writes the raw response to Preferences, and both the list
 * display and the search rebuild their rows from that cached string rather than from the network.
 * The campus and the coursework id are read from Preferences, so they must be set before this page
 * appears. Tapping a row asks for confirmation and then opens that row's document in the system
 * browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ralvoria.Model;
using ralvoria.Libraries;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_CourseworkSubmissions : ContentPage
    {
        /// <summary>
        /// One client per page instance, reused by every refresh.
        /// </summary>
        HttpClient _client = new HttpClient();
        
        public EL_CourseworkSubmissions()
        {
            InitializeComponent();
            var header = new ralvoria.Libraries.EL_Headers();
            // A null header text is shown as an empty label.
            this.lbl_headerText.Text = header.class_header ?? "";
        }

        public async Task OpenBrowserAsync(Uri uri)
        {
            await Launcher.OpenAsync(uri);
        }

        protected async Task RefreshSubmissions()
        {
            try
            {

                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    //Connection to internet is available
                    try
                    {
                        // When nothing is stored, campus defaults to "-" and cwid to "0", and the
                        // request is still built and sent with those values.
                        var campus_address  = MobileConfig.GetWebAddress(Preferences.Get("campus", "-"));
                        var address = campus_address+String.Format("staff_api.aspx?data=CourseWorkSubmissions&id={0}"
                           , Preferences.Get("cwid", "0"));                      
                       
                        // A non-success status makes GetStringAsync throw, which the catch below
                        // reports; the cache then keeps whatever list it held before.
                        string response = await _client.GetStringAsync(address);

                        // An empty array is written to the cache too: the cache key holds no
                        // coursework id, so another coursework's list would show here otherwise.
                        if (response != @"[]")
                        {
                            // The body is stored unparsed. If it is not a JSON list,
                            // DisplaySubmissions fails silently and the previous rows stay on
                            // screen.
                            Preferences.Set("coursework_submission", response);
                            DisplaySubmissions();         
                        }
                        else
                        {
                            Preferences.Set("coursework_submission", response);
                            UserDialogs.Instance.Alert("No Results Found");
                        }
                        // Runs after both branches, so on a "[]" response the list is cleared.
                        DisplaySubmissions();
                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.Alert("General Error: " + ex.Message);
                    }
                }
                else
                {
                    //No connection to internet
                    UserDialogs.Instance.Alert("No Internet Connection");
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert("Error! " + ex.Message);
            }
            // Also runs when offline or after an error, so the last cached list is still shown.
            DisplaySubmissions();
        }

        protected override async void OnAppearing()
        {
            // Disposing the loading dialog hides it once the refresh finishes, including when
            // RefreshSubmissions catches an error.
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshSubmissions();
            }
            // The base method is called only after the refresh and the loading dialog have
            // finished.
            base.OnAppearing();
        }

        private void DisplaySubmissions()
        {
            try
            {                
                // If nothing has been cached yet, the "[]" default gives an empty list.
                string response = Preferences.Get("coursework_submission", "[]");
                // A cached "null" deserializes to null and the List constructor throws. The catch
                // swallows this, so ItemsSource keeps its old value.
                var responseList = new List<EL_CourseworkSubmissionModel>(JsonConvert.DeserializeObject<List<EL_CourseworkSubmissionModel>>(response));
                lv_CourseWorkSubmissions.ItemsSource = responseList;
            }
            catch (Exception)
            {
            }
        }

        private async void lv_CourseWorkSubmissions_Refreshing(object sender, EventArgs e)
        {
            await RefreshSubmissions();
            // RefreshSubmissions handles its own errors, so this line is reached and the
            // pull-to-refresh spinner always stops.
            lv_CourseWorkSubmissions.IsRefreshing = false;
        }


        /// <summary>
        /// Only re-fetches the list. This handler reads no status value.
        /// </summary>
        private async void onChangeStatus(object sender, EventArgs e)
        {
            await RefreshSubmissions();
        }

        /// <summary>
        /// Only re-fetches the list. This handler reads no stream value.
        /// </summary>
        private async void onChangeStream(object sender, EventArgs e)
        {
            await RefreshSubmissions();
        }

        private void txtSearch_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // A null new text is treated as empty. Contains("") is true for every row, so clearing
            // the box restores the full list.
            Search(e.NewTextValue ?? "");
        }

        private void Search(string searchText)
        {
            try
            {                
                string response = Preferences.Get("coursework_submission", "[]");
                // Only the search text is upper-cased, not the fields. For example, "ann" becomes
                // "ANN", which matches "ANNA" but not "Anna".
                var responseList = new List<EL_CourseworkSubmissionModel>(JsonConvert.DeserializeObject<List<EL_CourseworkSubmissionModel>>(response));
                        // Keeps the rows whose name or registration number holds the typed text; a
                        // null field throws and the list is left unchanged.
                        responseList = responseList.Where(c => (c.stud_name).Contains((searchText).ToUpper())
               || (c.stud_reg_no).Contains((searchText).ToUpper()))
              .ToList();
                lv_CourseWorkSubmissions.ItemsSource = responseList;
            }
            catch (Exception)
            {
            }
        }

        private async void lv_CourseWorkSubmissions_ItemTapped(object sender, ItemTappedEventArgs e)
        {
         bool answer = await DisplayAlert("Coursework Submissions", "View Document?", "Yes", "No");
            if (answer == true)
            {
                var selectedItem = (EL_CourseworkSubmissionModel)e.Item;
                // The row's doc_name is appended directly to the campus coursework link, with no
                // separator or escaping added.
                var uri = new Uri(MobileConfig.GetCourseWorkLink(Preferences.Get("campus", "-")) + selectedItem.doc_name);
                await OpenBrowserAsync(uri);
            }
        }

        private void cmdClose_Clicked(object sender, EventArgs e)
        {
            // The pop is not awaited, so the handler returns before the page has left the
            // navigation stack.
            this.Navigation.PopAsync();
        }
    }
}
