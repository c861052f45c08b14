/*
 * Shows a staff member's course allocations for a chosen academic year, study system and semester.
 * The constructor fills the year picker and selects defaults; changing the system rebuilds the
 * semester choices, and changing the semester downloads allocations from the campus web address
 * and stores the raw JSON in Preferences under "E_allocations". Listing, searching and offline
 * display all deserialize that stored string, so the last downloaded data remains visible without
 * a connection. Tapping an allocation copies its fields into Preferences before opening the course
 * home page.
 */
using Acr.UserDialogs;
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EL_ZoomClasses : ContentPage
	{
		readonly HttpClient _client = new HttpClient();

		public EL_ZoomClasses()
		{
			InitializeComponent();
			try
			{
				// The academic year starts in July: on a March date in 2024, acad_yr becomes 2023,
				// so the first entry is "2023/2024" and the loop ends at "2019/2020".
				int acad_yr = DateTime.Today.Year;
				if(DateTime.Today.Month < 7)
				{
					acad_yr = acad_yr - 1;
				}

				for (var x = 0; x < 5; x++)
				{
					txt_year.Items.Add(string.Format("{0}/{1}", acad_yr - x,(acad_yr - x+1).ToString()));
				}
				txt_system.Title = "Study System";
				txt_semester.Title = "Sem|Quarter";
				txt_year.SelectedIndex = 0;
				txt_system.SelectedIndex = 0;

				// The selected item must equal the system name, a space and the default number,
				// for example "Quarter 2".
				txt_semester.SelectedItem = string.Format("{0} {1}",txt_system.SelectedItem.ToString(), MobileConfig.DefaultSemester(txt_system.SelectedItem.ToString(), Preferences.Get("campus", "-")));
				
			}
			catch (Exception) { }

		}

		/// <summary>
		/// The loading dialog is disposed once the refresh finishes. Any failure clears the list,
		/// and the refresh indicator is reset in either case.
		/// </summary>
		async void txt_semester_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				using (var dlg2 = UserDialogs.Instance.Loading("Loading..."))
				{
					await RefreshTimetables(GetSemester());
				}
			}
			catch (Exception) { lv_timetable.ItemsSource = null; }
			lv_timetable.IsRefreshing = false;
		}

		protected async Task RefreshTimetables(string semester)
		{
			

			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{

				try
				{
					string url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("staff_api.aspx?data=StaffAllocations&username={0}&acad={1}&sem={2}&stud_system={3}", Preferences.Get("userno", "-"), txt_year.SelectedItem.ToString(), semester, txt_system.SelectedItem.ToString());
					// Saving the response, rather than binding it directly, lets Search and later
					// offline visits reuse the same data.
					Preferences.Set("E_allocations", await _client.GetStringAsync(url));
					
				}
				catch (Exception ex)
				{
					UserDialogs.Instance.Alert("Error! " + ex.Message);
					lv_timetable.ItemsSource = null;
				}

			}
			else
			{
				// The popup appears only while the "internet" preference still holds its "-"
				// default. Otherwise the code falls through to the stored data.
				if (Preferences.Get("internet", "-") == "-")
				{
					await Navigation.PushPopupAsync(new pop_nointernet());
				}
			}

			// Runs after both branches, so after a failed download the list is rebound to whatever
			// JSON was stored earlier, or to an empty list when nothing was stored.
			List<EL_StaffAllocationModel> allocations = new List<EL_StaffAllocationModel>(JsonConvert.DeserializeObject<List<EL_StaffAllocationModel>>(Preferences.Get("E_allocations","[]")));
			lv_timetable.ItemsSource = allocations;
		}
		private void txt_system_SelectedIndexChanged(object sender, EventArgs e)
		{

			try
			{
				txt_semester.ItemsSource = null;
				List<string> semesters = new List<string>
				{
					txt_system.SelectedItem.ToString() + " 1" ,
					txt_system.SelectedItem.ToString() + " 2" ,
					txt_system.SelectedItem.ToString() + " 3"
				};
				txt_semester.ItemsSource = semesters;
				// This must match one of the three entries built above, or no semester is
				// selected.
				txt_semester.SelectedItem = txt_system.SelectedItem?.ToString()+" "+ MobileConfig.DefaultSemester(txt_system.SelectedItem.ToString(), Preferences.Get("campus", "-"));
			}
			catch (Exception ex)
			{
				UserDialogs.Instance.Alert("System Error! "+ex.Message);
			}

		}

		/// <summary>
		/// Takes the digit after the system name in the semester text: "Quarter 2" gives index 8,
		/// "Term 3" gives index 5, and any other system uses index 9, as in "Semester 1". A null
		/// selection throws, which the caller catches.
		/// </summary>
		private string GetSemester()
		{
			string sem = "0";
			if (txt_system.SelectedItem.ToString() == "Quarter")
			{ sem = txt_semester.SelectedItem.ToString().Substring(8, 1); }
			else if (txt_system.SelectedItem.ToString() == "Term")
			{ sem = txt_semester.SelectedItem.ToString().Substring(5, 1); }
			else
			{
				sem = txt_semester.SelectedItem.ToString().Substring(9, 1);
			}
			return sem;
		}
		private void Search(string searchText)
		{
			try
			{
				if (searchText != null)
				{
					List<EL_StaffAllocationModel> allocations = new List<EL_StaffAllocationModel>(JsonConvert.DeserializeObject<List<EL_StaffAllocationModel>>(Preferences.Get("E_allocations", "[]")));
					// The text is upper-cased but Contains is case-sensitive, so this matches only
					// course names stored in upper case.
					allocations = allocations.Where(c => c.course_name.Contains(searchText.ToUpper())).ToList();
					lv_timetable.ItemsSource = allocations;

				}
				else
				{
					List<EL_StaffAllocationModel> allocations = new List<EL_StaffAllocationModel>(JsonConvert.DeserializeObject<List<EL_StaffAllocationModel>>(Preferences.Get("E_allocations", "[]")));
					lv_timetable.ItemsSource = allocations;
					UserDialogs.Instance.Alert("Search Cancelled");
				}
			}
			catch (Exception)
			{
				// Any failure, such as a null course_name, restores the full stored list.
				List<EL_StaffAllocationModel> allocations = new List<EL_StaffAllocationModel>(JsonConvert.DeserializeObject<List<EL_StaffAllocationModel>>(Preferences.Get("E_allocations", "[]")));
				lv_timetable.ItemsSource = allocations;
				UserDialogs.Instance.Alert("Search Cancelled");
			}
		}

		private void lv_timetable_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			EL_StaffAllocationModel allocation = (EL_StaffAllocationModel)e.Item;
			// All seven values are written before the push, so they describe the tapped allocation
			// when EL_CourseHome is created.
			Preferences.Set("cid", allocation.SID);
			Preferences.Set("prog_name", allocation.prog_name);
			Preferences.Set("course_id", allocation.course_id);
			Preferences.Set("course_name", allocation.course_name);
			Preferences.Set("acad", allocation.acad_year);
			Preferences.Set("sem", allocation.semester);
			Preferences.Set("staffno", allocation.staff_code);
			Navigation.PushAsync(new EL_CourseHome());
			
		}
		private async void cmdSearch_Clicked(object sender, EventArgs e)
		{
			// The prompt returns null on Cancel, which Search treats as a cancelled search.
			string searchText = await this.DisplayPromptAsync("Allocation Search", "Enter Search Text", "OK", "Cancel");
			Search(searchText);
		}
	}
}
