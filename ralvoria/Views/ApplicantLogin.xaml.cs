/*
 * Signs an applicant in against the admissions API and caches the returned profile in Preferences
 * for later screens. The login button runs ProcessLogin, which checks connectivity, validates the
 * two fields, posts form-encoded credentials, and then either shows the server's denial text or
 * stores the returned applicant fields and pushes the admissions home page. The new-account link
 * pushes the registration page instead.
 */
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicantLogin : ContentPage
    {
        public ApplicantLogin()
        {
            InitializeComponent();
        }





        private async void CmdNewAccount_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ApplicantRegister());
        }

        private async void CmdLogin_Clicked(object sender, EventArgs e)
        {
            await ProcessLogin();
        }




        private void CmdReset_Tapped(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Checks run in a fixed order: connectivity first, then field validation, then the
        /// request, so no request is sent offline or with an empty username.
        /// </summary>
        async Task ProcessLogin()
        {

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)//Checking for internet First
            {
                // The loading indicator stays up until this block ends, including while any alert
                // inside it is awaited.
                using (UserDialogs.Instance.Loading("Authenticating...", null, null, true))
                {
                    // The username must be neither null nor empty, while the password is only
                    // compared against the empty string.
                    if (!string.IsNullOrEmpty(txtusername.Text) && txtpassword.Text != "")
                    {

                        try
                        {
                            using (var client = new HttpClient())
                            {
                                // The relative path "api.aspx" is resolved against this base
                                // address, and "op" picks the server action while "unm" and "upw"
                                // carry the credentials.
                                client.BaseAddress = new Uri(MobileConfig.AdmissionsLink);
                                var content = new FormUrlEncodedContent(new[]
                                {
                                    new KeyValuePair<string, string>("op", "Login"),
                                    new KeyValuePair<string, string>("unm", txtusername.Text),
                                    new KeyValuePair<string, string>("upw", txtpassword.Text)
                                });
                                var result = await client.PostAsync("api.aspx", content);
                                // A non-success status shows a generic alert without reading the
                                // response body.
                                if (result.IsSuccessStatusCode)
                                {

                                    string reply = await result.Content.ReadAsStringAsync();
                                    // Any reply containing "Denied" is shown verbatim as the alert
                                    // text; anything else is treated as a JSON array of
                                    // applicants.
                                    if (reply.Contains("Denied"))
                                    {
                                        await UserDialogs.Instance.AlertAsync(reply, "NORNETOR Mobile ", "OK");
                                    }
                                    else
                                    {
                                        // A reply that deserializes to null makes the list copy
                                        // below throw, which the catch block reports.
                                        var applicants = JsonConvert.DeserializeObject<List<ApplicantModel>>(reply);
                                        foreach (var m in new List<ApplicantModel>(applicants))
                                        {
                                            // Each iteration overwrites the same keys, so with
                                            // several entries the last one's values remain; an
                                            // empty list writes nothing but still navigates home.
                                            Preferences.Set("applic_no", m.username);
                                            Preferences.Set("applic_name", m.full_names);
                                            Preferences.Set("applic_phone", m.phone_no);
                                            Preferences.Set("applic_email", m.email);
                                            Preferences.Set("applic_status", m.account_stat);
                                            // A Pending account may still fill its form; any other
                                            // status has submitted it, so the form is locked.
                                            Preferences.Set("formlock", m.account_stat == "Pending" ? "0" : "1");

                                        }

                                        //Proceed to Admissions Home
                                        await Navigation.PushAsync(new ApplicantHome());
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
                            // The inner exception's message is preferred when present, which for
                            // HttpClient failures usually holds the network cause.
                            await DisplayAlert("General Error!  ", ex.InnerException?.Message ?? ex.Message ?? "", "Ok");
                        }

                    }
                    else
                    {
                        await DisplayAlert("NORNETOR Mobile ", "Data Error! Please Enter valid information and try again", "OK");
                    }
                }
            }
            else
            {
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }



        }
    }
}
