/*
 * Displays an applicant's uploaded documents and extra qualifications from the admissions server,
 * and lets the user view, delete or add them. Each time the page appears, both lists are fetched
 * in turn by posting form-encoded requests with an "op" value and the stored form number to
 * api.aspx. Tapping a document offers to open it in the browser or delete it, while tapping a
 * qualification goes straight to a delete prompt. A delete sends its own request, shows the
 * server's reply as a toast and then reloads the matching list. A "formlock" preference of "1"
 * disables the two buttons for adding new entries.
 */
using Acr.UserDialogs;
using DLToolkit.Forms.Controls;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ralvoria.Libraries;
using Newtonsoft.Json;
using ralvoria.Model;

namespace ralvoria.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ApplicDocuments : ContentPage
	{
        StreamContent fileStream;
        string uploaded_filename;
		public ApplicDocuments ()
		{
			InitializeComponent ();
		}

        /// <summary>
        /// Runs each time the page becomes visible, including on return from the add-document and
        /// add-qualification pages, so both lists are fetched fresh on every return.
        /// </summary>
        protected override async void OnAppearing()
        {
            // Only the two add buttons are disabled, and they are not re-enabled here if the
            // preference later changes while the page instance is alive.
            if (Preferences.Get("formlock", "0") == "1")
            {
                cmdNewDoc.IsEnabled = false;
                cmdNewOtherQualifDoc.IsEnabled = false;
            }
            
            // The loading overlay is disposed when the using block ends, so it stays up until both
            // fetches have finished, including any alerts they show.
            using (UserDialogs.Instance.Loading("Loading...", null, null, true))
            {
                // The calls are awaited one after the other, so the qualifications request is sent
                // only after the documents request and its alerts are done.
                await DisplayDocumentData();
                await DisplayQualificationData();
            }
            base.OnAppearing();
        }
        private void cmdClose_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Fetches this applicant's documents and binds them to lv_documents, or shows an alert for
        /// no connection, an HTTP failure or an unusable reply.
        /// </summary>
        private async Task DisplayDocumentData()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        // MobileConfig.AdmissionsLink is the base for the relative "api.aspx" path
                        // below, so the resulting address depends on whether that link ends with a
                        // slash.
                        client.BaseAddress = new Uri(MobileConfig.AdmissionsLink);
                        // When no "formNo" preference is stored, the value "0" is sent, for
                        // example op=ApplicantDocs&formNo=0.
                        var parameters = new FormUrlEncodedContent(new[]
                                                    {
                                                        new KeyValuePair<string, string>("op", "ApplicantDocs"),
                                                        new KeyValuePair<string, string>("formNo", Preferences.Get("formNo","0"))
                                                    });

                        var resp = await client.PostAsync("api.aspx", parameters);
                        // On a non-success status the alert is shown and lv_documents keeps
                        // whatever items it already had.
                        if (resp.IsSuccessStatusCode)
                        {
                            var contents = await resp.Content.ReadAsStringAsync();
                            var documents = JsonConvert.DeserializeObject<List<ApplicantDocumentModel>>(contents);
                            // A copy of the list is bound. A JSON null reply yields a null list,
                            // which makes this constructor throw and lands in the general catch
                            // below.
                            lv_documents.FlowItemsSource = new List<ApplicantDocumentModel>(documents);
                        }
                        else
                        {
                            await DisplayAlert("NORNETOR Mobile ", "A Problem Occured", "OK");
                        }
                    }
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
                {
                    // HttpRequestException covers network failures, and TaskCanceledException
                    // covers requests that exceed the HttpClient timeout.
                    await DisplayAlert("General Error!  ", "Sorry. A problem occured. Please close and try again", "Ok");
                }
                catch (Exception)
                {
                    // A reply that is not a list of documents, such as "null" or malformed JSON,
                    // is reported as an empty result.
                    await DisplayAlert("NORNETOR Mobile", "No Documents Found", "Ok");
                    lv_documents.FlowItemsSource = null;
                }
            }
            else
            {
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }
        }

        /// <summary>
        /// Follows the same flow as DisplayDocumentData, but uses op "OtherQualifs", binds to
        /// lv_qualifications and reports an unusable reply as "No Qualifications Found".
        /// </summary>
        private async Task DisplayQualificationData()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(MobileConfig.AdmissionsLink);
                        var parameters = new FormUrlEncodedContent(new[]
                                                    {
                                                        new KeyValuePair<string, string>("op", "OtherQualifs"),
                                                        new KeyValuePair<string, string>("formNo", Preferences.Get("formNo","0"))
                                                    });

                        var resp = await client.PostAsync("api.aspx", parameters);
                        if (resp.IsSuccessStatusCode)
                        {
                            var contents = await resp.Content.ReadAsStringAsync();
                            var qualifications = JsonConvert.DeserializeObject<List<ApplicQualifModel>>(contents);
                            lv_qualifications.FlowItemsSource = new List<ApplicQualifModel>(qualifications);
                        }
                        else
                        {
                            await DisplayAlert("NORNETOR Mobile ", "A Problem Occured", "OK");
                        }
                    }
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
                {
                    await DisplayAlert("General Error!  ", "Sorry. A problem occured. Please close and try again", "Ok");
                }
                catch (Exception)
                {
                    await DisplayAlert("NORNETOR Mobile", "No Qualifications Found", "Ok");
                    lv_qualifications.FlowItemsSource = null;
                }
            }
            else
            {
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }
        }



        /// <summary>
        /// Asks the server to delete one document by id. The result is reported only through a
        /// toast or an alert, so the caller cannot tell whether the delete succeeded.
        /// </summary>
        private async Task DeleteDocumentData(string docid)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(MobileConfig.AdmissionsLink);
                        // Only the document id is sent, with no form number. For a DOCID of 42,
                        // the body is op=DeleteApplicantDocs&deldocid=42.
                        var parameters = new FormUrlEncodedContent(new[]

                                                    {
                                                        new KeyValuePair<string, string>("op", "DeleteApplicantDocs"),
                                                        new KeyValuePair<string, string>("deldocid", docid),


                                                    });
                        var resp = await client.PostAsync("api.aspx", parameters);
                        if (resp.IsSuccessStatusCode)
                        {
                            var contents = await resp.Content.ReadAsStringAsync();
                            // The raw response body is shown as the toast text, so whatever
                            // message the server returns is what the user sees.
                            UserDialogs.Instance.Toast(contents);
                        }
                        else
                        {
                            await DisplayAlert("NORNETOR Mobile ", "A Problem Occured", "OK");
                        }
                    }
                }
                catch (Exception x)
                {
                    // Every exception type, including timeouts and errors reading the body, ends
                    // here with the same generic message.
                    await DisplayAlert("General Error!  ", "Sorry. A problem occured. Please close and try again", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }
        }

        /// <summary>
        /// Follows the same flow as DeleteDocumentData, but sends op "DeleteQualif" with the id
        /// under the key "QID".
        /// </summary>
        private async Task DeleteQualif(string qid)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(MobileConfig.AdmissionsLink);
                        var parameters = new FormUrlEncodedContent(new[]

                                                    {
                                                        new KeyValuePair<string, string>("op", "DeleteQualif"),
                                                        new KeyValuePair<string, string>("QID", qid),


                                                    });
                        var resp = await client.PostAsync("api.aspx", parameters);
                        if (resp.IsSuccessStatusCode)
                        {
                            var contents = await resp.Content.ReadAsStringAsync();
                            UserDialogs.Instance.Toast(contents);
                        }
                        else
                        {
                            await DisplayAlert("NORNETOR Mobile ", "A Problem Occured", "OK");
                        }
                    }
                }
                catch (Exception x)
                {
                    await DisplayAlert("General Error!  ", "Sorry. A problem occured. Please close and try again", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }
        }





        /// <summary>
        /// e.Item is cast directly to ApplicantDocumentModel, so lv_documents must be bound only to
        /// that type, as DisplayDocumentData does.
        /// </summary>
        private async void lv_documents_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            var Doc = (ApplicantDocumentModel)e.Item;
            // Choosing Cancel or dismissing the sheet returns a value that matches neither case,
            // so nothing happens.
            var action = await DisplayActionSheet("Academic Document", "Cancel", null, "View Document", "Delete");
            switch (action)
            {
                case "View Document":
                    // The file name is appended to AdmissionsDocsLink with no separator added, so
                    // the link must already end in the form the stored names need.
                    string url = MobileConfig.AdmissionsDocsLink + Doc.file_name;
                    await OpenBrowserAsync(new Uri(url));
                    break;
                case "Delete":
                    bool answer = await DisplayAlert("Delete Confirmation", "Do you really want to delete this Document?", "Yes", "No");
                    if (answer)
                    {
                        using (UserDialogs.Instance.Loading("Deleting...", null, null, true))
                        {
                            // The list is reloaded after the delete whether or not the delete
                            // succeeded, all under the same "Deleting..." overlay.
                            await DeleteDocumentData(Doc.DOCID.ToString());
                            await DisplayDocumentData();
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// The push is not awaited. Any changes made on the new page show up here because
        /// OnAppearing reloads the lists when this page returns.
        /// </summary>
        private void cmdNewDoc_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ApplicNewDoc());
        }

        /// <summary>
        /// Launcher hands the URI to the system, so the document opens outside the app, usually in
        /// the default browser.
        /// </summary>
        public async Task OpenBrowserAsync(Uri uri)
        {
            await Xamarin.Essentials.Launcher.OpenAsync(uri);
        }

        private async void cmdNewOtherQualifDoc_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ApplicantNewOtherQualif());
        }

        /// <summary>
        /// There is no action sheet here, because tapping a qualification always leads to the
        /// delete confirmation.
        /// </summary>
        private async void lv_qualifications_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            var qualif = (ApplicQualifModel)e.Item;

            bool answer = await DisplayAlert("Delete Confirmation", "Do you really want to delete this qualification?", "Yes", "No");
            if (answer)
            {
                using (UserDialogs.Instance.Loading("Deleting...", null, null, true))
                {
                    // The qualification list is refetched after the delete attempt, so a failed
                    // delete leaves the item visible after the reload.
                    await DeleteQualif(qualif.ID.ToString());
                    await DisplayQualificationData();
                }
            }
        }
    }
}
