/*
 * Lets a student request a passout for the academic year and semester passed to the constructor.
 * When the page appears, it fetches the profile for the stored user number and closes the page if
 * the first record's sex starts with "M". Submitting sends the exit date, return date and escaped
 * reason as a GET query to the campus web address. It then shows the raw reply and pops the page
 * if the reply contains "Success". Both requests skip the network when there is no internet,
 * showing a popup only while the "internet" preference is unset.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Extensions;

using Newtonsoft.Json;
using System.Collections.Generic;

using Xamarin.Essentials;

using Acr.UserDialogs;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPassout : ContentPage
    {
        /// <summary>
        /// One client serves both requests for the page's lifetime.
        /// </summary>
        HttpClient _client = new HttpClient();
        string acadyear;
        string semester;

        public NewPassout (string acad, string sem)
		{

			InitializeComponent ();
            acadyear = acad;
            semester = sem;

            // The placeholders are swapped so the semester prints first, e.g. acad "X" and sem "2"
            // give "NEW PASSOUT FOR\nSEMESTER 2, X".
            lbl_header.Text = string.Format("NEW PASSOUT FOR\nSEMESTER {1}, {0}", acad, sem);
        }

        protected async override void OnAppearing()
        {
            // The gender check finishes before the base call, so the page can be removed as it
            // first shows.
            await VerifyGender();
            base.OnAppearing();
        }
       
        async void cmdSubmit_Clicked(object sender, EventArgs e)
        {
            // The loading dialog closes when the using block ends, whether the submit succeeds or
            // throws.
            using (var userdialog = UserDialogs.Instance.Loading("Loading..."))
            {
                
                await SubmitPassout();
            }

        }


        protected async Task SubmitPassout()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // Both dates are sent as MM-dd-yyyy, and only the reason is URL-escaped, with
                    // a null reason sent as an empty string.
                    string json_link = Libraries.MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) +
               String.Format("DataFinder.aspx?dataFormat=NewPassout&regno={0}&acad={1}&sem={2}" +
               "&exit_date={3}&return_date={4}&reason={5}", Preferences.Get("userno", "-"), acadyear, semester,
               txtExitDate.Date.ToString("MM-dd-yyyy"),txtReturnDate.Date.ToString("MM-dd-yyyy"), Uri.EscapeDataString(txtReason.Text ?? ""));

                    string json = await _client.GetStringAsync(json_link);

                    UserDialogs.Instance.Alert(json);
                    // Any reply containing "Success" counts as accepted; other replies stay on the
                    // page after the alert.
                    if (json.Contains("Success"))
                    {
                        await Navigation.PopAsync();
                    }
                }
                catch (Exception e)
                {
                    UserDialogs.Instance.Alert("Error! " + e.Message);
                }
            }
            else
            {
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
        }

        private void cmdClose_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }



        protected async Task VerifyGender()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {

                    string json_link = Libraries.MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) +
                        String.Format("DataFinder.aspx?dataFormat=studentprofile&regno=" + Preferences.Get("userno", "-"));

                    string json = await _client.GetStringAsync(json_link);
                    // The reply is cached in preferences and read back from there for parsing.
                    Preferences.Set("stud_json", json);


                    List<Model.StudentModel> studentdtl = new List<Model.StudentModel>(JsonConvert.DeserializeObject<List<Model.StudentModel>>(Preferences.Get("stud_json", "[]")));

                    // An empty list or a null sex throws here, and the empty catch swallows it,
                    // leaving the page open.
                    if (studentdtl[0].stud_sex.StartsWith("M"))
                    {
                        await UserDialogs.Instance.AlertAsync("SORRY! Passouts are ONLY for Female Students", "Caution", "OK");
                        Navigation.RemovePage(this);
                    }
                

                }
                catch (Exception)
                {
                }


            }
            else
            {
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
        }
    }

}
