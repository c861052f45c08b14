/*
 * Lets the user change their password: the button handler checks that the new and confirm fields
 * match, then shows a loading dialog while ProcessPasswordChange sends both passwords to the
 * campus server as a GET query and shows the reply text in an alert.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using ralvoria.Libraries;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Extensions;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePassword : ContentPage
    {
        private HttpClient _client = new HttpClient();

        public ChangePassword()
        {
            InitializeComponent();
        }

        async Task ProcessPasswordChange() 
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // Placeholder order differs from argument order: {0} is the user number, {2}
                    // the current password and {1} the new password.
                    var serverCall = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + String.Format("remote_login.aspx?dataFormat=PasswordChange&unm={0}&ups={2}&newups={1}", Preferences.Get("userno", "-"), Uri.EscapeDataString(txt_newpassword.Text ?? ""), Uri.EscapeDataString(txt_curpassword.Text ?? ""));
                    var content = await _client.GetStringAsync(serverCall);
                    // Any reply containing "error", in any letter case, counts as failure and
                    // leaves the stored password unchanged.
                    if (!content.ToLower().Contains("error")) Preferences.Set("password", txt_newpassword.Text ?? "");

                    await DisplayAlert("NORNETOR Mobile", content ?? "", "OK");
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine("NORNETOR MOBILE - " + ex.Message);
                    await DisplayAlert("Error! ", ex.Message, "OK");
                }
            }
            else if (Preferences.Get("internet", "-") == "-")
            {
                // The popup appears only while the "internet" preference is unset; otherwise
                // nothing is shown offline.
                await this.Navigation.PushPopupAsync(new pop_nointernet(), true);

            }
        }

        private async void cmdChangePassword_Clicked(object sender, EventArgs e)
        {
            // Mismatched fields return here, before any network call.
            if (txt_newpassword.Text != txt_confirmpassword.Text)
            {
                await DisplayAlert("Error! ", "Non-Matching Passwords. Check and try again", "OK");
                return;
            }

            // Disposing the dialog closes it once the request finishes.
            using (UserDialogs.Instance.Loading("Changing Password...")) { 
                await ProcessPasswordChange();
            }
        }
    }
}
