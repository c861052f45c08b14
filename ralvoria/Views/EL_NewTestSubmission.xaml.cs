/*
 * Lets a student pick one file, upload it as a test submission, and list, view or delete earlier
 * submissions. Picking a file reads it fully into fileData and switches the bottom button from
 * "Close" to "Upload". The button then posts those bytes as multipart form data and refreshes the
 * list. The list comes from a server query whose JSON is cached in the "stud_Test_submitted"
 * preference, and DisplayResults rebuilds the ListView from that cache, so the last stored list
 * still shows when a refresh fails. The "lockStatus" preference blocks browsing and deleting.
 */
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;


namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_NewTestSubmission : ContentPage
    {

        /// <summary>
        /// Shared client used by the refresh and delete requests; PostFile creates its own client
        /// so it can set an infinite timeout.
        /// </summary>
        private HttpClient client = new HttpClient();
        private string media_type = "";
        StreamContent fileStream;
        string uploaded_filename;
        /// <summary>
        /// Entire content of the picked file, filled by cmdBrowse_Clicked and read by PostFile;
        /// stays null until a file has been picked.
        /// </summary>
        byte[] fileData;
        public EL_NewTestSubmission()
        {
            InitializeComponent();
            // The page starts in the "Close" state, so a tap before any file is picked pops the
            // page instead of uploading.
            cmdAddNew.BackgroundColor = Color.Red;
            cmdAddNew.Text = "Close";
            EL_Headers head = new EL_Headers();
            lbl_headerText.Text = head.class_header ?? "";
            // The lock is read once, at construction, and only disables browsing here; deletion
            // checks the lock again when an item is tapped.
            if (Preferences.Get("lockStatus", "-") == "Locked")
            {
                UserDialogs.Instance.Toast("Submission is locked. View Only Allowed");
                cmdBrowse.IsEnabled = false;
            }
        }


        #region Helpers
        /// <summary>
        /// Helper method to check for online connectivity
        /// </summary>
        public static Boolean IsNetworkConnected()
        {
            // Only full Internet access counts, so constrained or local-only access also returns
            // false and shows the toast.
            bool isNetworkUp = Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet;

            // Return result
            if (isNetworkUp == false)
            {
                UserDialogs.Instance.Toast("Please check you internet connection");
            }

            return isNetworkUp;


        }



        private async void cmdAddNew_Clicked(object sender, EventArgs e)
        {

            // The button text doubles as state: "Upload" means a picked file is waiting to be
            // sent.
            if (cmdAddNew.Text != "Close")
            {
                using (UserDialogs.Instance.Loading("Uploading...", null, "Cancel", true))
                {
                    if (IsNetworkConnected())
                    {
                        // The refresh below runs even when offline or when the upload failed; it
                        // then alerts on its own and redraws from the cache.
                        await PostFile();
                    }


                    //Refresh submissions
                    await RefreshTestSubmissions();
                }
            }
            else
            {

                await Navigation.PopAsync();
            }

        }

        private async Task PostFile()
        {
            string _uri = "";
            try
            {

                using (HttpClient client = new HttpClient())
                {
                    using (var content = new MultipartFormDataContent())
                    {
                        // The file goes out under the form field "file", named after the picked
                        // file's name shown in txt_filepath.
                        var fileStream = new StreamContent(new MemoryStream(fileData));
                        fileStream.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data")
                        {
                            Name = "file",
                            FileName = txt_filepath.Text
                        };
                        fileStream.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                        content.Add(fileStream, "file");

                        // Removes the default 100-second HttpClient timeout so long uploads are
                        // not cut off.
                        client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                        // Only the title is URL-escaped, for example "Quiz 1" becomes
                        // comments=Quiz%201; id and username are inserted as stored. The campus
                        // default here is "" rather than the "-" used elsewhere.
                        _uri = (MobileConfig.GetWebAddress(Preferences.Get("campus", "")) + "ContentUpload.aspx") + String.Format("?type=TestSubmission&comments={0}&id={1}&username={2}", Uri.EscapeDataString(txtTitle.Text ?? ""), Preferences.Get("cwid", "-"), Preferences.Get("userno", "-"));

                        var response = await client.PostAsync(_uri, content);
                        if (response.IsSuccessStatusCode)
                        {
                            // Resetting to "Close" makes the next tap leave the page instead of
                            // sending the same bytes again; fileData itself is kept.
                            cmdAddNew.Text = "Close";
                            string responseContent = await response.Content.ReadAsStringAsync();
                            // The server's reply text is shown as a toast on the UI thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                UserDialogs.Instance.Toast(responseContent);
                            });
                        }
                        else
                            UserDialogs.Instance.Alert("General Error: " + response.ReasonPhrase);
                    }
                }



            }
            catch (Exception ex)
            {
                // The button keeps "Upload" after an exception, so the user can retry with the
                // same bytes.
                UserDialogs.Instance.Alert("General Error: " + ex.Message);
            }



        }


        private async void cmdBrowse_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The inner handler shows picker and read errors as a page alert; the outer
                // handler catches anything thrown while showing that alert.
                try
                {
                    var result = await FilePicker.PickAsync();

                    // A null result means the picker was cancelled, and the page state is left
                    // unchanged.
                    if (result != null)
                    {
                        txt_filepath.Text = result.FileName;
                        cmdAddNew.Text = "Upload";
                        using (var memoryStream = new MemoryStream())
                        {

                            // The whole file is copied into memory before upload.
                            using (var stream = await result.OpenReadAsync())
                                await stream.CopyToAsync(memoryStream);
                            fileData = memoryStream.ToArray();
                        }


                    }

                }
                catch (Exception ex)
                {
                   await DisplayAlert("Alert", ex.Message, "OK");
                }
            }
            catch (Exception fb)
            {
                UserDialogs.Instance.Alert("Exception choosing file: " + fb.ToString());
            }
        }

        /// <summary>
        /// Downloads the submission list, stores the raw JSON in preferences, then redraws.
        /// DisplayResults runs again at the end in every case, so on failure the cached list is
        /// still shown.
        /// </summary>
        protected async Task RefreshTestSubmissions()
        {

            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {

                        string _uri = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) +
                               string.Format("stud_api.aspx?data=StudTestSubmissions&id={0}&username={1}",
                                                                        Preferences.Get("cwid", "0"),
                                                                        Preferences.Get("userno", "0"));
                        var result = await client.GetStringAsync(_uri);
                        // The cache survives app restarts, so the list can show before any new
                        // download.
                        Preferences.Set("stud_Test_submitted", result);
                        DisplayResults();

                    }
                    catch (Exception err)
                    {
                        UserDialogs.Instance.Alert("General Error: " + err.Message);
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

            DisplayResults();
        }

        /// <summary>
        /// Deletes by id and file name, then refreshes the list before toasting the server's reply.
        /// The file name is not escaped. When offline, the no-internet popup appears only if the
        /// "internet" preference is unset.
        /// </summary>
        private async Task DeleteTestSubmission(int id, string filename)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {

                    using (UserDialogs.Instance.Loading("Deleting..."))
                    {
                        string _uri = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) +
                                   string.Format("stud_api.aspx?data=DeleteTest&id={0}&fname={1}",
                                                                            id,
                                                                            filename);
                        var result = await client.GetStringAsync(_uri);

                        await RefreshTestSubmissions();
                        UserDialogs.Instance.Toast(result);

                    }
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("General Error: " + ex.Message);
                }

            }
            else
            {
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }

            }
        }



        /// <summary>
        /// Refreshes the list behind a loading dialog each time the page appears; base.OnAppearing
        /// runs after the refresh finishes.
        /// </summary>
        protected override async void OnAppearing()
        {

            using (UserDialogs.Instance.Loading("Loading..."))
            {

                await RefreshTestSubmissions();
            }
            base.OnAppearing();
        }

        private void DisplayResults()
        {
            try
            {
                // A missing cache falls back to "[]", giving an empty list. A cached "null" or
                // malformed JSON throws, the exception is swallowed, and the previous ItemsSource
                // stays in place.
                var submissions = JsonConvert.DeserializeObject<List<EL_TestSubmissionModel>>(Preferences.Get("stud_Test_submitted", "[]"));
                lv_TestSubmissions.ItemsSource = new List<EL_TestSubmissionModel>(submissions);


            }
            catch (Exception)
            {

            }
        }


        private async void lv_TestSubmissions_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            EL_TestSubmissionModel Item = (EL_TestSubmissionModel)e.Item;
            // The action sheet returns the chosen button's text, or "Cancel", which matches
            // neither branch below.
            var action = await DisplayActionSheet("Test Document", "Cancel", null, "View Document", "Delete Document");
            if (action == "Delete Document")
            {
                // The lock is read again at tap time, so a change since the page opened is
                // respected.
                if (Preferences.Get("lockStatus", "-") != "Locked")
                {
                    if (await DisplayAlert("Delete File?", "", "Yes", "No") == true)
                    {

                        using (UserDialogs.Instance.Loading("Deleting..."))
                        {
                            await DeleteTestSubmission(Item.id, Item.doc_name);
                        }

                    }
                }
                else
                {
                    UserDialogs.Instance.Toast("Deletion is denied. View Only Allowed");
                }
            }
            else if (action == "View Document")
            {
                // The document link is the campus coursework address plus the stored doc_name,
                // opened in the device's browser.
                var uri = new Uri(MobileConfig.GetCourseWorkLink(Preferences.Get("campus", "-")) + Item.doc_name);
                await OpenBrowserAsync(uri);

            }

        }

        public async Task OpenBrowserAsync(Uri uri)
        {
            await Launcher.OpenAsync(uri);
        }


        /// <summary>
        /// Handles pull-to-refresh; the spinner is cleared only after the refresh completes, whose
        /// errors are already reported inside it.
        /// </summary>
        private async void lv_TestSubmissions_Refreshing(object sender, EventArgs e)
        {
            await RefreshTestSubmissions();
            lv_TestSubmissions.IsRefreshing = false;
        }
        #endregion
    }
}
