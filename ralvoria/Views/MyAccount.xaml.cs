/*
 * Shows the signed-in user's account details from values kept in Xamarin.Essentials Preferences,
 * and lets the user refresh them from the campus server. ShowData copies campus, user number,
 * name, email and phone into the labels and picks a photo address by role; it runs each time the
 * page appears and after a refresh. The refresh button runs Verification under a loading dialog.
 * Verification logs in with the stored user number and password, parses the JSON reply as
 * UserModel entries, and stores Student or Staff details through SaveUserDetails. Any other role,
 * or an empty reply, clears all stored preferences. The full-profile button opens a student or
 * staff popup according to the stored role.
 */
using Acr.UserDialogs;
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyAccount : ContentPage
    {
        public MyAccount()
        {
            InitializeComponent();
        }

        private async void CmdChangePassword_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ChangePassword());

        }

        private async void cmdRefresh_Clicked(object sender, EventArgs e)
        {
            // The dialog stays up until both the server check and the redraw finish, and it closes
            // when the using block is disposed.
            using (var dialog = UserDialogs.Instance.Loading("Updating..."))
            {
                await Verification();
                ShowData();
            }

        }
        protected override void OnAppearing()
        {
            // Labels are refilled from stored values whenever the page comes into view, without
            // any network call.
            ShowData();
            base.OnAppearing();
        }
        protected async Task Verification()
        {
            var client = new HttpClient();
            // Without internet access no request is made, and the stored details stay as they are.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Starting at "-" lets the error alert still show something if building the
                // address throws.
                string loginAddress = "-";
                try
                {
                    loginAddress = MobileConfig.GetWebAddress(Preferences.Get("campus", "0").ToString()) + "remote_login.aspx";
                    // The password is escaped so characters such as & or = can't break the query
                    // string, and any missing preference falls back to "0".
                    var requestAddress = loginAddress + "?dataFormat=Login&unm=" + Preferences.Get("userno", "0") + "&passwd=" + Uri.EscapeDataString(Preferences.Get("password", "0"));
                    var response = await client.GetStringAsync(requestAddress);
                    // A literal "[]" reply is treated as a failed login.
                    if (response != "[]")
                    {
                        List<UserModel> users = new List<UserModel>(JsonConvert.DeserializeObject<List<UserModel>>(response));
                        // Entries are handled in order, so with several users each later one
                        // overwrites what the earlier ones stored.
                        foreach (var item in users)
                        {
                            if (item.user_role == "Student")
                            {
                                SaveUserDetails(item.user_no, item.user_names, item.user_photo, item.user_phone, item.user_email, item.user_role);
                            }
                            else if (item.user_role == "Staff")
                            {
                                SaveUserDetails(item.user_no, item.user_names, item.user_photo, item.user_phone, item.user_email, item.user_role);
                            }
                            else
                            {
                                // Clearing removes every key, so a later ShowData shows the "-"
                                // defaults.
                                Preferences.Clear();
                                await Navigation.PopToRootAsync();
                                await DisplayAlert("NORNETOR Mobile ", "Permission Denied. Check and Try Again ", "OK");
                            }

                        }

                    }
                    else
                    {
                        Preferences.Clear();
                        await DisplayAlert("NORNETOR Mobile ", "Permission Denied. Check and Try Again ", "OK");
                    }
                }
                catch (Exception exp)
                {
                    // Shows the inner exception's message when there is one, followed by the
                    // address in brackets.
                    await DisplayAlert("General Error!  ", (exp.InnerException ?? exp).Message + "[" + loginAddress + "]", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Alert ", "No internet Connection Please ", "Ok");
            }
        }
        private void ShowData()
        {

            // Students get a campus-specific photo address and everyone else gets the staff link.
            // Both append the user number, so user 1234 gives ".../1234_photo.jpg".
            if (Preferences.Get("role", "") == "Student")
            {
                img_profilepic.Source = "no_photo.png";
                img_profilepic.Source = ImageSource.FromUri(new Uri(MobileConfig.GetPhotoAddress(Preferences.Get("campus", "-")) + Preferences.Get("userno", "-") + "_photo.jpg"));

            }
            else
            {
                img_profilepic.Source = "no_photo.png";
                img_profilepic.Source = ImageSource.FromUri(new Uri(MobileConfig.MainCampusStaffPhotolink + Preferences.Get("userno", "-") + "_photo.jpg"));

            }


            txt_campus.Text = Preferences.Get("campus", "-");
            txt_profile_username.Text = Preferences.Get("username", "-").ToUpper();
            txt_profile_userno.Text = Preferences.Get("userno", "-").ToString();
            txt_profile_email.Text = Preferences.Get("email", "-");
            txt_profile_phone.Text = Preferences.Get("phone", "-");


        }

        private async void cmdFullProfile_Clicked(object sender, EventArgs e)
        {
            // A missing role reads as "-", so it opens the staff popup.
            if (Preferences.Get("role", "-") == "Student")
            {
                await Navigation.PushPopupAsync(new pop_student_profile());

            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new pop_staff_profile());

            }
        }

        /// <summary>
        /// Writes six keys and then redraws. Campus and password are left untouched, so the next
        /// refresh reuses them.
        /// </summary>
        private void SaveUserDetails(string userno, string username, string photo, string phone, string email, string  role)
        {
            Preferences.Set("userno", userno);
            Preferences.Set("username", username);
            Preferences.Set("photo", photo);
            Preferences.Set("phone", phone);
            Preferences.Set("email", email);
            Preferences.Set("role", role);
            ShowData();

        }

    }
}
