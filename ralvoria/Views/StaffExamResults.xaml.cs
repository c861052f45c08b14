/*
 * Shows one class's students with their marks per exam question and opens an editor for a tapped
 * student. The constructor arguments fix the class for the query and the headers, while the campus
 * and employee code are read from the signed-in user's preferences. The list is fetched live when
 * the page appears, on pull-to-refresh and when an editor closes. Before the editor opens, the
 * row's ten question maxima, its exam type and the student's registration number are stored in
 * preferences for the editor to read.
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
    public partial class StaffExamResults : ContentPage
    {
        HttpClient _client = new HttpClient();
        string _cs_code, _course_nm, _sem, _yr, _acad, _prog_id, _sess;

        public StaffExamResults(string cs_code, string course_nm, string sem, string yr, string acad, string prog_id, string prog, string sess)
        {
            InitializeComponent();
            _cs_code = cs_code;
            _course_nm = course_nm;
            _sem = sem;
            _yr = yr;
            _acad = acad;
            _prog_id = prog_id;
            _sess = sess;
            lbl_header.Text = string.Format("EXAM RESULTS\n{0} :: {1}\n{2} YEAR {3}, {4}, SEMESTER {5} ({6})", cs_code, course_nm, prog, yr, acad, sem, sess).ToUpper();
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
                    // empcode is the signed-in user number, so the class is looked up for whoever
                    // is logged in.
                    string url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("DataFinder.aspx?dataFormat=classexamresults&empcode={0}&csid={1}&acad={2}&sem={3}&cyear={4}&prog={5}&sess={6}", Preferences.Get("userno", "-"), _cs_code, _acad, _sem, _yr, _prog_id, _sess);
                    string response = await _client.GetStringAsync(url);
                    lv_students.ItemsSource = new List<ExamMarksModel>(JsonConvert.DeserializeObject<List<ExamMarksModel>>(response));
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                    // After an error the list is cleared, so no earlier marks stay on screen.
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
        /// Reached from pull-to-refresh and from an editor's Disappearing event.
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
            var row = (ExamMarksModel)e.Item;
            // pop_exam_results_editor checks the marks against max_N and sends examstat and
            // cur_regno with the marks.
            double[] max = { row.max_1, row.max_2, row.max_3, row.max_4, row.max_5, row.max_6, row.max_7, row.max_8, row.max_9, row.max_10 };
            // Writes the keys max_1 to max_10. At i = 0 the key is "max_1" and holds row.max_1; at
            // i = 9 it is "max_10".
            for (int i = 0; i < 10; i++)
            {
                Preferences.Set("max_" + (i + 1), max[i]);
            }
            // A row with no exam type is stored as Regular.
            Preferences.Set("examstat", row.examstat ?? "Regular");
            Preferences.Set("cur_regno", row.stud_reg_no);
            string header = string.Format("{0} :: {1} {2}, SEMESTER {3}\n{4}", _cs_code, _course_nm, _acad, _sem, row.stud_details).ToUpper();
            // The ten marks are passed in question order, followed by exid and the header.
            var popup = new pop_exam_results_editor(row.q1, row.q2, row.q3, row.q4, row.q5, row.q6, row.q7, row.q8, row.q9, row.q10, row.exid, header);
            // The list reloads when the editor closes, so saved marks show at once.
            popup.Disappearing += lv_students_Refreshing;
            await Navigation.PushPopupAsync(popup);
        }
    }
}
