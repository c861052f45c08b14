/*
 * Shows a course's tests, fetched from a campus web API, cached as JSON in Preferences under
 * "test_json", and bound to the list view. OnAppearing and pull-to-refresh both run
 * RefreshTestList, which downloads when online, and RefreshData, which rebinds from the cache.
 * Which API, which action sheet and whether the add button shows all follow the stored "role",
 * where only "Student" differs. Each tapped action stores the test's id, and for some actions more
 * fields, in Preferences just before pushing the next page.
 */
namespace ralvoria.Views {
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
    
    
    public partial class EL_TestList : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// One client per page instance serves both the list fetch and DeleteTest.
        /// </summary>
        private HttpClient _client = new HttpClient();
        
        public EL_TestList() {
            InitializeComponent();
            EL_Headers headers = new EL_Headers();
            lbl_headerText.Text = headers.class_header ?? "";
            // A missing role reads as "-", so only an exact "Student" hides the add button; every
            // other value gets staff behaviour.
            if (Preferences.Get("role", "-") == "Student") {
                cmdAddNew.IsVisible = false;
            }
        }
        
        /// <summary>
        /// IsRefreshing is cleared only after the loading dialog closes; without this the
        /// pull-to-refresh spinner would keep turning.
        /// </summary>
        private async void lv_contentlist_Refreshing(object sender, EventArgs e) {
            using (UserDialogs.Instance.Loading("Loading...")) {
                await RefreshTestList();
            }
            lv_contentlist.IsRefreshing = false;
        }
        
        protected async Task RefreshTestList() {
            // Offline, nothing is fetched and RefreshData is not called here, and the popup
            // appears only while the "internet" preference is unset ("-").
            if (Connectivity.NetworkAccess == NetworkAccess.Internet) {
                try {
                    string url = "";
                    if (Preferences.Get("role", "-") == "Student") {
                        // Missing preferences are sent as their defaults, so a student with no
                        // stored "cid" requests cid=0.
                        url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("stud_api.aspx?data=TestList&cid={0}&username={1}&acad={2}&semester={3}", Preferences.Get("cid", "0"), Preferences.Get("userno", "0"), Preferences.Get("acad", "-"), Preferences.Get("sem", "0"));
                    } else {
                        url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("staff_api.aspx?data=TestList&cid={0}", Preferences.Get("cid", "0"));
                    }
                    string response = await _client.GetStringAsync(url);
                    // A reply containing "SORRY" is shown to the user and not cached, so the
                    // previous "test_json" stays in place.
                    if (response.Contains("SORRY")) {
                        await DisplayAlert("Caution!", response ?? "", "OK");
                    } else {
                        Preferences.Set("test_json", response);
                    }
                } catch (Exception) {
                }
                // Runs even when the fetch threw, because the empty catch swallows it; the list
                // then shows whatever JSON was cached last.
                RefreshData();
            } else if (Preferences.Get("internet", "-") == "-") {
                await Navigation.PushPopupAsync(new pop_nointernet(), true);
            }
        }
        
        private void RefreshData() {
            try {
                // With nothing cached, the "[]" default binds an empty list. A cached "null"
                // deserializes to null, the List constructor throws, and the catch shows the error
                // instead.
                List<EL_TestModel> tests = new List<EL_TestModel>(JsonConvert.DeserializeObject<List<EL_TestModel>>(Preferences.Get("test_json", "[]")));
                lv_contentlist.ItemsSource = tests;
            } catch (Exception) {
                // Not awaited, so the alert opens while ItemsSource is cleared.
                DisplayAlert("Display Error!", "Sorry. No Data Found", "OK");
                lv_contentlist.ItemsSource = null;
            }
        }
        
        protected override async void OnAppearing() {
            using (UserDialogs.Instance.Loading("Loading...")) {
                await RefreshTestList();
            }
            // When offline, RefreshTestList never calls RefreshData, so only this call shows
            // the cached list. When online, the list binds twice.
            RefreshData();
        }
        
        private async void lv_contentlist_ItemTapped(object sender, ItemTappedEventArgs e) {
            try {
                EL_TestModel item = (EL_TestModel)e.Item;
                string action = "";
                // Any role other than "Student" gets the management sheet.
                if (Preferences.Get("role", "-") != "Student") {
                    action = await DisplayActionSheet("Test Management", "Cancel", null, "Delete Test", "Edit Test", "Manage Attachments", "View Submissions");
                } else {
                    action = await DisplayActionSheet("Test Submission", "Cancel", null, "Submit Test", "View Attachments");
                }
                if (action == "Delete Test") {
                    // Answering No skips the delete and returns after only the toast.
                    if (await DisplayAlert("Delete Question?", "", "Yes", "No")) {
                        // DeleteTest overwrites "test_json" with its reply text; the refetch
                        // replaces that when online, and RefreshData rebinds either way.
                        await DeleteTest(item.id);
                        await RefreshTestList();
                        RefreshData();
                        return;
                    }
                    UserDialogs.Instance.Toast("Deletion Called!");
                    return;
                }
                if (action == "Edit Test") {
                    // EL_NewTest gets the test to edit through these preference keys. The date is
                    // stored as MM-dd-yyyy, as EL_CourseWork stores it, and the times as sortable
                    // text ("2024-03-14T17:30:00"), whose 24-hour time EL_NewTest matches.
                    Preferences.Set("cw_text", item.task_text);
                    // Fixed format strings keep the stored text independent of the device culture.
                    Preferences.Set("cw_date", item.deadline.ToString("MM-dd-yyyy"));
                    Preferences.Set("cwid", item.id.ToString());
                    Preferences.Set("s_time", item.start_time.ToString("s"));
                    Preferences.Set("e_time", item.end_time.ToString("s"));
                    await Navigation.PushAsync(new EL_NewTest());
                    return;
                }
                if (action == "View Submissions") {
                    Preferences.Set("cwid", item.id.ToString());
                    Preferences.Set("lockStatus", item.uploadStatus);
                    await Navigation.PushAsync(new EL_TestSubmissions());
                    return;
                }
                // Matches both "Manage Attachments" and "View Attachments", so both roles reach
                // the same page.
                if (action.Contains(" Attachments")) {
                    Preferences.Set("cwid", item.id.ToString());
                    await Navigation.PushAsync(new EL_TestAttachments());
                    return;
                }
                if (action == "Submit Test") {
                    // "lockStatus" carries the test's uploadStatus to the submission page, as in
                    // the View Submissions branch.
                    Preferences.Set("cwid", item.id.ToString());
                    Preferences.Set("lockStatus", item.uploadStatus);
                    await Navigation.PushAsync(new EL_NewTestSubmission());
                }
            } catch (Exception) {
            }
        }
        
        /// <summary>
        /// Sends the delete as a GET with the id in the query string; the server's reply text is
        /// both cached and shown as is.
        /// </summary>
        private async Task DeleteTest(int cwid) {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet) {
                try {
                    string url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("staff_api.aspx?data=DeleteTest&cwid={0}", cwid);
                    string response = await _client.GetStringAsync(url);
                    Preferences.Set("test_json", response);
                    await DisplayAlert("NORNETOR Mobile", response, "OK");
                } catch (Exception ex) {
                    // Failures are reported by message only and leave the cache untouched.
                    await DisplayAlert("NORNETOR Mobile", "Error!" + ex.Message, "OK");
                }
            } else if (Preferences.Get("internet", "-") == "-") {
                await Navigation.PushPopupAsync(new pop_nointernet(), true);
            }
        }
        
        public async Task OpenBrowserAsync(Uri uri) {
            // Hands the URI to the platform launcher, which opens it in the system's handler.
            await Launcher.OpenAsync(uri);
        }
        
        private void cmdAddNew_Clicked(object sender, EventArgs e) {
            // The editor takes any "cwid" but "0" as an edit; a test opened before leaves its id.
            Preferences.Set("cwid", "0");
            // Not awaited, so the handler returns before navigation completes.
            Navigation.PushAsync(new EL_NewTest());
        }
    }
}
