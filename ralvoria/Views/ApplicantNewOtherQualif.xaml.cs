/*
 * Collects one extra qualification for an applicant and posts it as form-encoded data to the
 * admissions web endpoint. Tapping submit shows a loading dialog while the post runs. The post
 * reads the applicant's form number from preferences and shows either the server's reply text or
 * an error message in an alert. Tapping close pops the page off the navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ralvoria.Libraries;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicantNewOtherQualif : ContentPage
    {
        public ApplicantNewOtherQualif()
        {
            InitializeComponent();
            // Preselecting the first award class gives SelectedItem a value before
            // AddQualification calls ToString on it.
            this.txtAwardClass.SelectedIndex= 0;
        }

        private void cmdClose_Tapped(object sender, EventArgs e)
        {
           this.Navigation.PopAsync().ConfigureAwait(true);
        }

        private async Task AddQualification()
        {
            // The request is attempted only with full internet access; any other network state
            // goes straight to the connection alert.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    //Initialize the HttpClient
                    using (HttpClient client = new HttpClient())
                    {

                        //Set the base Web api URL
                        client.BaseAddress = new Uri(MobileConfig.AdmissionsLink);

                        //Build the form data
                        var postData = new List<KeyValuePair<string, string>>();

                        postData.Add(new KeyValuePair<string, string>("op", "NewQualif"));

                        // Falls back to "0" when no form number has been stored under "formNo".
                        postData.Add(new KeyValuePair<string, string>("formNo", Preferences.Get("formNo", "0")));

                        postData.Add(new KeyValuePair<string, string>("Qualif", this.txtQualification.Text));

                        postData.Add(new KeyValuePair<string, string>("Institution", this.txtInstitution.Text));

                        postData.Add(new KeyValuePair<string, string>("Duration", this.txtPeriod.Text));

                        postData.Add(new KeyValuePair<string, string>("awardClass", this.txtAwardClass.SelectedItem.ToString()));

                        HttpContent content = new FormUrlEncodedContent(postData);

                        //Post the new qualification
                        HttpResponseMessage response = await client.PostAsync("api.aspx", content);
                        // On success the raw response body is shown to the user unchanged; any
                        // non-success status gets a generic message instead.
                        if (response.IsSuccessStatusCode)
                        {
                            string jsonResponse = await response.Content.ReadAsStringAsync();
                            await DisplayAlert("NORNETOR Mobile ", jsonResponse, "OK");
                        }
                        else
                        {
                            await DisplayAlert("NORNETOR Mobile ", "A Problem Occured", "OK");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Shows the inner exception's message when there is one, otherwise the
                    // exception's own message.
                    await DisplayAlert("General Error!  ", ex.InnerException?.Message ?? ex.Message, "Ok");
                }
            }
            else
            {
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }
        }

        async void cmdSubmitDoc_Clicked(object sender, EventArgs e)
        {
            // The loading indicator stays up until AddQualification finishes, including the time
            // its alert is open, and is dismissed when the using block disposes it.
            using (var loading = UserDialogs.Instance.Loading("Processing...", default, default, true, default))
            {
                await this.AddQualification();
            }
        }
    }
}
