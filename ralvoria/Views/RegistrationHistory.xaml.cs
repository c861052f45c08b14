/*
 * Shows the signed-in user's registration history in a list, with the JSON cached in the
 * "reghistory" preference. The constructor shows whatever is cached. Each time the page appears,
 * it downloads fresh JSON if internet is available, stores it, then redraws the list. Tapping a
 * row opens the course-units page for that row's year and semester.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;

using Newtonsoft.Json;

using ralvoria.Libraries;
using ralvoria.Model;
using System.Threading.Tasks;

namespace ralvoria.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegistrationHistory : ContentPage
	{
		HttpClient _client = new HttpClient();

		public RegistrationHistory()
		{
			InitializeComponent();

			DisplayRegistration();
		}
		protected async Task RefreshRegistration()
		{
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				try
				{
					string webAddress = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("DataFinder.aspx?dataFormat=reghistory&regno={0}", Preferences.Get("userno", "-"));
					// If the download throws, Set is never reached, so the earlier cached JSON
					// stays in use.
					Preferences.Set("reghistory", await _client.GetStringAsync(webAddress));
				}
				catch (Exception ex) { };
				
			}
		}
		protected override async void OnAppearing()
		{
			using (UserDialogs.Instance.Loading("Loading..."))
			{
				// Awaiting inside the using keeps the loading dialog up until the download
				// finishes or fails.
				await RefreshRegistration();
			}
			DisplayRegistration();

			base.OnAppearing();
		}

		private void DisplayRegistration()
		{
			try
			{
				// With nothing cached, the "[]" default gives an empty list; unparsable JSON is
				// caught and the list keeps its previous items.
				List<RegistrationModel> lst = new List<RegistrationModel>(JsonConvert.DeserializeObject<List<RegistrationModel>>(Preferences.Get("reghistory", "[]")));
				lv_registration.ItemsSource = lst;
			}
			catch (Exception ex) { };
		}

		private async void lv_registration_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			RegistrationModel studReg = (RegistrationModel)e.Item;
            // Rows with these two statuses open at once; any other status first asks through an
            // action sheet.
            if (studReg.stat_name == "UNREGISTERED" || studReg.stat_name == "CLEARED")
            {
                try
                {
                    Preferences.Set("cur_reg", studReg.stat_name);
                    // If cyear is not an integer, the exception is caught and shown in an alert.
                    await Navigation.PushAsync(new StudentManageCoursesUnitsTab(Preferences.Get("userno", "-").ToString(), studReg.AcademicYr, studReg.Sem, int.Parse(studReg.cyear)));
                }
                catch (Exception ex)
                {
                    await DisplayAlert("NORNETOR Mobile ", "Error! " + ex.Message, "OK");
                }
            }
            else
			{
				string action = await DisplayActionSheet("Self Registration", "Cancel", "", "View Course Units");

				if(action== "View Course Units")
				{
					try
					{
						Preferences.Set("cur_reg", studReg.stat_name);
						await Navigation.PushAsync(new StudentManageCoursesUnitsTab(Preferences.Get("userno", "-").ToString(), studReg.AcademicYr, studReg.Sem, int.Parse(studReg.cyear)));
					}
					catch (Exception ex)
					{
						await DisplayAlert("NORNETOR Mobile ", "Error! " + ex.Message, "OK");
					}
				}
			}
		}
    }
}
