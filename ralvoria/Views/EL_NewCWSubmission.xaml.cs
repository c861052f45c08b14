/*
 * Lets a student pick a file, upload it as a coursework submission in a multipart POST, and browse
 * their existing submissions with view and delete actions for each. The cmdAddNew button has two
 * modes keyed on its text: it starts as "Close", switches to "Upload" once a file is picked, and
 * returns to "Close" after a successful upload. Picked bytes wait in fileData until PostFile sends
 * them. RefreshCWSubmissions caches the submission list as raw JSON in Preferences under
 * "stud_CW_submitted", and DisplayResults fills the list view from that cache, so a failed fetch
 * still shows the last cached list. Campus, coursework id and user number are all read from
 * Preferences.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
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
    public partial class EL_NewCWSubmission : ContentPage
    {
       

        /// <summary>
        /// Shared client used by RefreshCWSubmissions and DeleteCW; PostFile builds its own
        /// short-lived client instead.
        /// </summary>
        HttpClient client = new HttpClient();
        private StreamContent fileStream;
        private string media_type = "", uploaded_filename;
        /// <summary>
        /// Whole contents of the most recently picked file, filled by cmdBrowse_Clicked and read by
        /// PostFile.
        /// </summary>
        byte[] fileData;
        public EL_NewCWSubmission()
        {
            InitializeComponent();
            // The button text doubles as the page's mode flag, which cmdAddNew_Clicked compares
            // against "Close".
            cmdAddNew.BackgroundColor = Color.Red;
            cmdAddNew.Text = "Close";

            Libraries.EL_Headers header = new Libraries.EL_Headers();
            // A null class header falls back to an empty label.
            lbl_headerText.Text = header.class_header ?? "";

        }


        /// <summary>
        /// Returns true only for full internet access; limited or local-only access counts as
        /// offline and also shows a toast.
        /// </summary>
        public static bool IsNetworkConnected()
        {
            var state = Connectivity.NetworkAccess == NetworkAccess.Internet;

            if (!state)
            { //user is not connected to internet
                UserDialogs.Instance.Toast("Please check you internet connection");
            }               

            return state;
        }

        private async void cmdAddNew_Clicked(object sender, EventArgs e)
        {
            if(cmdAddNew.Text != "Close")
            {

                using (UserDialogs.Instance.Loading("Uploading...", null, "Cancel"))
                {
                    if (IsNetworkConnected())
                    {
                        await PostFile();
                    }

                    // Runs whether or not the upload happened, so offline the user still gets
                    // RefreshCWSubmissions' alert and the cached list.
                    await RefreshCWSubmissions(); //reload new coursework submission

                }
            }
            else
            {
                await Navigation.PopAsync();
            }

        }

        /// <summary>
        /// Sends fileData as a single form part named "file", with the title, coursework id and
        /// user number as query parameters. Failures surface as alerts and are never rethrown to
        /// the caller.
        /// </summary>
        private async Task PostFile()
        {    
            string url = "";       

            try
            {
                using (var client = new HttpClient())
                {

                    using (var content = new MultipartFormDataContent())
                    {

                        var fileContent = new StreamContent(new MemoryStream(fileData));

                        fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                        {
                            Name = "file",
                            FileName = txt_filepath.Text,

                        };

                        fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                        content.Add(fileContent, "file");
                        // Lifts HttpClient's default 100-second limit so long uploads are not
                        // cancelled mid-transfer.
                        client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                        // Only the title is URL-escaped; missing cwid or userno preferences are
                        // sent as "-".
                        url = MobileConfig.GetWebAddress(Preferences.Get("campus", "")) + string.Format(@"ContentUpload.aspx?type=CourseWork&comments={0}&id={1}&username={2}", Uri.EscapeDataString(txtTitle.Text ?? ""), Preferences.Get("cwid", "-"), Preferences.Get("userno", "-"));
                        var response = await client.PostAsync(url, content);

                        if (response.IsSuccessStatusCode)
                        {
                            // Returning to Close mode makes the next tap leave the page rather
                            // than upload the same file again.
                            cmdAddNew.Text = "Close";
                            // The server's reply body is shown verbatim as the success toast.
                            string data = await response.Content.ReadAsStringAsync();

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                UserDialogs.Instance.Toast(data);
                            });
                        }
                        else
                            UserDialogs.Instance.Alert("General Error: " + response.ReasonPhrase);

                    }
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert("General Error: " + ex.Message);
            }

        }


        /// <summary>
        /// Shows the chosen file name, switches the button to Upload mode, then reads the whole
        /// file into memory. Inner errors go to a page alert, and anything escaping that goes to a
        /// dialog alert.
        /// </summary>
        private async void cmdBrowse_Clicked(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    var result = await FilePicker.PickAsync();
                    // A null result means the picker was dismissed, so the name, mode and previous
                    // fileData are left unchanged.
                    if (result != null)
                    {
                        txt_filepath.Text =  result.FileName;
                        cmdAddNew.Text = "Upload";

                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            using (Stream stream = await result.OpenReadAsync())
                                await stream.CopyToAsync(memoryStream);
                            fileData = memoryStream.ToArray();
                        }

                        if (fileData == null)
                        {
                            return;
                        }
                    }


                }
                catch (Exception ex)
                {
                    await DisplayAlert("Alert", ex.Message, "OK");

                }
            }
            catch (Exception ex2)
            {
                UserDialogs.Instance.Alert("Exception choosing file: " + ex2.ToString());
            }
        }

        /// <summary>
        /// Fetches the submission list and stores the raw response string in Preferences before
        /// showing it. DisplayResults runs again at the end on every path, so offline or failed
        /// refreshes still redraw the cached list.
        /// </summary>
        protected async Task RefreshCWSubmissions()
        {
            
            try
            {
                
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        
                        // Missing cwid or userno preferences are sent as "0" here, unlike the "-"
                        // used by PostFile.
                        string url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("stud_api.aspx?data=StudCWSubmissions&id={0}&username={1}", Preferences.Get("cwid", "0"), Preferences.Get("userno", "0"));
                        Preferences.Set("stud_CW_submitted", await client.GetStringAsync(url));

                        DisplayResults();     //update results on tableview
                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.Alert("General Error: " + ex.Message);
                    }
                }
                else
                {
                    //no internet connection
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
        /// Deletes through a GET carrying the record id and escaped file name, then refreshes the
        /// list before toasting the server's reply. When offline, the no-internet popup appears
        /// only if the "internet" preference is unset.
        /// </summary>
        private async Task DeleteCW(int id, string filename)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    using (UserDialogs.Instance.Loading("Deleting..."))
                    {
                        string url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("stud_api.aspx?data=DeleteCW&id={0}&fname={1}", id, Uri.EscapeDataString(filename ?? ""));
                        var content = await client.GetStringAsync(url);
                        await RefreshCWSubmissions(); //reload new coursework submission
                        UserDialogs.Instance.Toast(content);
                    }

                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("General Error: " + ex.Message);
                }
            }
            else
            {

                //Check internet connection
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
        }

       
        #region actions

        //before page appears
        protected override async void OnAppearing()
        {
            // The loading dialog covers the whole refresh because the await finishes before the
            // using block disposes it.
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshCWSubmissions(); //reload new coursework submission
            }

            base.OnAppearing();
        }

        private void DisplayResults()
        {
            try
            {
                // With nothing cached, "[]" yields an empty list rather than a parse failure.
                var submissions_json = Preferences.Get("stud_CW_submitted", "[]");

                var submissions = JsonConvert.DeserializeObject<System.Collections.Generic.List<EL_CourseworkSubmissionModel>>(submissions_json);

                // A fresh list instance is assigned each time. If the JSON is the literal null,
                // this constructor throws, and the empty catch leaves the previous ItemsSource in
                // place.
                var lst = new System.Collections.Generic.List<EL_CourseworkSubmissionModel>(submissions);
                lv_CourseWorkSubmissions.ItemsSource = lst;
            }
            catch (Exception ex)
            {

            }
        }

        private async void lv_CourseWorkSubmissions_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Items come from DisplayResults, so every tapped item is a coursework submission
            // model.
            var Item = (EL_CourseworkSubmissionModel)e.Item;

            // DisplayActionSheet returns "Cancel" when dismissed and may return null; neither
            // value matches a branch, so nothing happens.
            var action = await DisplayActionSheet("Coursework Document", "Cancel", null, "View Document", "Delete Document");

            // DisplayActionSheet returns "Cancel" when dismissed; it can also return null, which
            // matches no branch.
            if (action == "Delete Document")
            {

                if (await DisplayAlert("Delete File?", "", "Yes", "No"))
                {
                    // This loading dialog wraps DeleteCW, which opens its own "Deleting..." dialog
                    // inside it.
                    using (UserDialogs.Instance.Loading("Deleting..."))
                    {
                        await DeleteCW(Item.id, Item.doc_name);
                    }
                }

            }
            else if (action == "View Document")
            {                    
                // The stored document name is appended unescaped to the campus coursework link to
                // form the viewing address.
                var url = new Uri(MobileConfig.GetCourseWorkLink(Preferences.Get("campus", "-")) + Item.doc_name);
                await OpenBrowserAsync(url);
            }

        }

        /// <summary>
        /// Hands the address to the platform launcher, which opens it outside the app.
        /// </summary>
        public async Task OpenBrowserAsync(Uri uri)
        {
            await Launcher.OpenAsync(uri);
        }

        #endregion

    }
}
