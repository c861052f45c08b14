/*
 * Shows a list of test submissions that is fetched from the campus staff API and cached as JSON in
 * preferences. Appearing, pull-to-refresh and the status and stream handlers all go through
 * RefreshSubmissions, which stores the reply and then redraws from the cache. Searching filters
 * that same cached JSON instead of fetching again. Tapping an item opens its document in the
 * browser, or writes its id, comments and score to preferences and then opens the marking page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using ralvoria.Model;
using ralvoria.Libraries;
using Acr.UserDialogs;
using System.Net.Http;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Linq;

namespace ralvoria.Views
{
    public partial class EL_TestSubmissions : ContentPage
    {
        /// <summary>
        /// A single client per page instance is reused across every refresh.
        /// </summary>
        HttpClient _client = new HttpClient();
        public EL_TestSubmissions()
        {
            InitializeComponent();
            EL_Headers head = new EL_Headers();
            // A null header is shown as an empty label.
            lbl_headerText.Text = head.class_header ?? "";
        }

        public async Task OpenBrowserAsync(Uri uri)
        {
            await Launcher.OpenAsync(uri);
        }

        /// <summary>
        /// The cached list is redisplayed on every path, so a failed fetch still shows the last
        /// stored submissions.
        /// </summary>
        protected async Task RefreshSubmissions()
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        string campus = Preferences.Get("campus", "-");
                        // The test id comes from the stored "cwid" preference and defaults to "0"
                        // when none is stored.
                        string url = MobileConfig.GetWebAddress(campus) + $"staff_api.aspx?data=TestSubmissions&id={Preferences.Get("cwid", "0")}";
                        // A failed request or a non-success status throws here, so the inner catch
                        // alerts and the cached list from an earlier fetch stays in place.
                        string content = await _client.GetStringAsync(url);
                        // A "[]" reply is cached too, so another test's results do not stay on
                        // screen after the alert.
                        if (content != "[]")
                        {
                            // This preference is the only source DisplaySubmissions and Search read
                            // from.
                            Preferences.Set("test_submission_json", content);
                            DisplaySubmissions();
                        }
                        else
                        {
                            Preferences.Set("test_submission_json", content);
                            UserDialogs.Instance.Alert("No Results Found");
                        }

                        DisplaySubmissions();
                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.Alert("General Error: " + ex.Message);
                    }
                }
                else
                {
                    UserDialogs.Instance.Alert("No Internet Connection");
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert("Error! " + ex.Message);
            }

            this.DisplaySubmissions();
        }

        /// <summary>
        /// Being async void, the base call runs only after the refresh has finished.
        /// </summary>
        protected async override void OnAppearing()
        {
            // Disposing the loading dialog after the await hides it even when the refresh fails,
            // because RefreshSubmissions handles its own errors.
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshSubmissions();
            }
            base.OnAppearing();
        }

        private void DisplaySubmissions()
        {
            try
            {
                var submissions = new List<EL_TestSubmissionModel>(
                    JsonConvert.DeserializeObject<List<EL_TestSubmissionModel>>
                    (Preferences.Get("test_submission_json", "[]")));
                // If the cached text does not deserialize, the catch below leaves the previous
                // ItemsSource unchanged.
                lv_TestSubmissions.ItemsSource = submissions;
            }
            catch (Exception) { }
        }

        private async void lv_TestSubmissions_Refreshing(object sender, EventArgs e)
        {
            await RefreshSubmissions();
            // Clearing the flag after the await stops the pull-to-refresh spinner once the refresh
            // has finished.
            lv_TestSubmissions.IsRefreshing = false;
        }

        private async void onChangeStatus(object sender, EventArgs e)
        {
            // The sender is ignored, because the request is built only from the stored campus and
            // cwid preferences.
            await RefreshSubmissions();
        }

        private async void onChangeStream(object sender, EventArgs e)
        {
            await RefreshSubmissions();
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A null value becomes "", and Contains("") matches every item, so clearing the box
            // restores the full cached list.
            this.Search(e.NewTextValue ?? "");
        }

        private void Search(string searchText)
        {
            try
            {
                List<EL_TestSubmissionModel> submissions = new List<EL_TestSubmissionModel>(
                    JsonConvert.DeserializeObject<List<EL_TestSubmissionModel>>
                    (Preferences.Get("test_submission_json", "[]")));

                var filteredList = submissions
                .Where(c => (c.stud_name).Contains(searchText.ToUpper()) || (c.stud_reg_no).Contains(searchText.ToUpper()))
                    .ToList();
                lv_TestSubmissions.ItemsSource = filteredList;
            }
            catch (Exception) { }
        }

        private async void lv_TestSubmissions_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Cancel or dismissing the sheet matches neither branch, so nothing happens.
            var action = await DisplayActionSheet("Test Submissions", "Cancel", null, "View Document", "Submit Scores");
            if (action == "View Document")
            {
                var item = (EL_TestSubmissionModel)e.Item;
                // The document name is appended directly to the campus course-work link to form
                // the address.
                Uri uri = new Uri(MobileConfig.GetCourseWorkLink(Preferences.Get("campus", "-")) + item.doc_name);

                await OpenBrowserAsync(uri);
            }
            else if (action == "Submit Scores")
            {
                var item = (EL_TestSubmissionModel)e.Item;
                Preferences.Set("tsid", item.id.ToString());
                Preferences.Set("eval_comments", item.mark_comments);
                // Preferences hold strings here, so the id and score are stored as text.
                Preferences.Set("test_score", item.score.ToString());
                await Navigation.PushAsync(new EL_MarkTest());
            }

        }

        private void cmdClose_Clicked(object sender, EventArgs e)
        {
            // The pop is not awaited, so the handler returns before the page has closed.
            this.Navigation.PopAsync();
        }
    }
}
