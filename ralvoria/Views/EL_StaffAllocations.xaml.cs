/*
 * Shows a staff member's course allocations for a chosen academic year, study system and semester,
 * fetched from the campus web API and cached in preferences. Choosing a semester runs
 * RefreshTimetables, which downloads JSON when online, stores it under "E_allocations" and then
 * binds the list from that cache, so offline the last download is shown. Changing the study system
 * rebuilds the semester choices and selects the campus default. Search filters the cached list by
 * course name, and tapping an allocation saves its fields to preferences before opening the course
 * page.
 */
using System;

//-- Web Services --
using System.Net.Http;
using System.Net;
using System.Threading.Tasks;
//-- Xamarin UI --
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using ralvoria.Model;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using ralvoria.Libraries;
using Rg.Plugins.Popup.Extensions;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_StaffAllocations : ContentPage
    {
        readonly HttpClient _client = new HttpClient();
        public EL_StaffAllocations()
        {
            InitializeComponent();
            try {
                // The academic year starts in July, so before July the current year began the
                // previous calendar year. For example, in March 2025 year becomes 2024 and the
                // picker lists "2024/2025" back to "2017/2018".
                int year = DateTime.Today.Year;
                if (DateTime.Today.Month < 7) {
                    year--;
                }
                for(int i = 0; i < 8; i++)
                {
                    txt_year.Items.Add($"{year - i}/{year - i + 1}");
                }
                txt_system.Title = "Study System";
                txt_semester.Title = "Sem|Quarter";
                txt_year.SelectedIndex = 0;
                txt_system.SelectedIndex = 0;
                txt_semester.SelectedItem = txt_system.SelectedItem.ToString() + " " + MobileConfig.DefaultSemester(txt_system.SelectedItem.ToString(), Preferences.Get("campus", "-"));
            } catch (Exception er) { }
        }

        private async void txt_semester_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The loading dialog is disposed when the using block ends, whether the refresh
                // finishes or throws.
                using (UserDialogs.Instance.Loading("Loading...", null, null, true, null))
                {
                    await RefreshTimetables(GetSemester());
                }
            } catch (Exception er)
            {
                lv_timetable.ItemsSource = null;
            }
        }

        protected async Task RefreshTimetables(string semester)
        {
            #region Timetable Data
            // Only a live internet connection triggers a download; otherwise the popup appears
            // only while the "internet" preference is still unset.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-"));
                    var query = $"staff_api.aspx?data=StaffAllocations&username={Preferences.Get("userno", "-")}&acad={txt_year.SelectedItem.ToString()}&sem={semester}&stud_system={txt_system.SelectedItem.ToString()}";
                    var responses = await _client.GetStringAsync(url + query);

                    // The cache is replaced only after a successful download, so a failed request
                    // leaves the previous data for the binding below.
                    Preferences.Set("E_allocations", responses);
                }
                catch (Exception er)
                {
                    UserDialogs.Instance.Alert("Error! " + er.Message, null, null);
                    // This clears the list only briefly, because the code after the if/else
                    // rebinds it from whatever cache remains.
                    lv_timetable.ItemsSource = null;
                }

            }
            else if (Preferences.Get("internet", "-") == "-")
            {
                await Navigation.PushPopupAsync(new pop_nointernet());
            }
            // The "[]" default gives an empty list when nothing has been cached yet.
            List<EL_StaffAllocationModel> table_list = new List<EL_StaffAllocationModel>(JsonConvert.DeserializeObject<List<EL_StaffAllocationModel>>(Preferences.Get("E_allocations", "[]")));
            lv_timetable.ItemsSource = table_list;
            lv_timetable.IsRefreshing = false;
            #endregion
        }
        private void txt_system_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                txt_semester.ItemsSource = null;
                // Each option is the system name plus a number, for example "Quarter 1" to
                // "Quarter 3", which is the format GetSemester expects.
                var _sem = new List<String>
                {
                    txt_system.SelectedItem.ToString() + " 1",
                    txt_system.SelectedItem.ToString() + " 2",
                    txt_system.SelectedItem.ToString() + " 3"
                };
                txt_semester.ItemsSource = _sem;
                txt_semester.SelectedItem = txt_system.SelectedItem?.ToString() + " " + MobileConfig.DefaultSemester(txt_system.SelectedItem.ToString(), Preferences.Get("campus", "-"));
            }catch(Exception er)
            {
                UserDialogs.Instance.Alert("System Error! "+ er.Message, null, null);
            }
        }
        /// <summary>
        /// Takes the single character just after the system name and its space. For example,
        /// "Quarter 2" has the digit at index 8, "Term 3" at index 5, and any other system is
        /// assumed to be eight letters long, as in "Semester 1", with the digit at index 9.
        /// </summary>
        private string GetSemester()
        {
            string Answer = "0";
            if (txt_system.SelectedItem.ToString() == "Quarter")
            {
                Answer = txt_semester.SelectedItem.ToString().Substring(8, 1);
            }
            else if (txt_system.SelectedItem.ToString() == "Term")
            {
                Answer = txt_semester.SelectedItem.ToString().Substring(5, 1);
            }
            else
            {
                Answer = txt_semester.SelectedItem.ToString().Substring(9, 1);
            }
            return Answer;
        }

        private void Search(string searchText)
        {
            try
            {
                // DisplayPromptAsync returns null when Cancel is pressed, so null restores the
                // full list.
                if(searchText != null)
                {
                    List<EL_StaffAllocationModel> timetable = new List<EL_StaffAllocationModel>(JsonConvert.DeserializeObject<List<EL_StaffAllocationModel>>(Preferences.Get("E_allocations", "[]")));
                    // Only the search text is upper-cased and Contains is case-sensitive, so
                    // "math" becomes "MATH" and matches only names holding that exact upper-case
                    // text.
                    var filteredItems = new List<EL_StaffAllocationModel>(from c in timetable where c.course_name.Contains(searchText.ToUpper()) select c).ToList();

                    lv_timetable.ItemsSource = filteredItems;
                }
                else
                {
                    List<EL_StaffAllocationModel> timetable = new List<EL_StaffAllocationModel>(JsonConvert.DeserializeObject<List<EL_StaffAllocationModel>>(Preferences.Get("E_allocations", "[]")));
                    lv_timetable.ItemsSource = timetable;
                    UserDialogs.Instance.Alert("Search Cancelled");
                }
            }
            catch (Exception er)
            {
                // Any failure during filtering falls back to the full cached list.
                List<EL_StaffAllocationModel> timetable = new List<EL_StaffAllocationModel>(JsonConvert.DeserializeObject<List<EL_StaffAllocationModel>>(Preferences.Get("E_allocations", "[]")));
                lv_timetable.ItemsSource = timetable;
                UserDialogs.Instance.Alert("Search Cancelled");
            }
        }

        private void lv_timetable_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Each listed item is an EL_StaffAllocationModel because the list is bound only to
            // such lists.
            EL_StaffAllocationModel allocation = (EL_StaffAllocationModel)e.Item;
            Preferences.Set("cid", allocation.SID);
            Preferences.Set("prog_name", allocation.prog_name);
            Preferences.Set("course_id", allocation.course_id);
            Preferences.Set("course_name", allocation.course_name);
            Preferences.Set("acad", allocation.acad_year);
            Preferences.Set("sem", allocation.semester);
            Preferences.Set("staffno", allocation.staff_code);
            // The values are saved before the course page is pushed. The push is not awaited.
            Navigation.PushAsync(new EL_CourseHome());
        }

        private async void cmdSearch_Clicked(object sender, EventArgs e)
        {
            // The entered text, or null on Cancel, goes straight to Search.
            string result = await DisplayPromptAsync("Allocation Search", "Enter Search Text", "OK", "Cancel");

            Search(result);
        }
    }
}
