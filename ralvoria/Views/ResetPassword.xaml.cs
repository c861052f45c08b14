/*
 * Asks the campus server to reset a user's password and reports its reply. The constructor stores
 * the user number and campus, and the button handler runs ProcessPasswordChange under a loading
 * dialog. With internet access, the user number and escaped email go as a GET query, and the page
 * closes unless the reply mentions "error". Without it, a no-internet popup appears while the
 * "internet" preference holds "-".
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ralvoria.Libraries;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPassword : ContentPage
    {
        private  HttpClient _client = new HttpClient();
        private string _usernm = "";
        private string _campus;
        public ResetPassword(string usernm,string campus)
        {
            InitializeComponent();
            // Resets the "internet" mark when the page opens, so the check below shows the popup.
            Preferences.Set("internet", "-");

            _usernm = usernm;
            _campus = campus;
            lbl_header.Text = "PASSWORD RESET FOR \n\nUSER NO: " + usernm + "\n";

        }

       

        private async Task ProcessPasswordChange()
        {
            var current = Connectivity.NetworkAccess;
            if (current == NetworkAccess.Internet)
            {
                try
                {

                    // txt_email.Text is null until something is typed, so ?? "" sends an empty
                    // email value instead of throwing.
                    string web_url = MobileConfig.GetWebAddress(_campus)+"remote_login.aspx?dataFormat=Reset&unm=" + _usernm
                               + "&email=" + Uri.EscapeDataString(txt_email.Text ?? "");

                    string web_content = await _client.GetStringAsync(web_url);
                    await DisplayAlert("Info", web_content ?? "", "OK");

                    // Case-insensitive, so a reply such as "Error: unknown user" keeps the page
                    // open for another try.
                    if (!web_content.ToLower().Contains("error") == true)
                    {
                        Navigation.RemovePage(this);
                    }
                }
                catch (Exception ex)
                {
                    // HTTP failures land here and leave the page open.
                    await DisplayAlert("Reset Error", "Please Check Your Email and try again [" + ex.Message + "]", "OK");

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

        private async void CmdResetPassword_Clicked(object sender, EventArgs e)
        {
            // Disposing hides the dialog after the request and its alerts finish.
            using (Acr.UserDialogs.UserDialogs.Instance.Loading("Resetting Password..."))
            {
                await ProcessPasswordChange();
            }
        }
    }
}
