/*
 * Adds course content by sending either a picked file or a YouTube link to the campus server's
 * ContentUpload.aspx. The course and user details stored in Preferences fill both the page header
 * and the upload's query string. cmdBrowse_Clicked reads the picked file into fileData, which
 * PostFile later wraps as the multipart body. Any type whose name contains "Youtube" skips that
 * POST, and UploadFile sends the same URL as a GET instead. Once a link has been sent, the add
 * button becomes a close button, so cmdAddNew_Clicked decides what to do from its Text.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_NewContent : ContentPage
    {
        public EL_NewContent()
        {
            InitializeComponent();
            // The academic value goes on the first line and the course id and name on the second;
            // each shows "-" if that key was never stored.
            lbl_headerText.Text = Preferences.Get("acad", "-") + "\n" + Preferences.Get("course_id", "-") + " :: " + Preferences.Get("course_name", "-");
        }


        /// <summary>
        /// This shared client is used only by UploadFile; PostFile creates and disposes its own.
        /// </summary>
        HttpClient client = new HttpClient();
        private StreamContent fileStream;
        private string uploaded_filename;
        private string media_type = "";
        /// <summary>
        /// Only full Internet access counts as connected, so constrained or local-only access
        /// returns false; the toast is shown here, so callers need no message of their own.
        /// </summary>
        public static bool IsNetworkConnected()
        {
            bool connected = Connectivity.NetworkAccess == NetworkAccess.Internet;
            if (connected == false)
            {
                UserDialogs.Instance.Toast("Please check you internet connection");
            }
            return connected; // true = connection available else false
        }

        private async void cmdAddNew_Clicked(object sender, EventArgs e)
        {
            // After a YouTube link is sent the button reads "Close" and closes the page.
            if (cmdAddNew.Text == "Close")
            {
                await Navigation.PopAsync();
                return;
            }
            // The loading dialog closes when this block disposes it, which happens after PostFile
            // completes, or at once when offline.
            using (UserDialogs.Instance.Loading("Uploading...", null, "Cancel"))
            {

                if (IsNetworkConnected())
                {
                    await PostFile();
                }

            }
        }

        /// <summary>
        /// Runs the request on a thread-pool thread and blocks there on .Result, so every UI change
        /// is sent back with Device.BeginInvokeOnMainThread; PostFile calls it only for YouTube
        /// types.
        /// </summary>
        private async Task UploadFile(string url)
        {
            // This five-minute limit applies to the GET sent below, unlike PostFile's client,
            // which has no timeout.
            client.Timeout = TimeSpan.FromMinutes(5);

            await Task.Run(() =>
            {
                try
                {
                    // PostFile and txt_type_SelectedIndexChanged use the same "Youtube" substring
                    // test, and the three must agree for a link to go through this GET path.
                    if (txt_type.SelectedItem.ToString().Contains("Youtube"))
                    {

                        // The link and course details are already in the query string, so the
                        // server's reply body is all this needs and is shown as the toast.
                        var response = client.GetStringAsync(url).Result;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UserDialogs.Instance.Toast(response ?? "");

                            // Setting the text to "Close" is what makes the next tap on cmdAddNew
                            // leave the page instead of uploading again.
                            cmdAddNew.Text = "Close";
                            cmdAddNew.BackgroundColor = Color.Red;
                            return;
                        });
                    }
                    else
                    {
                        MultipartFormDataContent formData = new MultipartFormDataContent();
                        formData.Headers.ContentType.MediaType = "multipart/form-data";

                        formData.Add(fileStream, "filename", uploaded_filename);
                        var response = client.PostAsync(url, formData).Result;
                        response.EnsureSuccessStatusCode();

                        if (response.IsSuccessStatusCode)
                        {
                            response.Content.ReadAsStringAsync();
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                UserDialogs.Instance.Toast("Upload Complete" + response?.ToString());

                                cmdAddNew.Text = "Close";
                                cmdAddNew.BackgroundColor = Color.Red;
                                return;
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                UserDialogs.Instance.Alert("Error!  " + response?.ToString());
                                cmdAddNew.Text = "Upload Content";
                                cmdAddNew.BackgroundColor = Color.Green;
                                cmdAddNew.IsEnabled = false;
                                return;
                            });
                        }


                    }


                }
                catch (Exception ex)
                {
                    // Any failure, including the GET's, disables the button; it then no longer
                    // works as a close button, so the page has to be left by back navigation.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UserDialogs.Instance.Alert("Error!  " + ex.Message);

                        cmdAddNew.Text = "Error Occured. Close and try again";
                        cmdAddNew.BackgroundColor = Color.Red;
                        cmdAddNew.IsEnabled = false;

                        return;
                    });
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    return;
                });
            });
        }



        /// <summary>
        /// Holds the whole picked file in memory; it stays null until a file is picked and is
        /// replaced on each new pick.
        /// </summary>
        byte[] fileData = null;
        /// <summary>
        /// Sends the picked file as one multipart part named "file" to ContentUpload.aspx, with
        /// title, link, type and course details in the query string. The server's answer is shown
        /// as a toast on success; an exception or a non-success status shows an error alert.
        /// </summary>
        async Task PostFile()
        {
            string uri = "";
            try
            {
                using (var client = new HttpClient())
                {
                    using (var content = new MultipartFormDataContent())
                    {
                        // fileData is only set by cmdBrowse_Clicked; if no file was picked, an
                        // empty file is sent.
                        var fileContent = new StreamContent(new System.IO.MemoryStream(fileData ?? new byte[0]));
                        // The part is named "file" and carries whatever lblFileName shows as its
                        // file name, so the server sees the picked file's name.
                        fileContent.Headers.ContentDisposition = new
                        System.Net.Http.Headers.ContentDispositionHeaderValue("form-data")
                        {
                            Name = "file",
                            FileName = lblFileName.Text
                        };
                        fileContent.Headers.ContentType = new
                        System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                        content.Add(fileContent, "file");

                        // With no timeout, a large upload waits as long as the server takes.
                        client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;


                        // The base address depends on the stored "campus"; title and link are
                        // escaped because they are free text, and the other values are appended as
                        // they are.
                        uri = ralvoria.Libraries.MobileConfig.GetWebAddress(Preferences.Get("campus", ""))
                       +
                       "ContentUpload.aspx?title=" + Uri.EscapeDataString(txtTitle.Text ?? "") +
                       "&videolink=" + Uri.EscapeDataString(txtYoutubeLink.Text ?? "") +
                       "&type=" + txt_type.SelectedItem.ToString() +
                       "&courseID=" + Preferences.Get("course_id", "-") +
                       "&acad=" + Preferences.Get("acad", "-") +
                       "&username=" + Preferences.Get("userno", "-");
                        // YouTube types are sent by GET through UploadFile, and the multipart
                        // content built above is disposed without being sent.
                        if (txt_type.SelectedItem.ToString().Contains("Youtube")) { await UploadFile(uri); return; }


                        var result = await client.PostAsync(uri, content);

                        // On success the page stays open and the button keeps its text; only the
                        // YouTube path turns it into "Close".
                        if (result.IsSuccessStatusCode)
                        {
                            string response = await result.Content.ReadAsStringAsync();
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                UserDialogs.Instance.Toast(response);
                                return;
                            });

                        }
                        else
                        {
                            // result.ToString() reports the status code, reason and headers, not
                            // the response body.
                            UserDialogs.Instance.Alert("Error!  " + result?.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert("Error!  " + ex.Message);
            }
        }

        private async void cmdBrowse_Clicked(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    // PickAsync returns null when the user cancels, which leaves the previous
                    // fileData and label unchanged.
                    var pickedFile = await FilePicker.PickAsync();
                    if(pickedFile != null )
                    {
                        lblFileName.Text = pickedFile.FileName;
                        using (var memoryStream = new System.IO.MemoryStream())
                        {
                            // The whole file is copied into memory here, so its size is limited by
                            // available memory rather than by the upload.
                            var readFile = await pickedFile.OpenReadAsync();
                            await readFile.CopyToAsync(memoryStream);
                            readFile.Dispose();
                            fileData = memoryStream.ToArray();
                        }

                        if (fileData == null)
                            return;
                    }
                }
                catch (Exception ex)
                {
                    // This inner catch reports picking and reading errors in a page alert; the
                    // outer catch only sees an exception thrown by this alert itself.
                    await DisplayAlert("Alert", ex.Message, "OK");


                
            }
            }
            catch (Exception exr)
            {
                UserDialogs.Instance.Alert("Exception choosing file: "+exr.ToString());
            }
        }

        private void txt_type_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the input for the chosen type is shown; the hidden link entry keeps its text,
            // and PostFile still sends it as videolink for file uploads.
            if (txt_type.SelectedItem.ToString().Contains("Youtube"))
            {
                txtYoutubeLink.IsVisible = true;
                cmdFileFinder.IsVisible = false;
                return;
            }

            cmdFileFinder.IsVisible = true;
            txtYoutubeLink.IsVisible = false;
        }
    }
}
