/*
 * Lets an applicant view and edit their exam index numbers, years and subject results, with each
 * read or write sent as a form-encoded POST to the admissions endpoint's "api.aspx". On appearing,
 * the page loads the stored form fields and then the results list, and disables editing when the
 * "formlock" preference is "1". Saving and automatic adding send the four text boxes to the
 * server, while manual adding prompts for a level, subject and grade repeatedly and posts each
 * entry. Every request first checks for internet access, uses a fresh HttpClient and reports
 * server replies or failures in alert dialogs.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.Collections.Generic;
using Xamarin.Essentials;
using Acr.UserDialogs;
using ralvoria.Libraries;
using ralvoria.Model;

namespace ralvoria.Views
{
    public partial class ApplicantResults : ContentPage
    {
        

        public ApplicantResults()
        {
            InitializeComponent();
        }

        private void lv_results_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            
        }

        /// <summary>
        /// Shows a blocking loading indicator for the whole save; the using block hides it once
        /// UpdateFormData completes, including after its alerts are dismissed.
        /// </summary>
        private async void cmdSaveData_Clicked(object sender, EventArgs e)
        {

            using (UserDialogs.Instance.Loading("Updating...", null, null, true, null))
            {
                await UpdateFormData();
            }

        }

        private async void cmdAddResults_Clicked(object sender, EventArgs e)
        {
            // The sheet returns the tapped button's text, "Close" or null, so the null-conditional
            // Contains checks match only the two add options and anything else does nothing.
            var action = await DisplayActionSheet("Application Results", "Close", null, "Add Automatically", "Add Manually");
            if(action?.Contains("Automatically") == true)
            {
                using (UserDialogs.Instance.Loading("Processing...", null, null, true, null))
                {
                    await AutoAddResults();
                }
            }
            else if (action?.Contains("Manually") == true)
            {
                // DisplayPromptAsync returns null on cancel; ResultsLoop still runs and then
                // reports that nothing was entered.
                var level = await DisplayPromptAsync("Results Level", "Enter Level ie \"O\" or \"A\"");
                await ResultsLoop(level);
            }
            
        }

        /// <summary>
        /// Each "Yes" to another subject makes a nested call rather than a loop, so depth grows by
        /// one per subject. The level passed on is the normalized one, and "O Level" still starts
        /// with "O", so later passes keep it unchanged. The results list is reloaded only once, by
        /// the innermost call after "No".
        /// </summary>
        async Task ResultsLoop(string level) // RECURSIVE
        {
            string subject = await DisplayPromptAsync("Results Subject", "Enter Subject eg English");
            string grade = await DisplayPromptAsync("Results Grade", "Enter Grade eg D1"); 

            // A cancelled prompt gives null, so any cancelled value skips the upload for this
            // pass. A null level stays null for every later pass.
            if (subject != null && grade != null && level != null)
            {
                // StartsWith is case-sensitive: "O" or "Ordinary" becomes "O Level" and then "O
                // LEVEL", while "o" is left as is and sent as "O". Any other text is only
                // uppercased.
                if(level.StartsWith("O"))
                {
                    level = "O Level";
                }
                else if(level.StartsWith("A"))
                {
                    level = "A Level";
                }

                // All three values are uppercased before sending, so "english" and "d1" go to the
                // server as "ENGLISH" and "D1".
                await ManualAddResults(level.ToUpper(), subject.ToUpper(), grade.ToUpper());
            }
            else
            {
                UserDialogs.Instance.Toast("No results entered");
            }

            // This prompt appears after every entry, including one skipped for cancelled input.
            if (await DisplayAlert("Add another subject?", "", "Yes", "No"))
            {
                await ResultsLoop(level);
            }
            else
            {
                await LoadResultsData();
            }
    
        }

        /// <summary>
        /// The method is async void, so Xamarin does not wait for it. The form fields are loaded
        /// before the results, one after the other under a single loading indicator, and
        /// base.OnAppearing runs only after both finish.
        /// </summary>
        protected async override void OnAppearing()
        {
            
            // A missing preference defaults to "0", so the buttons stay enabled unless "1" is
            // stored explicitly.
            if (Preferences.Get("formlock", "0") == "1") // If Form already locked
            {
                cmdAddResults.IsEnabled = false;
                cmdSaveData.IsEnabled = false;
            }

            using (UserDialogs.Instance.Loading("Loading...", null, null, true, null))
            {
                await DisplayFormData();
                await LoadResultsData();
            }

            base.OnAppearing();
        }

        /// <summary>
        /// Fetches the applicant's stored school data using the "applic_no" preference as the
        /// username and copies it into the four text boxes.
        /// </summary>
        async Task DisplayFormData()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {

                    using (HttpClient client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(MobileConfig.AdmissionsLink);
                        FormUrlEncodedContent formData = new FormUrlEncodedContent(new[]
                        {
                    new KeyValuePair<string, string>("op", "FormData"),
                    new KeyValuePair<string, string>("username", Preferences.Get("applic_no", "-")),
                    
                });

                        var result = await client.PostAsync("api.aspx", formData);

                        if (result.IsSuccessStatusCode)
                        {
                            var jsonResult = await result.Content.ReadAsStringAsync();

                            // A JSON "null" reply makes the List constructor throw; that lands in
                            // the catch below.
                            var formModel = new List<ApplicFormModel>(JsonConvert.DeserializeObject<List<ApplicFormModel>>(jsonResult));

                            // Each row overwrites the same four boxes, so the last row wins, and
                            // an empty array leaves their current text untouched.
                            foreach (var data in formModel)
                            {
                                txtOIndex.Text = data.olevel_index;
                                txtOYear.Text = data.olevel_year;
                                txtAIndex.Text = data.alevel_index;
                                txtAYear.Text = data.alevel_year;
                                
                            }

                        }

                        else
                        {
                            await DisplayAlert("NORNETOR Mobile ", "A Problem Occured", "OK");
                        }

                    }

                }

                catch (Exception ex)
                {
                    // Only an inner exception's message is shown; exceptions without one produce
                    // an alert with an empty message.
                    await DisplayAlert("General Error!  ", ex.InnerException?.Message ?? "", "Ok");
                }
            }

            //If internet is not connected
            else
            {
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }
        }

        /// <summary>
        /// Fetches the result rows for the stored "formNo" (default "0") and binds them to the flow
        /// list view.
        /// </summary>
        async Task LoadResultsData()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {

                    using (HttpClient client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(MobileConfig.AdmissionsLink);
                        FormUrlEncodedContent formData = new FormUrlEncodedContent(new[]
                        {
                    new KeyValuePair<string, string>("op", "ApplicantResults"),
                    new KeyValuePair<string, string>("formNo", Preferences.Get("formNo", "0")),

                });

                        var result = await client.PostAsync("api.aspx", formData);

                        if (result.IsSuccessStatusCode)
                        {
                            var jsonResult = await result.Content.ReadAsStringAsync();

                            // A response that is not a JSON array of results throws here: malformed
                            // JSON is shown as an error below, any other reply as no results.
                            var resultModel = new List<ApplicantResultsModel>(JsonConvert.DeserializeObject<List<ApplicantResultsModel>>(jsonResult));

                            // Replacing the whole source redraws the list, so repeated loads show
                            // the latest server rows instead of appending to them.
                            lv_results.FlowItemsSource = resultModel;


                        }

                        else
                        {
                            await DisplayAlert("NORNETOR Mobile ", "A Problem Occured", "OK");
                        }

                    }

                }

                catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is JsonReaderException)
                {
                    await DisplayAlert("General Error!  ", ex.InnerException?.Message ?? ex.Message, "Ok");
                }
                catch (Exception)
                {
                    await DisplayAlert("NORNETOR Mobile","No Results Found","Ok");
                    lv_results.FlowItemsSource = null;
                }
            }

            //If internet is not connected
            else
            {
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }
        }

        /// <summary>
        /// Sends the four index and year boxes for the stored "formNo" as the "SaveSchoolData"
        /// operation, then shows the reply.
        /// </summary>
        async Task UpdateFormData()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {

                    using (HttpClient client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(MobileConfig.AdmissionsLink);
                        FormUrlEncodedContent formData = new FormUrlEncodedContent(new[]
                        {
                    new KeyValuePair<string, string>("op", "SaveSchoolData"),
                    new KeyValuePair<string, string>("formNo", Preferences.Get("formNo", "0")),
                    new KeyValuePair<string, string>("OIndex", txtOIndex.Text),
                    new KeyValuePair<string, string>("OYear", txtOYear.Text),
                    new KeyValuePair<string, string>("AIndex", txtAIndex.Text),
                    new KeyValuePair<string, string>("Ayear", txtAYear.Text),

                });

                        var result = await client.PostAsync("api.aspx", formData);

                        if (result.IsSuccessStatusCode)
                        {
                            var jsonResult = await result.Content.ReadAsStringAsync();


                            // The response body is shown as the alert's message without parsing,
                            // so the server decides what the user reads.
                            await DisplayAlert("NORNETOR Mobile ", jsonResult, "OK");

                            // Re-reads the form fields from the server, so the boxes show what was
                            // stored rather than what was typed.
                            await DisplayFormData();

                        }

                        else
                        {
                            await DisplayAlert("NORNETOR Mobile ", "A Problem Occured", "OK");
                        }

                    }

                }

                catch (Exception ex)
                {
                    await DisplayAlert("General Error!  ", ex.InnerException?.Message ?? "", "Ok");
                }
            }

            //If internet is not connected
            else
            {
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }
        }

        /// <summary>
        /// Sends the same four boxes plus the stored "applic_name" (default "-") as the
        /// "AutoResults" operation.
        /// </summary>
        async Task AutoAddResults()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {

                    using (HttpClient client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(MobileConfig.AdmissionsLink);
                        FormUrlEncodedContent formData = new FormUrlEncodedContent(new[]
                        {
                    new KeyValuePair<string, string>("op", "AutoResults"),
                    new KeyValuePair<string, string>("formNo", Preferences.Get("formNo", "0")),
                    new KeyValuePair<string, string>("OIndex", txtOIndex.Text),
                    new KeyValuePair<string, string>("OYear", txtOYear.Text),
                    new KeyValuePair<string, string>("AIndex", txtAIndex.Text),
                    new KeyValuePair<string, string>("Ayear", txtAYear.Text),
                    new KeyValuePair<string, string>("stud_name", Preferences.Get("applic_name", "-")),
                });

                        var result = await client.PostAsync("api.aspx", formData);

                        if (result.IsSuccessStatusCode)
                        {
                            var jsonResult = await result.Content.ReadAsStringAsync();


                            // The reply is displayed raw and, as in UpdateFormData, the form
                            // fields are then reloaded with DisplayFormData.
                            await DisplayAlert("NORNETOR Mobile ", jsonResult, "OK");

                            await DisplayFormData();

                        }

                        else
                        {
                            await DisplayAlert("NORNETOR Mobile ", "A Problem Occured", "OK");
                        }

                    }

                }

                catch (Exception ex)
                {
                    await DisplayAlert("General Error!  ", ex.InnerException?.Message ?? "", "Ok");
                }
            }

            //If internet is not connected
            else
            {
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }
        }

        /// <summary>
        /// Posts a single subject and grade under the given level for the stored "formNo".
        /// ResultsLoop calls it once per valid entry.
        /// </summary>
        async Task ManualAddResults(string level, string subject, string grade)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {

                    using (HttpClient client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(MobileConfig.AdmissionsLink);
                        FormUrlEncodedContent formData = new FormUrlEncodedContent(new[]
                        {
                    new KeyValuePair<string, string>("op", "ManualResults"),
                    new KeyValuePair<string, string>("formNo", Preferences.Get("formNo", "0")),
                    new KeyValuePair<string, string>("level", level),
                    new KeyValuePair<string, string>("subname", subject),
                    new KeyValuePair<string, string>("grade", grade),

                });

                        var result = await client.PostAsync("api.aspx", formData);

                        if (result.IsSuccessStatusCode)
                        {
                            var jsonResult = await result.Content.ReadAsStringAsync();


                            await DisplayAlert("NORNETOR Mobile ", jsonResult, "OK");

                            // Runs after every subject added, so the index and year boxes are
                            // refreshed each time. The results list waits until ResultsLoop ends.
                            await DisplayFormData();

                        }

                        else
                        {
                            await DisplayAlert("NORNETOR Mobile ", "A Problem Occured", "OK");
                        }

                    }

                }

                catch (Exception ex)
                {
                    await DisplayAlert("General Error!  ", ex.InnerException?.Message ?? "", "Ok");
                }
            }

            //If internet is not connected
            else
            {
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }
        }

        /// <summary>
        /// PopAsync is not awaited, so the handler returns before the page has been removed from
        /// the navigation stack.
        /// </summary>
        void cmdClose_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
