/*
 * Signs a user in against the chosen campus's server and opens the student or staff home page.
 * ProcessLogin checks connectivity and that the username, password and campus are filled in, sends
 * the credentials as query parameters and reads a JSON list of users from the reply. For a Student
 * or Staff user, the details are stored in preferences, which later pages read for the campus and
 * user number; any other reply is refused. The reset and admissions handlers only navigate to
 * their pages.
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
    public partial class Login : ContentPage
    {
        public Login()
        {
            InitializeComponent();
            // The last campus used is offered again; the first run starts on Main Campus.
            picker_campus.SelectedItem = Preferences.Get("campus", "Main Campus");
        }

        private async void CmdLogin_Clicked(object sender, EventArgs e)
        {
            await ProcessLogin();
        }

        private async void CmdReset_Tapped(object sender, EventArgs e)
        {
            // A reset needs a username and a campus, and both are handed to ResetPassword. The
            // password field is not checked.
            if (string.IsNullOrEmpty(txtusername.Text) || picker_campus.SelectedItem == null)
            {
                await DisplayAlert("NORNETOR Mobile ", "Data Error! Please Enter valid information and try again", "OK");
                return;
            }
            await Navigation.PushAsync(new ResetPassword(txtusername.Text, picker_campus.SelectedItem.ToString()));
        }

        private async void CmdAdmissions_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AdmissionsHome());
        }

        async Task ProcessLogin()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // The loading dialog is disposed only when this block ends, which is after any
                // alert or navigation inside it has been awaited.
                using (UserDialogs.Instance.Loading("Authenticating...", null, null, true))
                {
                    if (!string.IsNullOrEmpty(txtusername.Text) && !string.IsNullOrEmpty(txtpassword.Text) && picker_campus.SelectedItem != null)
                    {
                        try
                        {
                            string campus = picker_campus.SelectedItem.ToString();
                            using (var client = new HttpClient())
                            {
                                // The username and password are escaped, so characters such as &
                                // or spaces stay inside their own query values.
                                string url = MobileConfig.GetWebAddress(campus) + "remote_login.aspx?dataFormat=Login&unm=" + Uri.EscapeDataString(txtusername.Text) + "&passwd=" + Uri.EscapeDataString(txtpassword.Text);
                                string reply = await client.GetStringAsync(url);
                                UserModel user = null;
                                // An empty list "[]" means no matching account. It leaves user
                                // null, which leads to the refusal below.
                                if (reply != "[]")
                                {
                                    // With several rows the last one wins, since each pass
                                    // overwrites user.
                                    foreach (var item in JsonConvert.DeserializeObject<List<UserModel>>(reply))
                                    {
                                        user = item;
                                    }
                                }
                                // Only the roles Student and Staff are let in. A user with any
                                // other role gets the same refusal as an unknown account.
                                if (user != null && (user.user_role == "Student" || user.user_role == "Staff"))
                                {
                                    // These are stored before navigation because later pages read
                                    // campus, userno and the other keys from preferences.
                                    Preferences.Set("campus", campus);
                                    Preferences.Set("password", txtpassword.Text);
                                    Preferences.Set("userno", user.user_no);
                                    Preferences.Set("username", user.user_names);
                                    Preferences.Set("photo", user.user_photo);
                                    Preferences.Set("phone", user.user_phone);
                                    Preferences.Set("email", user.user_email);
                                    Preferences.Set("role", user.user_role);
                                    // The role is also written to Application.Current.Properties,
                                    // a store separate from Preferences.
                                    Application.Current.Properties["role"] = user.user_role;
                                    // Login shows again after a logout: it keeps no password.
                                    txtpassword.Text = "";
                                    if (user.user_role == "Student")
                                    {
                                        await Navigation.PushAsync(new EL_StudHome());
                                    }
                                    else
                                    {
                                        await Navigation.PushAsync(new EL_StaffHome());
                                    }
                                }
                                else
                                {
                                    await DisplayAlert("NORNETOR Mobile ", "Permission Denied. Check and Try Again ", "OK");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Shows the inner exception's message when there is one, and otherwise
                            // the exception's own message.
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
                // When offline, no request is made and the fields keep what was typed.
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }
        }
    }
}
