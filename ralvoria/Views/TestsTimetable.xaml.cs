/*
 * Code-behind for a page listing the user's test timetable. Changing the semester picker downloads
 * the schedule for the chosen year, system and semester, stores the raw JSON in Preferences and
 * binds it to the list. Search re-reads that cached JSON, so typing filters without a new
 * download. GetSemester reduces the picker labels to the digit the request and the filter both
 * use.
 */
using System;
using System.Collections.Generic;
using ralvoria.Model;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Xamarin.Essentials;
using Acr.UserDialogs;
using Newtonsoft.Json;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestsTimetable : ContentPage
    {
        /// <summary>
        /// One client is kept for the page and reused by every refresh.
        /// </summary>
        HttpClient _client = new HttpClient();
        public TestsTimetable()
        {
            InitializeComponent();
        }

        private async void txt_semester_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                using (UserDialogs.Instance.Loading("Loading...", null, null, true))
                {
                    // The year picker is filled only on the first call, so later semester changes
                    // skip setup. Setup errors are swallowed so the download still runs.
                    if (txt_year.Items.Count == 0) try
                    {
                        int yr = DateTime.Today.Year;
                        // Academic years start in July. In March 2024 yr is 2023, giving
                        // "2023/2024" down to "2019/2020".
                        if (DateTime.Today.Month < 7) { yr--; }
                        for (int i = 0; i < 5; i++)
                        {
                            txt_year.Items.Add(string.Format("{0}/{1}", yr - i, (yr - i + 1).ToString()));
                        }
                        txt_system.Title = "Study System";
                        txt_semester.Title = "Sem|Quarter";
                        txt_year.SelectedIndex = 0;
                        txt_system.SelectedIndex = 0;
                        txt_semester.SelectedItem = txt_system.SelectedItem.ToString() + " " + Libraries.MobileConfig.DefaultSemester(txt_system.SelectedItem.ToString(), Preferences.Get("campus", "-").ToString());
                    }
                    catch (Exception) { }
                    // IsRefreshing is cleared afterwards to stop any pull-to-refresh spinner.
                    await RefreshTimetables(GetSemester());
                    lv_timetable.IsRefreshing = false;
                }                
            }
            catch (Exception)
            {
                lv_timetable.ItemsSource = null;
            }
        }
        protected async System.Threading.Tasks.Task RefreshTimetables(string semester)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string link = Libraries.MobileConfig.GetWebAddress(Preferences.Get("campus", "-").ToString()) + string.Format("DataFinder.aspx?dataFormat=personalteststimetable&code={0}&acad={1}&sem={2}&system={3}", Preferences.Get("userno", "-").ToString(), txt_year.SelectedItem.ToString(), semester, txt_system.SelectedItem.ToString());
                    // The response replaces the cached JSON only when the download succeeds.
                    Preferences.Set("myteststimetabledata", await _client.GetStringAsync(link));
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error!", ex.Message ?? "", "OK");
                    lv_timetable.ItemsSource = null;
                }
            }
            else
            {
                // The no-internet popup appears only when the "internet" preference is still
                // unset.
                if (Preferences.Get("internet", "-").ToString() == "-")
                {
                    //Alert No connection
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
            // This runs online or offline, so after a failed download or with no network the last
            // cached schedule is still shown, or an empty list if nothing was cached.
            List<ExamTimetableModel> dataList = new List<ExamTimetableModel>(JsonConvert.DeserializeObject<List<ExamTimetableModel>>(Preferences.Get("myteststimetabledata", "[]")));
            lv_timetable.ItemsSource = dataList;
        }
        private async void txt_system_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                txt_semester.ItemsSource = null;
                // Labels are the system name, a space and a number from 1 to 3. GetSemester
                // depends on this format.
                List<string> Items = new List<string>(new string[] { txt_system.SelectedItem.ToString() + " 1", txt_system.SelectedItem.ToString() + " 2", txt_system.SelectedItem.ToString() + " 3" });
                txt_semester.ItemsSource = Items;
                txt_semester.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error!", "System Error! " + ex.Message, "OK");
            }
        }

        private string GetSemester()
        {
            string sem = "0";
            // The substring takes the character after the system name and its space. "Quarter 2"
            // yields "2" at index 8, and "Term 3" yields "3" at index 5. The last branch assumes a
            // nine-character prefix.
            if (txt_system.SelectedItem.ToString() == "Quarter") { sem = txt_semester.SelectedItem.ToString().Substring(8, 1); }
            else if (txt_system.SelectedItem.ToString() == "Term") { sem = txt_semester.SelectedItem.ToString().Substring(5, 1); }
            else { sem = txt_semester.SelectedItem.ToString().Substring(9, 1); }
            return sem;
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            Search(GetSemester(), e.NewTextValue ?? "");
        }
        /// <summary>
        /// Rebinds the list from the cached schedule JSON without a download, keeping the
        /// semester's tests whose course matches the search text.
        /// </summary>
        void Search(string semester, string searchText)
        {
            try
            {
                List<ExamTimetableModel> dataList = new List<ExamTimetableModel>(JsonConvert.DeserializeObject<List<ExamTimetableModel>>(Preferences.Get("myteststimetabledata", "[]")));
                // The filter is a case-insensitive substring match on course_info, limited to the
                // current semester. Empty text keeps all of that semester's tests.
                lv_timetable.ItemsSource = dataList.FindAll(t => t.sems == semester && t.course_info.ToUpper().Contains(searchText.ToUpper()));
            }
            catch (Exception)
            {
                lv_timetable.ItemsSource = null;
                DisplayAlert("Error ", "Search Error! Try again", "OK");
            }
        }
    }
}
