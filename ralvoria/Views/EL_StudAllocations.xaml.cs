/*
 * Shows a student's course allocations for a chosen academic year and semester, and searches them
 * by course name. Choosing a semester fetches JSON from the campus web address and stores the raw
 * response in Preferences under "E_allocations". The list, the search and every error path read
 * back from that stored string, so without a network the last fetched data is shown. Tapping an
 * entry copies its fields into Preferences and then opens EL_CourseHome.
 */
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Net.Http;
using Rg.Plugins.Popup.Extensions;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_StudAllocations : ContentPage
    {
        /// <summary>
        /// One client per page instance, reused by every refresh.
        /// </summary>
        HttpClient _client = new HttpClient();
        public EL_StudAllocations()
        {
            InitializeComponent();
            try
            {
                // Year Combo box
                var s_year = DateTime.Today.Year;
                // Years are split at July: in any month before July of year N the newest entry is
                // "N-1/N", and from July on it is "N/N+1".
                if (DateTime.Today.Month < 7)
                {
                    s_year = s_year - 1;
                }
                // Adds five consecutive academic years, newest first.
                for (int i = 0; i < 5; i++)
                {
                    txt_year.Items.Add(string.Format("{0}/{1}", s_year - i, (s_year - i + 1).ToString()));
                }

                //semester Combo box
                txt_semester.Title = "Sem|Quarter";
                txt_year.SelectedIndex = 0;
                // Any exception in this setup is swallowed, so the page still opens with whatever
                // picker state was reached.
                txt_semester.SelectedItem = "Semester " + MobileConfig.DefaultSemester("Semester", Preferences.Get("campus", "-"));
            }
            catch(Exception)
            {
            }
        }
        private async void txt_semester_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                using (UserDialogs.Instance.Loading("Loading..."))
                {
                    // The loading dialog is closed when the using block ends, including when the
                    // refresh throws.
                    await RefreshTimetables(txt_semester.SelectedItem.ToString());
                }
            }
            catch(Exception) 
            {
                // On failure the list is emptied, and the refresh indicator is reset below in
                // every case.
                this.lv_timetable.ItemsSource = null;
            }
            this.lv_timetable.IsRefreshing = false;
        }
        protected async Task RefreshTimetables(string semester)
        {
            List<EL_StaffAllocationModel> allocations;
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string Web_add = MobileConfig.GetWebAddress(Preferences.Get("campus", "-"));
                    // Substring(9, 1) takes the character after the nine-character "Semester "
                    // prefix, so "Semester 2" sends sem=2; the year text such as "2024/2025" is
                    // sent as acad.
                    string url = Web_add + string.Format("stud_api.aspx?data=DigitalClasses&username={0}&acad={1}&sem={2}", Preferences.Get("userno", "-"), txt_year.SelectedItem.ToString(), semester.Substring(9, 1));
                    var response = await _client.GetStringAsync(url);
                    // Replaces the stored data, so later searches filter this response.
                    Xamarin.Essentials.Preferences.Set("E_allocations", response);
                }
                catch (Exception ex)
                {
                    // The stored data is left as it was, so the list cleared below is filled again
                    // from the previous response at the end of this method.
                    Acr.UserDialogs.UserDialogs.Instance.Alert("Error! " + ex.Message);
                    this.lv_timetable.ItemsSource = null;
                }
            }
            else if (Preferences.Get("internet", "-") == "-")
            {
                // The popup appears only when offline and the "internet" preference is unset; in
                // both offline cases the method falls through to the stored data.
                await this.Navigation.PushPopupAsync(new pop_nointernet());
            }
            // The "[]" default yields an empty list when nothing has been stored yet.
            allocations = new List<EL_StaffAllocationModel>(JsonConvert.DeserializeObject<List<EL_StaffAllocationModel>>(Preferences.Get("E_allocations","[]")));
            this.lv_timetable.ItemsSource = allocations;
        }
        private void txt_system_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                this.txt_semester.ItemsSource = null;

                // A fixed list of three semesters; the default selection below raises the semester
                // handler and so a fetch.
                var semesters = new List<string>()
                {
                    "Semester 1",
                    "Semester 2",
                    "Semester 3"
                };
                this.txt_semester.ItemsSource = semesters;
                this.txt_semester.SelectedItem = "Semester " + MobileConfig.DefaultSemester("Semester", Preferences.Get("campus", "-"));
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert("System Error! " + ex.Message);
            }

        }
        void Search(string searchText)
        {
            try
            {
                // A cancelled prompt returns null, which restores the full stored list.
                if (searchText != null)
                {
                    List<EL_StaffAllocationModel> allocations = new List<EL_StaffAllocationModel>(JsonConvert.DeserializeObject<List<EL_StaffAllocationModel>>(Preferences.Get("E_allocations", "[]")));
                    // The text is upper-cased and Contains is case-sensitive, so this matches only
                    // where course_name holds the upper-case form; an exception here leads to the
                    // catch, which restores the full list.
                    allocations = allocations.Where(c => c.course_name.Contains(searchText.ToUpper())).ToList();
                    lv_timetable.ItemsSource = allocations;
                }
                else
                {
                    List<EL_StaffAllocationModel> allocations = new List<EL_StaffAllocationModel>(JsonConvert.DeserializeObject<List<EL_StaffAllocationModel>>(Preferences.Get("E_allocations", "[]")));
                    lv_timetable.ItemsSource = allocations;
                    Acr.UserDialogs.UserDialogs.Instance.Alert("Search Cancelled");
                }
            }
            catch (Exception)
            {
                List<EL_StaffAllocationModel> allocations = new List<EL_StaffAllocationModel>(JsonConvert.DeserializeObject<List<EL_StaffAllocationModel>>(Preferences.Get("E_allocations", "[]")));
                lv_timetable.ItemsSource = allocations;
                Acr.UserDialogs.UserDialogs.Instance.Alert("Search Cancelled");
            }
        }
        private void lv_timetable_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var selected = e.Item as EL_StaffAllocationModel;
            // These fixed keys overwrite the values left by any earlier tap.
            Preferences.Set("cid", selected.SID);
            Preferences.Set("prog_name", selected.prog_name);
            Preferences.Set("course_id", selected.course_id);
            Preferences.Set("course_name", selected.course_name);
            Preferences.Set("acad", selected.acad_year);
            Preferences.Set("sem", selected.semester);
            Preferences.Set("staffno", selected.staff_code);
            // The navigation is started without being awaited.
            this.Navigation.PushAsync(new EL_CourseHome());
        }
        private async void cmdSearch_Clicked(object sender, EventArgs e)
        {
            var result = await this.DisplayPromptAsync("Allocation Search", "Enter Search Text");
            Search(result);
        }
    }
}
