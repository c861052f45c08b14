/*
 * Lets an applicant pick a document with the file picker, keep its bytes in memory and post them
 * to the admissions server as multipart form data. The post is tagged with the document type
 * chosen in the picker and the form number stored in preferences. Browsing fills fileData and
 * lblFileName, and uploading reads both, so a file must be browsed before it is uploaded. If
 * Upload is pressed first, fileData is null, the MemoryStream constructor throws, and the catch in
 * PostFile shows the message.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Net.Http;
using Acr.UserDialogs;
using System.Net.Http.Headers;
using ralvoria.Libraries;
using System.IO.Compression;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicNewDoc : ContentPage
    {
        HttpClient client = new HttpClient();


        private StreamContent fileStream;
        private string uploaded_filename;
        /// <summary>
        /// Holds the whole picked file. It is null until the first pick and is replaced by each
        /// later pick.
        /// </summary>
        private byte[] fileData;



        public ApplicNewDoc()
        {

            InitializeComponent();
            // Choosing the first type up front keeps SelectedItem non-null when the upload URL is
            // built from it.
            txtDocType.SelectedIndex = 0;
          
        }

        private void cmdClose_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }




        /// <summary>
        /// Posts the fileStream field as the part "filename" on a worker thread. It blocks there on
        /// each result and sends toasts and alerts back to the UI thread.
        /// </summary>
        private async Task UploadFile()
        {
            using (UserDialogs.Instance.Loading("Loading...", null, null, true))
            {
                HttpClient _client = new HttpClient();
                var url = MobileConfig.AdmissionsLink + "api.aspx?op=NewApplicantDoc&formNo=" + Preferences.Get("formNo", "0") + "&docType=" + txtDocType.SelectedItem.ToString();

                await Task.Run(() =>
                {
                    try
                    {



                        MultipartFormDataContent dataContent = new MultipartFormDataContent();
                        dataContent.Headers.ContentType.MediaType = "multipart/form-data";
                        dataContent.Add(fileStream, "filename", uploaded_filename);

                        HttpResponseMessage response = _client.PostAsync(url, dataContent).Result;

                        response.EnsureSuccessStatusCode();

                        if (response.IsSuccessStatusCode)
                        {
                            var contentdata = response.Content.ReadAsStringAsync().Result;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                UserDialogs.Instance.Toast("Upload Complete" + contentdata);
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                UserDialogs.Instance.Alert("Error!  " + response);
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UserDialogs.Instance.Alert("Error!  " + e.Message);
                        });
                    }
                });
                ;
            }
        }




        private async Task PostFile()
        {



            var uri = "";

            try
            {


                using (var client = new HttpClient())
                {
                    using (var content = new MultipartFormDataContent())
                    {

                        // A fresh stream is built over fileData on every call, so pressing Upload
                        // again resends the same bytes.
                        var image = new StreamContent(new MemoryStream(fileData));
                        // Sends the part under the field name "file", with the displayed file name
                        // as its filename.
                        image.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                        {
                            Name = "file",
                            FileName = lblFileName.Text,
                        };

                        image.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                        content.Add(image, "file");

                        // Removes HttpClient's default 100-second limit, so a large upload runs
                        // until the server answers or the connection fails.
                        client.Timeout = Timeout.InfiniteTimeSpan;

                        // With formNo "123" stored and type "Photo" selected, this gives
                        // AdmissionsLink + "api.aspx?op=NewApplicantDoc&formNo=123&docType=Photo".
                        // With no stored number, formNo is "0".
                        uri = MobileConfig.AdmissionsLink + "api.aspx?op=NewApplicantDoc&formNo=" + Preferences.Get("formNo", "0") + "&docType=" + txtDocType.SelectedItem.ToString();

                        // A reply without a success status, like any exception, ends in the catch
                        // below, which shows the error.
                        var response = await client.PostAsync(uri, content);
                        response.EnsureSuccessStatusCode();

                        if (response.IsSuccessStatusCode)
                        {
                            // The server's reply text is shown to the user as a toast.
                            string resp = await response.Content.ReadAsStringAsync();
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                UserDialogs.Instance.Toast(resp);
                            });
                        }
                    }
                }

            }
            catch (Exception e)
            {
                UserDialogs.Instance.Alert("Error!  " + e.Message);
            }

        }

        private async void cmdBrowse_Clicked(object sender, EventArgs e)
        {
            await DocumentBrowser();
        }



        private async void cmdUpload_Clicked(object sender, EventArgs e)
        {


            // PostFile catches its own exceptions, so the loading dialog is always disposed once
            // the await returns.
            using (UserDialogs.Instance.Loading("Loading...", null, null, true))
            {


                await PostFile();


            }

        }




        private async Task DocumentBrowser()
        {

            try
            {
               
                    try
                    {



                        // PickAsync returns null when the user cancels; the previously picked file
                        // and its name are then kept.
                        FileResult f = await FilePicker.PickAsync();

                        if (f != null)
                        {
                            lblFileName.Text = f.FileName;
                            // The whole file is read into memory here, so its size is bounded by
                            // available memory.
                            using (var memoryStream = new MemoryStream())
                            {
                                // This local stream is separate from the fileStream field of the
                                // same name.
                                var fileStream = await f.OpenReadAsync();
                                await fileStream.CopyToAsync(memoryStream);

                                fileStream.Dispose();
                                fileData = memoryStream.ToArray();

                            }
                            if (fileData == null)
                            {
                                return;
                            }
                        }

                    }
                    catch (Exception exe)
                    {
                        // Errors from picking or reading the file are reported here. The outer
                        // catch is reached only if showing this alert itself throws.
                        await DisplayAlert("Alert",exe.Message,"OK");   
                              
                    }
            }
            catch (Exception e)
            {
                UserDialogs.Instance.Alert("Exception choosing file: " + e.ToString());
            }
        }














    }
}
