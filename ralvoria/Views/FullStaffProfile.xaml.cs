/*
 * Shows the signed-in staff member's profile: a photo whose URL is built from the stored user
 * number, and text labels filled from staff JSON cached in Preferences. When the page appears, it
 * first draws the cached copy and then calls RefreshStaffProfile, as the refresh button also does.
 * RefreshStaffProfile downloads fresh JSON when online, caches it and redraws.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json;
using ralvoria.Model;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Extensions;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FullStaffProfile : ContentPage
    {
        /// <summary>
        /// One client per page instance, reused by every refresh.
        /// </summary>
        HttpClient _client = new HttpClient();
        public FullStaffProfile()
        {
            InitializeComponent();

            img_profilepic.Source = "no_photo.png";
            // With no stored user number the default "-" gives a URL ending in "-_photo.jpg".
            img_profilepic.Source = ImageSource.FromUri(new Uri(Libraries.MobileConfig.MainCampusStaffPhotolink + Preferences.Get("userno", "-") + "_photo.jpg" ));
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();   
            // Draws from the cache first, so earlier data shows while the download runs.
            ProfileDisplay();
            // Disposing the dialog closes it once the awaited refresh finishes.
            using (Acr.UserDialogs.UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshStaffProfile();
            }
        }

        private async void cmdRefresh_Clicked(object sender, EventArgs e)
        {
            using (Acr.UserDialogs.UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshStaffProfile();
            }
        }

        protected async System.Threading.Tasks.Task RefreshStaffProfile() 
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    // The campus preference picks the base address, and the user number is sent as
                    // scode.
                    string url = Libraries.MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("DataFinder.aspx?dataFormat=singlestaffprofile&scode=" + Preferences.Get("userno", "-"));
                    // The JSON is cached before drawing because ProfileDisplay reads only from
                    // Preferences, and the cached copy also serves later offline visits.
                    Preferences.Set("staff_json", await _client.GetStringAsync(url));
                    ProfileDisplay();
                }
                catch (Exception ee) { }
            }
            else
            {
                // The popup appears only while the "internet" preference is absent or "-".
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet(),  true);
                }
            }
        }
        void ProfileDisplay() 
        {
            try
            {
                // Reads only the cached JSON, so it works offline; the default "[]" yields an
                // empty list, stafflist[0] then throws and the catch leaves every label at its XAML
                // placeholder.
                List<StaffModel> stafflist = new List<StaffModel>(JsonConvert.DeserializeObject<List<StaffModel>>(Preferences.Get("staff_json", "[]")));
                // A null emp_name throws here, so every label keeps its placeholder.
                txt_profile_username.Text = stafflist[0].emp_name.ToUpper();
                txt_regno.Text = stafflist[0].Code;
                txt_profile_phone.Text = stafflist[0].phone;
                txt_profile_email.Text = stafflist[0].e_mail;
                txt_birthdate.Text = stafflist[0].dob;
                txt_gender.Text = stafflist[0].gender;
                txt_nationality.Text = stafflist[0].nationality;
                txt_bank.Text = stafflist[0].BankName;
                txt_qualif.Text = stafflist[0].qualif;
                txt_educ_level.Text = stafflist[0].curr_qualif_level;
                txt_nssfno.Text = stafflist[0].NSSFNo;
                txt_tin.Text = stafflist[0].TIN;
                txt_accountno.Text = stafflist[0].accountNo;
            }
            catch (Exception e) { }
        }
    }
}
