/*
 * Shows the signed-in staff member's profile in a popup. Labels are filled from a JSON array
 * cached in Preferences under "staff_json", and the photo is loaded from a URL built from the
 * stored user number. On appearing, the popup first shows whatever is cached, then downloads fresh
 * data behind a loading dialog, stores it and redraws. The refresh button repeats that download.
 * Failures are swallowed, so the cached view stays.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using ralvoria.Libraries;
using ralvoria.Model;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pop_staff_profile : Rg.Plugins.Popup.Pages.PopupPage
    {
		HttpClient _client = new HttpClient();
        public pop_staff_profile()
		{
			InitializeComponent();

            img_profilepic.Source = "no_photo.png";
            img_profilepic.Source = ImageSource.FromUri(new Uri(MobileConfig.MainCampusStaffPhotolink + (Preferences.Get("userno", "-") + "_photo.jpg")));
        }
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			// Drawing from the cache before awaiting the download lets earlier data show while
			// offline or waiting.
			ProfileDisplay();
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshStaffProfile();
            }
        }

		private async void cmdRefresh_Clicked(object sender, EventArgs e)
		{
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshStaffProfile();
            }
        }
		protected async System.Threading.Tasks.Task RefreshStaffProfile()
		{
			if (Connectivity.NetworkAccess == NetworkAccess.Internet) //if we have internet
			{
				try
				{
					string weburl = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("DataFinder.aspx?dataFormat=singlestaffprofile" + "&scode=" + Preferences.Get("userno", "-"));
					// The raw response is stored before it is parsed, so the ProfileDisplay call
					// below and later openings both read it.
					Preferences.Set("staff_json", await _client.GetStringAsync(weburl));
					ProfileDisplay();
				}
				catch (Exception) { }
			}
			else if (Preferences.Get("internet", "-") == "-") //if we don't have internet
			{
				await Navigation.PushPopupAsync(new pop_nointernet());
			}
		}
		private void ProfileDisplay()
        {
			try
			{
				var thestaff = new List<StaffModel> { };
				// With nothing cached, the default "[]" gives an empty list. The index below then
				// throws, and the catch leaves every label unchanged. Only the first record is
				// ever shown.
				thestaff = JsonConvert.DeserializeObject<List<StaffModel>>(Preferences.Get("staff_json", "[]"));

				txt_profile_username.Text = thestaff[0].emp_name.ToUpper();
				txt_regno.Text = thestaff[0].Code;
				txt_profile_phone.Text = thestaff[0].phone;
				txt_profile_email.Text = thestaff[0].e_mail;
				txt_birthdate.Text = thestaff[0].dob;
				txt_gender.Text = thestaff[0].gender;
				txt_nationality.Text = thestaff[0].nationality;
				txt_bank.Text = thestaff[0].BankName;
				txt_qualif.Text = thestaff[0].qualif;
				txt_educ_level.Text = thestaff[0].curr_qualif_level;
				txt_nssfno.Text = thestaff[0].NSSFNo;
				txt_tin.Text = thestaff[0].TIN;
				txt_accountno.Text = thestaff[0].accountNo;
			}
			catch (Exception) { }
        }
        private async void cmdClose_Clicked(object sender, EventArgs e)
        {
			await Navigation.PopPopupAsync();
        }
    }
}
