/*
 * Shows one class's students with their coursework marks and opens an editor for a tapped student.
 * The class details come from the constructor and are reused for the query and the headers. Unlike
 * StaffExamResults, this page takes the campus and employee code as arguments instead of reading
 * them from preferences. The list is fetched live when the page appears, on pull-to-refresh and
 * when an editor closes. Tapping a row stores that class's assessment maxima in preferences before
 * the editor opens.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ralvoria.Libraries;
using ralvoria.Model;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StaffCourseworkResults : ContentPage
    {
        HttpClient _client = new HttpClient();
        string _empcode, _cs_code, _course_nm, _sem, _yr, _acad, _sess, _campus, _prog_id;

        public StaffCourseworkResults(string empcode, string cs_code, string course_nm, string sem, string yr, string acad, string prog, string sess, string campus, string prog_id)
        {
            InitializeComponent();
            _empcode = empcode;
            _cs_code = cs_code;
            _course_nm = course_nm;
            _sem = sem;
            _yr = yr;
            _acad = acad;
            _sess = sess;
            _campus = campus;
            _prog_id = prog_id;
            // yr is the year of study and sess is the session. The whole header is upper-cased, so
            // programme and course names show in capitals.
            lbl_header.Text = string.Format("COURSEWORK RESULTS\n{0} :: {1}\n{2} YEAR {3}, {4}, SEMESTER {5} ({6})", cs_code, course_nm, prog, yr, acad, sem, sess).ToUpper();
        }

        protected override async void OnAppearing()
        {
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshStudents();
            }
            base.OnAppearing();
        }

        /// <summary>
        /// Not cached: marks are edited from this list, so only the server's current marks are
        /// shown.
        /// </summary>
        protected async Task RefreshStudents()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string url = MobileConfig.GetWebAddress(_campus) + string.Format("DataFinder.aspx?dataFormat=classcourseworkresults&empcode={0}&csid={1}&acad={2}&sem={3}&cyear={4}&prog={5}&sess={6}", _empcode, _cs_code, _acad, _sem, _yr, _prog_id, _sess);
                    string response = await _client.GetStringAsync(url);
                    // An empty reply "[]" leaves the list bound but showing no students.
                    lv_students.ItemsSource = new List<CourseworkMarksModel>(JsonConvert.DeserializeObject<List<CourseworkMarksModel>>(response));
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                    // After an error the list is cleared, in keeping with showing only the
                    // server's current marks.
                    lv_students.ItemsSource = null;
                }
            }
            else if (Preferences.Get("internet", "-") == "-")
            {
                // When offline, the previous rows stay bound. The popup shows only while the
                // "internet" preference is unset.
                await Navigation.PushPopupAsync(new pop_nointernet());
            }
            lv_students.IsRefreshing = false;
        }

        /// <summary>
        /// Handles both pull-to-refresh and the editor's Disappearing event; its signature matches
        /// EventHandler, so it fits both.
        /// </summary>
        private async void lv_students_Refreshing(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshStudents();
            }
        }

        private async void lv_students_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var row = (CourseworkMarksModel)e.Item;
            // pop_coursework_results_editor checks each mark against these maxima.
            Preferences.Set("cw_max_1", row.cw_max_1);
            Preferences.Set("cw_max_2", row.cw_max_2);
            Preferences.Set("cw_max_3", row.cw_max_3);
            Preferences.Set("cw_max_4", row.cw_max_4);
            Preferences.Set("cw_max_5", row.cw_max_5);
            string header = string.Format("{0} :: {1} {2}, SEMESTER {3}\n{4}", _cs_code, _course_nm, _acad, _sem, row.stud_details).ToUpper();
            // The editor starts with the row's five current marks, the header and the row's cwid.
            var popup = new pop_coursework_results_editor(row.cw1, row.cw2, row.cw3, row.cw4, row.cw5, header, row.cwid);
            // The list reloads when the editor closes, so saved marks show at once.
            popup.Disappearing += lv_students_Refreshing;
            await Navigation.PushPopupAsync(popup);
        }
    }
}
