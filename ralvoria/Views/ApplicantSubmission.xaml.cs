/*
 * Shows the course choices saved for the applicant's form, lets the user delete a choice or open a
 * page to add one, and submits the finished form to the admissions API. Each network method checks
 * for internet access and then posts form-encoded fields, keyed by an "op" value, to api.aspx
 * under MobileConfig.AdmissionsLink. Results and errors are reported through alerts. The form
 * number, applicant number and nationality come from Preferences. A "formlock" preference, written
 * on submit and read whenever the page appears, keeps the add and submit buttons disabled after a
 * completed submission.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Acr.UserDialogs;
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicantSubmission : ContentPage
    {
        /// <summary>
        /// Sets only the fixed notes and disclaimer text; the choice list is loaded later in
        /// OnAppearing, so it is refreshed each time the page appears, not just once at
        /// construction.
        /// </summary>
        public ApplicantSubmission()
        {
            InitializeComponent();
            lbl_notes.Text = @"Important Notes

1. No student shall be admitted for more than one programme at a time, except for authorised Concurrent diploma in Education
2. Degree certificates and transcript originals shall be scanned and attached as documents. No Photocopies shall be allowed
3. ONLY PAID applications shall be processed. International students should endeavour to ensure that their payments are aknowledged if not done through Paypal";
            lbl_disclaimer.Text = @"Disclaimer

Applicants who do not possess the minimum qualifications as indicated against each programme and or possess qualifications that are not recognised by government or its agencies should not apply. It is the responsibility of the candidate to ensure that he / she possesses the minimum qualifications from a recognised institution.Any subsequent discovery of violation of this requirement as per NORNETOR Admissions policy including but not limited to submission of false documents and incomplete information, impersonation and erroneous admission shall lead to automatic discontinuation from the University or cancellation of award already obtained.";


        }

        /// <summary>
        /// A missing "formlock" key reads as "0", so a fresh install starts unlocked. This method
        /// only disables the buttons and never enables them.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (Preferences.Get("formlock", "0") == "1")
            {
                cmdNewChoice.IsEnabled = false;
                cmdSubmitData.IsEnabled = false;
            }
            // Disposing the loading handle hides the overlay, so it stays visible until
            // LoadCoursesData has finished, including any alert it awaits.
            using (UserDialogs.Instance.Loading("Loading...", null, null, true))
                await LoadCoursesData();
            base.OnAppearing();
        }

        /// <summary>
        /// When the pushed page is popped, this page's OnAppearing runs again and reloads the list,
        /// so a newly added choice appears without extra code here.
        /// </summary>
        private void cmdNewChoice_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ApplicantNewChoice());
        }

        private async void cmdSubmitData_Clicked(object sender, EventArgs e)
        {
            // Submission is blocked until the terms checkbox is ticked; nothing is sent otherwise.
            if (cb_Accept.IsChecked)
            {
                using (UserDialogs.Instance.Loading("Submitting...", null, null, true))
                    await SubmitForm();
            }
            else
            {
                await DisplayAlert("Submission Error", "You MUST accept the terms and conditions in to proceed", "Ok");
            }

        }

        /// <summary>
        /// Fetches the choices for the stored form number (defaulting to "0") and binds them to the
        /// flow list. On a non-success status, the previous items stay in place. Any exception,
        /// whether from the network or from parsing, shows "No Results Found" and clears the list.
        /// </summary>
        private async System.Threading.Tasks.Task LoadCoursesData()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(MobileConfig.AdmissionsLink);

                        var values = new Dictionary<string, string>
                        {
                            {"op","CourseChoices" },
                            {"formNo",Preferences.Get("formNo","0")}
                        };

                        var content = new FormUrlEncodedContent(values);
                        var response = await client.PostAsync("api.aspx", content);

                        if (response.IsSuccessStatusCode)
                        {
                            var responsedata = await response.Content.ReadAsStringAsync();
                            var items = JsonConvert.DeserializeObject<List<ApplicChoiceModel>>(responsedata);
                            // If the body is the JSON literal null, items is null and the List
                            // constructor throws. The catch below then clears the list instead of
                            // binding null silently.
                            lv_choices.FlowItemsSource = new List<ApplicChoiceModel>(items);



                        }
                        else
                        {
                            await DisplayAlert("NORNETOR Mobile ", "A Problem Occured", "OK");
                        }
                    }
                }
                catch (Exception)
                {
                    await DisplayAlert("NORNETOR Mobile", "No Results Found", "Ok");
                    lv_choices.FlowItemsSource = null;
                }
            }
            else
            {
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }

        }

        /// <summary>
        /// Tapping any row asks for confirmation, then deletes that choice and reloads the list
        /// under one shared loading overlay. The delete finishes before the reload, so the
        /// refreshed list reflects it.
        /// </summary>
        private async void lv_choices_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            var Item = (ApplicChoiceModel)e.Item;

            var answer = await DisplayAlert("Choice Deletion","Delete Choice?","Yes","No");
            if (answer)
            {
                using (UserDialogs.Instance.Loading("Deleting...", null, null, true))
                {
                    // The model's ID is sent as its string form in the "chid" field.
                    await DeleteChoice(Item.ID.ToString());
                    await LoadCoursesData();
                }
            }
        }

        /// <summary>
        /// Deletes one choice by id. The server's reply text is shown to the user as the result
        /// message.
        /// </summary>
        private async System.Threading.Tasks.Task DeleteChoice(string chid)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(MobileConfig.AdmissionsLink);

                        var values = new Dictionary<string, string>
                        {
                            {"op","DeleteChoice" },
                            {"chid",chid }
                        };

                        var content = new FormUrlEncodedContent(values);
                        var response = await client.PostAsync("api.aspx", content);

                        // The status code is not checked here, so the body of an error response is
                        // shown just like a success message.
                        var responsedata = await response.Content.ReadAsStringAsync();
                        await DisplayAlert("NORNETOR Mobile", responsedata, "Ok");

                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("NORNETOR Mobile", "Error! [" + ex.Message + "]", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }


        }

        /// <summary>
        /// Sends the form number, applicant number and nationality, using "0", "0" and "-" when a
        /// preference is missing.
        /// </summary>
        private async System.Threading.Tasks.Task SubmitForm()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(MobileConfig.AdmissionsLink);

                        var values = new Dictionary<string, string>
                        {
                            {"op","SubmitForm" },
                            {"formNo",Preferences.Get("formNo","0") },
                            {"applic_no",Preferences.Get("applic_no","0") },
                            {"nationality",Preferences.Get("nationality","-") }
                        };

                        var content = new FormUrlEncodedContent(values);
                        var response = await client.PostAsync("api.aspx", content);

                        var responsedata = await response.Content.ReadAsStringAsync();
                        // The lock depends only on whether the reply contains the substring
                        // "Completed". Any other reply clears the lock and re-enables both
                        // buttons, so a failed submit can be retried.
                        if (responsedata.Contains("Completed"))
                        {
                            Preferences.Set("formlock", "1");
                            cmdNewChoice.IsEnabled = false;
                            cmdSubmitData.IsEnabled = false;
                        }
                        else
                        {
                            Preferences.Set("formlock", "0");
                            cmdNewChoice.IsEnabled = true;
                            cmdSubmitData.IsEnabled = true;
                        }
                        await DisplayAlert("NORNETOR Mobile", responsedata, "Ok");

                    }
                }
                catch (Exception ex)
                {
                    // On an exception, "formlock" and the buttons keep their previous state; only
                    // the error message is shown.
                    await DisplayAlert("NORNETOR Mobile", "Error! [" + ex.Message + "]", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }
        }
    }
}
