/*
 * Shows the signed-in user's personal exam timetable for a chosen academic year, study system and
 * semester or quarter. The year, system and semester pickers feed RefreshTimetables, which
 * downloads the timetable JSON, caches it in Preferences under "myexamtimetabledata" and binds the
 * deserialized list to lv_timetable. Search works only on that cached JSON, filtering it by the
 * current semester and course text without going to the network. GetSemester turns the selected
 * semester item into the single digit sent to the server and used by Search.
 */
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExamTimetables : ContentPage
    {
        /// <summary>
        /// A single client kept for the page's lifetime and reused by every refresh.
        /// </summary>
        HttpClient _client = new HttpClient();

        public ExamTimetables()
        {
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            using (Acr.UserDialogs.UserDialogs.Instance.Loading("Loading..."))
            {
                try
                {
                    int start_year = DateTime.Today.Year;
                    // The academic year starts in July, so in March 2024 the first entry is
                    // 2023/2024. The list then runs back to 2019/2020. It is filled on the first
                    // appearance only.
                    if (DateTime.Today.Month < 7)
                        start_year--;

                    if (txt_year.Items.Count == 0)
                        for (int i = 0; i < 5; i++)
                            txt_year.Items.Add(string.Format("{0}/{1}", start_year - i, (start_year - i + 1).ToString()));

                    txt_system.Title = "Study System";
                    txt_semester.Title = "Sem|Quarter";
                    txt_year.SelectedIndex = 0;
                    txt_system.SelectedIndex = 0;
                    // The value is built in the same "system name, space, number" form as the
                    // items made in txt_system_SelectedIndexChanged, so it can match one of them.
                    txt_semester.SelectedItem = txt_system.SelectedItem.ToString() + " "
                                + MobileConfig.DefaultSemester(txt_system.SelectedItem.ToString(), Preferences.Get("campus", "-"));
                    await RefreshTimetables(GetSemester());
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error!", "System Error! " + ex.Message, "OK");
                }
            }
            base.OnAppearing();
        }

        private async void txt_semester_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("Loading..."))
                {
                    await RefreshTimetables(GetSemester());
                    // Ends any pull-to-refresh spinner once the reload has finished. A failure
                    // anywhere in the reload leaves the list empty with no message.
                    lv_timetable.IsRefreshing = false;
                }
            }
            catch (Exception) { lv_timetable.ItemsSource = null; }
        }

        protected async System.Threading.Tasks.Task RefreshTimetables(string semester)
        {
            // Online, the fresh response replaces the cache. Offline, the cache is left as it is,
            // and the popup appears only while the "internet" preference still holds its "-"
            // default.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string weburl = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) +
                        string.Format("DataFinder.aspx?dataFormat=personalexamtimetable&code={0}&acad={1}&sem={2}&system={3}",
                        Preferences.Get("userno", "-"),
                        txt_year.SelectedItem.ToString(),
                        semester,
                        txt_system.SelectedItem.ToString());

                    Preferences.Set("myexamtimetabledata", await _client.GetStringAsync(weburl));
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error!", ex.Message ?? "", "OK");
                    lv_timetable.ItemsSource = null;
                }
            }
            else if (Preferences.Get("internet", "-") == "-")
                await Navigation.PushPopupAsync(new pop_nointernet());

            // This runs whatever the fetch did, so after a failed or skipped download the list
            // shows the last cached data, or nothing if "[]" is the fallback.
            List<ExamTimetableModel> newList = new List<ExamTimetableModel>(
                JsonConvert.DeserializeObject<List<ExamTimetableModel>>(Preferences.Get("myexamtimetabledata",
                "[]")));

            lv_timetable.ItemsSource = newList;
        }

        private async void txt_system_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                //refresh semester list based on system
                txt_semester.ItemsSource = null;
                // Every system gets the same three choices, numbered 1 to 3.
                List<string> semesterlist = new List<string>
                {
                    txt_system.SelectedItem.ToString() + " 1",
                    txt_system.SelectedItem.ToString() + " 2",
                    txt_system.SelectedItem.ToString() + " 3"
                };
                txt_semester.ItemsSource = semesterlist;
                // Choosing the first item resets the semester each time the system changes.
                txt_semester.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error!", "System Error! " + ex.Message, "OK");
            }
        }

        private string GetSemester()
        {
            string semester = "0";
            // The digit is read at a fixed position after the system name and its space. "Quarter
            // 2" gives "2" from index 8, and "Term 3" gives "3" from index 5. Any other system is
            // read at index 9, which assumes an eight-character name.
            if (txt_system.SelectedItem.ToString() == "Quarter")
                semester = txt_semester.SelectedItem.ToString().Substring(8, 1);
            else if (txt_system.SelectedItem.ToString() == "Term")
                semester = txt_semester.SelectedItem.ToString().Substring(5, 1);
            else
                semester = txt_semester.SelectedItem.ToString().Substring(9, 1);
            return semester;
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Null text becomes empty, and since every string contains "", all entries for the
            // semester then match.
            Search(GetSemester(), e.NewTextValue ?? "");
        }

        private void Search(string semester, string searchText)
        {
            try
            {
                List<ExamTimetableModel> newList = new List<ExamTimetableModel>(JsonConvert.DeserializeObject<List<ExamTimetableModel>>(Preferences.Get("myexamtimetabledata", "[]")));
                // Upper-casing both sides makes the match ignore case. Entries must also match the
                // semester digit exactly through sems.
                lv_timetable.ItemsSource = newList.FindAll(t => t.sems == semester && t.course_info.ToUpper().Contains(searchText.ToUpper()));
            }
            catch (Exception)
            {
                lv_timetable.ItemsSource = null;
                // This call is not awaited, so the handler returns while the alert is still
                // showing.
                DisplayAlert("Error ", "Search Error! Try again", "OK");
            }
        }
    }
}
