/*
 * A Xamarin.Forms page where the user picks an academic year, study system, semester and faculty.
 * It downloads that faculty's exam timetable and exam-card clearance data from the campus web
 * address and caches each raw JSON reply in Preferences. On appearing it loads faculties and then
 * the timetable, and a semester change refreshes the timetable again. The list is always bound
 * from the cached "faculty_examdata" string, so a failed or offline fetch shows the last saved
 * download. Tapping an exam stores its identifiers in Preferences and then pushes the scanner
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Task = System.Threading.Tasks.Task;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExamCardVerificationHome : ContentPage
    {
        /// <summary>
        /// A single HttpClient is shared by every request this page makes.
        /// </summary>
        HttpClient _client = new HttpClient();
        public ExamCardVerificationHome()
        {
            InitializeComponent();

            try
            {
                // An academic year starts in July, so before July the current one began last year.
                // For example, March 2024 gives 2023 and the items "2023/2024" down to
                // "2019/2020".
                int year = DateTime.Today.Year;
                if (DateTime.Today.Month < 7)
                {
                    year = year - 1;
                }
                // Five years are listed, newest first, so index 0 is the current academic year.
                for (int i = 0; i < 5; i++)
                {
                    txt_year.Items.Add($"{year - i}/{(year - i + 1)}");
                }

                txt_system.Title = "Study System";
                txt_semester.Title = "Sem|Quarter";
                txt_year.SelectedIndex = 0;
                txt_system.SelectedIndex = 0;
                // This is built as "<system> <default semester>", and it selects something only if
                // txt_semester already holds that exact string. Any exception in this setup is
                // swallowed, which can leave the pickers half set.
                txt_semester.SelectedItem = txt_system.SelectedItem.ToString() + " " + MobileConfig.DefaultSemester(txt_system.SelectedItem.ToString(),Preferences.Get("campus", "-"));
            }
            catch (Exception)
            {

            }
        }

        protected override async void OnAppearing()
        {
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                try
                {

                    // Faculties load first because RefreshTimetables reads
                    // txt_faculty.SelectedItem to build its query.
                    await LoadFaculties();
                    await RefreshTimetables();

                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
               

                }
            }
            base.OnAppearing();
        }

        private async void txt_semester_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                using (UserDialogs.Instance.Loading("Loading..."))
                {

                    await RefreshTimetables();
                    // Turns off the list's pull-to-refresh indicator once the reload has finished.
                    lv_timetable.IsRefreshing = false;
                }
            }
            catch (Exception)
            {
                lv_timetable.ItemsSource = null;
            }

        }

        protected async Task RefreshTimetables()
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {


                    try
                    {
                        var selectedfaculty = (FacultyModel)txt_faculty.SelectedItem;
                        // With no faculty selected, selectedfaculty is null and this throws. The
                        // catch below clears the list, and execution then continues to bind the
                        // cached data. The acad value is the picker text, such as "2023/2024", and
                        // the semester is the single digit from GetSemester.
                        string remote = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("DataFinder.aspx?dataFormat=FacultyExams&acad={0}&semester={1}&fax={2}&sys={3}", txt_year.SelectedItem.ToString(), GetSemester(), selectedfaculty.fac_id,txt_system.SelectedItem.ToString());

                        // Only a successful download overwrites the cache, so a failed request
                        // leaves the previous timetable in place.
                        Preferences.Set("faculty_examdata", await _client.GetStringAsync(remote));
                    }
                    catch (Exception)
                    {
                        lv_timetable.ItemsSource = null;
                    }

                }
                else
                {
                    // The no-internet popup appears only while the "internet" preference still
                    // holds its default "-".
                    if (Preferences.Get("internet", "-") == "-")
                    {
                        await Navigation.PushPopupAsync(new pop_nointernet());
                    }
                }

                // Reads the cache, whether freshly written or older, and an absent key parses "[]"
                // into an empty list.
                var exams = new List<FacultyExamModel>(JsonConvert.DeserializeObject<List<FacultyExamModel>>(Preferences.Get("faculty_examdata", "[]")).ToList());
                lv_timetable.ItemsSource = exams;
                // Reapplies any active search text so that a refresh does not drop the filter.
                if (txtSearch.Text != null && txtSearch.Text != "")
                {
                    Search();
                }

                // A selection index of 0 or -1 clears the list, so the first faculty entry never
                // shows a timetable.
                if (txt_faculty.SelectedIndex < 1)
                {
                    lv_timetable.ItemsSource = null;
                }

            }
            catch (Exception)
            {

            }

        }

        protected async Task LoadFaculties()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {


                try
                {
                    string remote = MobileConfig.GetWebAddress(Preferences.Get("campus", "-"))  + string.Format("DataFinder.aspx?dataFormat=facultylist");
                    Preferences.Set("facultydata", await _client.GetStringAsync(remote));
                }
                catch (Exception ex)
                {
                    // After the alert the method still binds whatever faculty list was cached
                    // earlier.
                    await DisplayAlert("Error!", ex.Message ?? "", "OK");
                }


            }
            var faculties = new List<FacultyModel>(JsonConvert.DeserializeObject<List<FacultyModel>>(Preferences.Get("facultydata", "[]")).ToList());
            // Replacing ItemsSource resets the selection, so the old index is put back. This keeps
            // the position in the list, not necessarily the same faculty.
            int OldIndex = txt_faculty.SelectedIndex;
            txt_faculty.ItemsSource = faculties;
            txt_faculty.SelectedIndex = OldIndex;
        }

        protected async Task RefreshClearanceData()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {


                try
                {
                    var selectedfaculty = (FacultyModel)txt_faculty.SelectedItem;
                    string remote = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("DataFinder.aspx?dataFormat=ExamCardVerification&acad={0}&semester={1}&fax={2}", txt_year.SelectedItem.ToString(), GetSemester(), selectedfaculty.fac_id);
                    var response = await _client.GetStringAsync(remote);
                    // Any reply containing "error" in any letter case is shown as an alert and is
                    // not cached, so the earlier clearance data is kept.
                    if (response.ToLower().Contains("error"))
                    {
                        await UserDialogs.Instance.AlertAsync(response);
                        return;
                    }
                    Preferences.Set("exam_card_data", response);
                    // Re-parses the stored reply only to count the candidates for the confirmation
                    // alert.
                    var candidates = new List<ExamCardDataModel>(JsonConvert.DeserializeObject<List<ExamCardDataModel>>(Preferences.Get("exam_card_data", "[]")).ToList());
                    await UserDialogs.Instance.AlertAsync(candidates.Count.ToString() + " Candidates Found");
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error!", ex.Message ?? "", "OK");
                }

            }
            else
            {
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
        }

        private async void txt_system_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Each system gets the fixed semesters "<system> 1" to "<system> 3", and the first
                // one is selected.
                txt_semester.ItemsSource = null;
                var sems = new List<string>() {
                   txt_system.SelectedItem.ToString()+" 1",
                    txt_system.SelectedItem.ToString()+" 2",
                    txt_system.SelectedItem.ToString()+" 3"
                };
                txt_semester.ItemsSource = sems;
                txt_semester.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error!", "System Error! " + ex.Message, "OK");
            }

        }
        /// <summary>
        /// Takes the semester digit from the picker text at a fixed offset. "Quarter 2" has its
        /// digit at index 8, "Term 3" at index 5, and every other system uses index 9, which fits a
        /// nine-character prefix such as "Semester 1". Text of any other shape throws or returns
        /// the wrong character.
        /// </summary>
        private string GetSemester()
        {
            string sem = "0";
            if (txt_system.SelectedItem.ToString() == "Quarter")
            {
                sem = txt_semester.SelectedItem.ToString().Substring(8, 1);
            }
            else if (txt_system.SelectedItem.ToString() == "Term")
            {
                sem = txt_semester.SelectedItem.ToString().Substring(5, 1);
            }
            else
            {
                sem = txt_semester.SelectedItem.ToString().Substring(9, 1);
            }
            return sem;
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            Search();
        }
        /// <summary>
        /// Filters the cached list rather than the list on screen, so each search starts again from
        /// the full timetable.
        /// </summary>
        private void Search()
        {
            try
            {
                var exams = new List<FacultyExamModel>(JsonConvert.DeserializeObject<List<FacultyExamModel>>(Preferences.Get("faculty_examdata", "[]")).ToList());
                // Filtering starts at four characters. For example, "math" keeps courses whose
                // name contains it in any case, while "mat" shows everything. A null search text
                // or course_name throws, and the list is then cleared.
                if (txtSearch.Text.Length > 3)
                {
                    var filtered = exams.Where(item => item.course_name.ToLower().Contains(txtSearch.Text.ToLower())).ToList();
                    lv_timetable.ItemsSource = filtered;

                }
                else
                {
                    lv_timetable.ItemsSource = exams;
                }

            }
            catch (Exception)
            {
                lv_timetable.ItemsSource = null;
            }
        }

        private async void lv_timetable_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var exam = (FacultyExamModel)e.Item;

            // Resets "pop_details" to "-" before the scanner page opens.
            Preferences.Set("pop_details","-");

            // The student, room and programme of the tapped exam are kept in Preferences before
            // navigation.
            Preferences.Set("SID", exam.SID);
            Preferences.Set("cur_room", exam.roomNo);
            Preferences.Set("prog", exam.prog_id);
            await Navigation.PushAsync(new ExamCardScanner());
        }

        private async void cmdRefreshCardData_Clicked(object sender, EventArgs e)
        {
            // The loading dialog closes when the refresh ends, including the early return after an
            // error reply.
            using (UserDialogs.Instance.Loading("Updating Clearance Data..."))
            {
                await RefreshClearanceData();
            }
        }

        private void txtSearch_SearchButtonPressed(object sender, EventArgs e)
        {
            Search();
        }
    }
}
