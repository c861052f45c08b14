using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ralvoria.Libraries;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompNewAttachment : ContentPage
    {
        readonly HttpClient client = new HttpClient();
        StreamContent fileStream;
        string uploaded_filename;
        string media_type = "";
        /// <summary>
        /// Filled by cmdBrowse_Clicked with the whole contents of the picked file, then sent as the
        /// request body by PostFile.
        /// </summary>
        byte[] fileData;
        /// <summary>
        /// The ticket id, sent to the server as the rid query parameter of the upload.
        /// </summary>
        int _tid;
        public CompNewAttachment(int tid,string subject)
        {
            InitializeComponent();
            // cmdAddNew serves two purposes, and cmdAddNew_Clicked chooses the action from its
            // Text. The page opens in "Close" mode until a file is picked.
            cmdAddNew.BackgroundColor = Color.Red;
            cmdAddNew.Text = "Close";
            // subject must be non-null, or ToUpper throws before the page finishes building.
            lbl_headerText.Text = "TICKET: " + subject.ToUpper();
            _tid = tid;
           
        }

        public static bool IsNetworkConnected()
        {
            // Only NetworkAccess.Internet counts as online, so constrained or local-only access is
            // treated as offline and shows the toast.
            bool IsOnline = Connectivity.NetworkAccess == NetworkAccess.Internet ? true : false;
            if (!IsOnline)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("Please check you internet connection");
            }            
            return IsOnline;           
        }
        async void cmdAddNew_Clicked(object sender, EventArgs e)
        {          
            // Any text other than "Close" (in practice "Upload", set after a pick) means upload.
            // "Close" pops the page.
            if(cmdAddNew.Text != "Close")
            {
                // Only an exactly empty title is rejected, so a title of only spaces passes
                // through to the upload.
                if (txtTitle.Text=="")
                {
                    Acr.UserDialogs.UserDialogs.Instance.Toast("Please add a simple title to your document first");
                }
                else
                {
                    // The loading dialog stays up for the whole awaited upload and is dismissed
                    // when the using block ends.
                    using (UserDialogs.Instance.Loading("Uploading.Please wait...", null, "Cancel", true, null))
                    {
                        if (IsNetworkConnected())
                        {
                            await PostFile();
                        }                       
                    }
                }               
            }
            else
            {
                await Navigation.PopAsync();
            }
            
        }

        async Task PostFile()
        {          
            string uri = "";
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    using (MultipartFormDataContent content = new MultipartFormDataContent())
                    {
                        // The whole file is already in memory in fileData, so the request body is
                        // built from that array rather than from the picked file.
                        StreamContent fileStream = new StreamContent(new MemoryStream(fileData));
                        fileStream.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                        {
                            Name = "myFile",
                            FileName = txt_filepath.Text
                        };
                        fileStream.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                        content.Add(fileStream, "myFile");
                        // The infinite timeout stops large files from being cut off by
                        // HttpClient's default 100-second limit.
                        client.Timeout = Timeout.InfiniteTimeSpan;
                        // For example, tid 42 and the title "Site report" give
                        // rid=42&docname=Site%20report. Escaping stops spaces or & in the title or
                        // username from breaking the query string.
                        uri = MobileConfig.Version4api + string.Format("FileManager/FileUpload?rid={0}&docname={1}&username={2}&doc_type=Ticket",_tid,Uri.EscapeDataString(txtTitle.Text ?? ""), Uri.EscapeDataString(Preferences.Get("username","") ?? ""));
                        var response = await client.PostAsync(uri, content);
                        // On a non-success status nothing is shown and the button stays "Upload",
                        // so the user can tap again to retry.
                        if (response.IsSuccessStatusCode)
                        {
                            // After a success the next tap closes the page instead of uploading
                            // again.
                            cmdAddNew.Text = "Close";
                            var responseString = await response.Content.ReadAsStringAsync();                           
                            // The server's raw response text is shown as the toast, raised on the
                            // main thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Acr.UserDialogs.UserDialogs.Instance.Toast(responseString);
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Network failures and errors thrown while sending the request end up here as an
                // alert.
                await DisplayAlert("Alert", ex.Message, "OK");
            }
        }
        async void cmdBrowse_Clicked(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    // PickAsync gives null when the user cancels, which leaves the earlier file
                    // and button state unchanged.
                    var file = await FilePicker.PickAsync();
                    if (file != null)
                    {
                        txt_filepath.Text = file.FileName;
                        cmdAddNew.Text = "Upload";
                        // The file is copied fully into memory so PostFile can rebuild a fresh
                        // stream from fileData on every upload attempt.
                        using (var memoryStream = new MemoryStream())
                        {
                            var newStream = await file.OpenReadAsync();
                            await newStream.CopyToAsync(memoryStream);
                            newStream.Dispose();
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
                    // This catches failures while picking or reading the file. The outer catch
                    // only sees exceptions thrown by this alert itself.
                    await DisplayAlert("Alert", ex.Message, "OK");
                }
            }
            catch (Exception ex2)
            {
                UserDialogs.Instance.Alert("Exception choosing file: " + ex2.ToString(),null,null);
            }

        }

    }
}
