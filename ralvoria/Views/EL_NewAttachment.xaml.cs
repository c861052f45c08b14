/*
 * Lets the user pick a file, holds its bytes in memory, and posts them with a title as a multipart
 * upload to a page on the address configured for the stored campus. A single button either closes
 * the page or uploads, depending on its caption. The constructor sets it to "Close", picking a
 * file sets it to "Upload", and a successful upload sets it back to "Close". The bytes travel from
 * the browse handler to PostFile through the fileData field.
 */
using ralvoria.Libraries;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_NewAttachment : ContentPage
    {
        HttpClient client = new HttpClient();
        StreamContent fileStream;
        string media_type = "";
        string uploaded_filename;
        /// <summary>
        /// Bytes of the most recently picked file; written by cmdBrowse_Clicked and read by
        /// PostFile.
        /// </summary>
        byte[] fileData;
        public EL_NewAttachment()
        {
            InitializeComponent();
            cmdAddNew.BackgroundColor = Color.Red;
            cmdAddNew.Text = "Close";
            EL_Headers headerText = new EL_Headers();
            // A null class_header shows as an empty header label.
            lbl_headerText.Text = headerText.class_header == null ? "" : headerText.class_header;
        }
        /// <summary>
        /// Returns true only when Connectivity reports NetworkAccess.Internet; None, Local,
        /// ConstrainedInternet and Unknown all show the toast and return false.
        /// </summary>
        public static bool IsNetworkConnected()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                UserDialogs.Instance.Toast("Please check you internet connection");
                return false;
            }
            return true;
        }
        private async void cmdAddNew_Clicked(object sender, EventArgs e)
        {
            // The button doubles as Close and Upload; its caption is the only state telling which
            // action runs, so the texts set in the constructor, PostFile and cmdBrowse_Clicked must
            // match these checks.
            if (cmdAddNew.Text != "Close")
            {
                if (txtTitle.Text == "")
                {
                    UserDialogs.Instance.Toast("Please add a simple title to your document first");
                }
                else
                {
                    // Because PostFile is awaited inside the using block, the loading dialog stays
                    // up until the whole request, including reading the response, has finished.
                    using (UserDialogs.Instance.Loading("Uploading.Please wait..."))
                    {
                        if (IsNetworkConnected())
                        {
                            //Extract data from screen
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
            string url = "";
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    using (var content = new MultipartFormDataContent())
                    {

                        // The form part is named "file" and takes its file name from the picker's
                        // name shown in txt_filepath.
                        var fileStreamContent = new StreamContent(new MemoryStream(fileData));
                        fileStreamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                        {
                            Name = "file",
                            FileName = txt_filepath.Text
                        };
                        fileStreamContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                        content.Add(fileStreamContent, "file");

                        // The request is never cancelled by the client's default timeout, so a
                        // slow upload of a large file can run as long as needed.
                        client.Timeout = Timeout.InfiniteTimeSpan;
                        // Only the title is URL-escaped, so a title "Lab 1" is sent as
                        // comments=Lab%201. The cwid and userno values are sent as "-" when no
                        // preference is stored.
                        url = MobileConfig.GetWebAddress(Preferences.Get("campus", "")) + $"ContentUpload.aspx" +
                          $"?type={"TestAttachment"}&comments={Uri.EscapeDataString(txtTitle.Text ?? "")}&id={Preferences.Get("cwid", "-")}&username={Preferences.Get("userno", "-")}";

                        var response = await client.PostAsync(url, content);
                        // On a non-success status the error is shown and the caption stays
                        // "Upload", so the student can retry.
                        if (response.IsSuccessStatusCode)
                        {
                            cmdAddNew.Text = "Close";
                            var result = await response.Content.ReadAsStringAsync();
                            // The server's response body is shown to the user as-is, on the main
                            // thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                UserDialogs.Instance.Toast(result);
                            });
                        }
                        else
                            UserDialogs.Instance.Alert("General Error: " + response.ReasonPhrase);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions such as network failures end up here without changing the caption, so
                // pressing Upload again retries with the same bytes.
                UserDialogs.Instance.Alert("General Error: " + ex.Message);
            }
        }

        private async void cmdBrowse_Clicked(object sender, EventArgs e)
        {
            try
            {

                try
                {
                    FileResult myfile = await FilePicker.PickAsync();
                    // A cancelled picker returns null, which leaves the caption and fileData as
                    // they were.
                    if (myfile != null)
                    {
                        txt_filepath.Text = myfile.FileName;
                        // After this, the next press of the main button uploads instead of
                        // closing.
                        cmdAddNew.Text = "Upload";
                        using (var memoryStream = new MemoryStream())
                        {
                            using (var stream = await myfile.OpenReadAsync())
                                await stream.CopyToAsync(memoryStream);
                            // The whole file is buffered in memory, so its size is limited by
                            // available memory.
                            fileData = memoryStream.ToArray();
                        }

                        if (fileData == null)
                            return;
                    }
                    else
                        return;
                }
                catch (Exception ex)
                {
                    // Picker and read errors are reported here. The outer handler only catches
                    // failures from showing this alert.
                    await DisplayAlert("Alert", ex.Message, "OK");
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert("Exception choosing file: " + ex.ToString());
            }
        }
    }
}
