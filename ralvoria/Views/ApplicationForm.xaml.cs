/*
 * Loads an applicant's bio-data from a remote admissions endpoint into the page's controls when
 * the page appears, and posts edited values back when the user saves. OnAppearing awaits
 * DisplayFormData, which posts the stored applic_no and copies the returned record into the
 * controls and into app preferences. The save button runs ProcessUpdates, which checks the
 * required fields, posts them with the formNo preference written by the load, shows the server's
 * reply and then reloads. The two calls share state only through preferences, so a save made
 * before any successful load sends formNo "0". A menu button opens the results or documents pages.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ralvoria.Model;
using ralvoria.Libraries;
using System.Collections.Generic;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationForm : ContentPage

    {

        public ApplicationForm()
        {
            InitializeComponent();
        }

        private void cmdSubmit_Clicked(object sender, EventArgs e)
        {

        }

        private void cmdResults_Clicked(object sender, EventArgs e)
        {

        }

        private void cmdDocuments_Clicked(object sender, EventArgs e)
        {

        }



        protected override  async void OnAppearing()
        {

            // A stored "formlock" of "1" turns saving off; nothing in this page turns the button
            // back on once it is off.
            if (Xamarin.Essentials.Preferences.Get("formlock", "0") == "1")
            { 
                cmdSaveData.IsEnabled = false;
            }
            // The loading overlay is disposed when the using block ends, so it stays up until the
            // fetch and any error alert have finished; the toast below is shown whether or not the
            // load succeeded.
            using (UserDialogs.Instance.Loading("Loading...", null, null, true))
            {

                await DisplayFormData();
                UserDialogs.Instance.Toast("Please fill in any missing data and save");

            }
            // Runs only after the awaited load, so the base handler sees the controls already
            // filled.
            base.OnAppearing();

        }
        async Task DisplayFormData()
        {

            // The request is made only when the device reports full internet access; any other
            // state goes straight to the connection alert at the end.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {


                try
                {

                    // A new client is created for each call and disposed when the block ends, so
                    // nothing is shared between loads and saves.
                    using (HttpClient client = new HttpClient())
                    {

                        client.BaseAddress = new Uri(MobileConfig.AdmissionsLink);

                        // The server is asked for the record keyed by the stored applic_no; with
                        // no stored value the fallback "-" is sent.
                        var formData = new FormUrlEncodedContent(new[]
                        {
                                    new KeyValuePair<string, string>("op", "FormData"),
                                    new KeyValuePair<string, string>("username", Xamarin.Essentials.Preferences.Get("applic_no", "-"))

                                });

                        HttpResponseMessage result = await client.PostAsync("api.aspx", formData);

                        if (result.IsSuccessStatusCode)
                        {


                            // The body is read as a JSON array. Every element overwrites the same
                            // controls and preferences, so with two records the second one's
                            // values are the ones left showing, and an empty array leaves the form
                            // as it was.
                            foreach (ApplicFormModel retItem in JsonConvert.DeserializeObject<List<ApplicFormModel>>(await result.Content.ReadAsStringAsync()))
                            {
                                txt_applicantName.Text = retItem.stud_name;
                                txt_email.Text= retItem.stud_email;
                                if(retItem.stud_birthdate!=null)
                                {
                                    // A null birthdate leaves the date picker on whatever date it
                                    // already held.
                                    txtDOB.Date = retItem.stud_birthdate.Value;
                                }
                                txt_phoneno.Text= retItem.stud_phone;
                                txt_sex.SelectedItem = retItem.stud_sex;
                                txt_nationality.Text = retItem.stud_nationality;
                                txt_phyaddress.Text= retItem.stud_phy_address;
                                txt_marital_status.SelectedItem = retItem.stud_mar_stat;
                                txtResidenceCountry.Text = retItem.residence_country;
                                txt_campus.SelectedItem = retItem.stud_campus;
                                txt_religion.SelectedItem = retItem.stud_religion;
                                txt_sponsor.Text = retItem.stud_sponsor;
                                txt_sponsorcontact.Text= retItem.sponsor_contact;
                               
                                txt_entry_method.SelectedItem = retItem.stud_entry_method;


                                // formNo is read back by ProcessUpdates as the key of the record
                                // to update; applic_name and nationality are stored for later
                                // reads.
                                Xamarin.Essentials.Preferences.Set("formNo", retItem.firmNo.ToString());
                                Xamarin.Essentials.Preferences.Set("applic_name", retItem.stud_name);
                                Xamarin.Essentials.Preferences.Set("nationality", retItem.stud_nationality);
                                // The "\n" puts the form number on a second label line, for
                                // example form 42 shows "FORM NO :: 42" under "BIO DATA".
                                lbl_biodata.Text = "BIO DATA \nFORM NO :: " + retItem.firmNo.ToString();

                            }
                        }

                        else
                        {
                            // A non-success status leaves every control unchanged.
                            await DisplayAlert("NORNETOR Mobile ", "A Problem Occured", "OK");
                        }

                    }


                }
                catch (Exception e)
                {
                    // The inner exception's message is shown when there is one, since a wrapped
                    // HTTP or parse failure is often more specific there; otherwise the outer
                    // message is shown.
                    await DisplayAlert("General Error!  ", e.InnerException?.Message ?? e.Message, "Ok");
                }

            }
            else
            {
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }




        }

        /// <summary>
        /// Sends the edited form to the server and, on success, reloads it so the controls and
        /// preferences match what was stored.
        /// </summary>
        async Task ProcessUpdates()
        {

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // This overlay opens inside the "Updating..." overlay that cmdSaveData_Clicked
                // already holds, and closes before that one does.
                using (UserDialogs.Instance.Loading("Saving...", null, null, true))
                {

                    // The name and every picker read by SelectedItem below must be filled in.
                    if (!string.IsNullOrEmpty(txt_applicantName.Text) && txt_sex.SelectedItem != null && txt_religion.SelectedItem != null
                        && txt_entry_method.SelectedItem != null && txt_marital_status.SelectedItem != null && txt_campus.SelectedItem != null)
                    {


                        try
                        {
                            using (HttpClient client = new HttpClient())
                            {
                                client.BaseAddress = new Uri(MobileConfig.AdmissionsLink);

                                // Text entries are sent as they are, even when empty, and only the
                                // pickers were checked above. The birthdate uses a fixed
                                // month-day-year pattern, so 5 March 2001 is sent as "03-05-2001".
                                var formData = new FormUrlEncodedContent(new[]
                                    {
                                    new KeyValuePair<string, string>("op", "SaveBioData"),
                                    new KeyValuePair<string, string>("applic_name", txt_applicantName.Text),
                                    new KeyValuePair<string, string>("applic_sex", txt_sex.SelectedItem.ToString()),
                                    new KeyValuePair<string, string>("applic_nationality", txt_nationality.Text),
                                    new KeyValuePair<string, string>("applic_religion", txt_religion.SelectedItem.ToString()),
                                    new KeyValuePair<string, string>("applic_entrymethod", txt_entry_method.SelectedItem.ToString()),
                                    new KeyValuePair<string, string>("applic_sponsor", txt_sponsor.Text),
                                    new KeyValuePair<string, string>("applic_sponsor_contact", txt_sponsorcontact.Text),
                                    new KeyValuePair<string, string>("applic_birthdate", txtDOB.Date.ToString("MM-dd-yyyy")),
                                    new KeyValuePair<string, string>("applic_mobileno", txt_phoneno.Text),
                                    new KeyValuePair<string, string>("applic_phyaddress", txt_phyaddress.Text),
                                    new KeyValuePair<string, string>("applic_email", txt_email.Text),
                                    new KeyValuePair<string, string>("applic_marital_status", txt_marital_status.SelectedItem.ToString()),
                                    new KeyValuePair<string, string>("applic_stud_campus", txt_campus.SelectedItem.ToString()),

                                    new KeyValuePair<string, string>("applic_residence", txtResidenceCountry.Text),
                                    new KeyValuePair<string, string>("formNo", Xamarin.Essentials.Preferences.Get("formNo", "0")),
                                });

                                HttpResponseMessage result = await client.PostAsync("api.aspx", formData);

                                if (result.IsSuccessStatusCode)
                                {
                                    // The reply body is shown to the user word for word as the
                                    // alert message, and the reload waits until the alert is
                                    // dismissed.
                                    string resultValue = await result.Content.ReadAsStringAsync();
                                    await UserDialogs.Instance.AlertAsync(resultValue, "NORNETOR Mobile ", "OK");
                                    await DisplayFormData();
                                }

                                else
                                {
                                    // On a failed save, nothing is reloaded, so the user's unsaved
                                    // edits stay in the controls.
                                    await DisplayAlert("NORNETOR Mobile ", "A Problem Occured", "OK");
                                }

                            }


                        }
                        catch (Exception e)
                        {
                            await DisplayAlert("General Error!  ", e.InnerException?.Message ?? e.Message, "Ok");
                        }
                    }
                    else
                    {
                        // Reached when the name is empty or any of the five pickers has no
                        // selection; nothing is sent to the server.
                        await DisplayAlert("NORNETOR Mobile ", "Data Error! Please Enter valid information and try again", "OK");
                    }




                }
            }
            else
            {
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }
        }



        private async void cmdAdditional_Clicked(object sender, EventArgs e)
        {
            // The sheet returns the chosen button's text, "Close" for cancel, or null when
            // dismissed. The null-conditional calls and the "== true" checks turn null into no
            // navigation.
            var choiceAction = await DisplayActionSheet("Application Data", "Close", null, "Add | View Results", "Upload | View Documents");

            if (choiceAction?.Contains("Results") == true)
            {
                // Matching on a substring means each branch depends on the words "Results" and
                // "Documents" staying in the button labels above.
                await Navigation.PushAsync(new ApplicantResults());

            }
            else if (choiceAction?.Contains("Documents") == true)
            {

                await Navigation.PushAsync(new ApplicDocuments());
            }
        }

        private void cmdSubmitForm_Clicked(object sender, EventArgs e)
        {

        }

        private async void cmdSaveData_Clicked(object sender, EventArgs e)
        {

            // ProcessUpdates checks connectivity itself, so this overlay only covers the time
            // until it returns.
            using (UserDialogs.Instance.Loading("Updating...", null, null, true))
            {
                await ProcessUpdates();
            }
        }
    }
}
