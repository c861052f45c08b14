/*
 * Lists a staff member's courses for evaluation, for a chosen academic year and semester. The
 * constructor fills the year picker and picks the default semester. OnAppearing and semester
 * changes call RefreshTimetables, which downloads the listing as JSON when online and stores it in
 * the "Eval_listing" preference. The list is always rebuilt from that stored string, so offline it
 * shows the last download, and searches filter the same stored copy. Tapping a course saves its
 * identifiers to preferences and opens the details page.
 */
using Acr.UserDialogs;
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
    public partial class EL_StaffEvaluation : ContentPage
    {
        HttpClient _client = new HttpClient();
        public EL_StaffEvaluation()
        {
            InitializeComponent();

            try
            {
                // The academic year is taken to start in July. In March 2024, for example,
                // currentyear becomes 2023, so the picker shows "2023/2024" first and then four
                // earlier years, down to "2019/2020".
                int currentyear = DateTime.Today.Year;
                if (DateTime.Today.Month < 7)
                {
                    currentyear = currentyear - 1;
                }
                for (int i = 0; i < 5; i++)
                {
                    txt_year.Items.Add(string.Format("{0}/{1}", (currentyear - i), (currentyear - i + 1).ToString()));
                }

                txt_semester.Title = "Sem|Quarter";
                txt_year.SelectedIndex = 0;
                // Builds text such as "Semester 2" from the campus default, in the same form as
                // the items set in txt_system_SelectedIndexChanged. RefreshTimetables reads the
                // digit back out of this text.
                txt_semester.SelectedItem = "Semester"  + " " + ralvoria.Libraries.MobileConfig.DefaultSemester("Semester", Preferences.Get("campus", "-"));

            }
            catch (Exception)
            {
            }
        }

        protected override async void OnAppearing()
        {
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                // The loading dialog is closed when the using block ends, after the refresh has
                // finished.
                await RefreshTimetables(txt_semester.SelectedItem.ToString());
            }

            base.OnAppearing();
        }

        private async void txt_semester_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                using (UserDialogs.Instance.Loading("Loading..."))
                {
                    await RefreshTimetables(txt_semester.SelectedItem.ToString());
                }
            }
            catch (Exception)
            {
                lv_timetable.ItemsSource = null;
            }
            // Offline or after a failed download the spinner is cleared here too.
            lv_timetable.IsRefreshing = false;
        }

        protected async Task RefreshTimetables(string semester)
        {

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // The popup appears only while the "internet" preference is unset. In both cases
                // the method goes on to show the stored listing.
                if ((Preferences.Get("internet", "-")) == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }


            }
            else
            {

                // Substring(9, 1) takes the character at index 9, which in "Semester 2" is the
                // digit 2. The query also sends the user number and the year label, such as
                // "2023/2024".
                string url = ralvoria.Libraries.MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + (string.Format("DataFinder.aspx?dataFormat=evalcourselist&" + "reg={0}&acad={1}&sem={2}", Preferences.Get("userno", "-"), txt_year.SelectedItem.ToString(), semester.Substring(9, 1)));

                try
                {

                    // The stored listing is replaced only when the download succeeds. After a
                    // failure, the previous listing stays in place.
                    Preferences.Set("Eval_listing", await _client.GetStringAsync(url));
                    lv_timetable.IsRefreshing = false;


                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                    lv_timetable.ItemsSource = null;



                }
            }

            // This runs on both the online and offline paths. When nothing has been stored, the
            // "[]" default gives an empty list.
            var evaluations = new List<LecturerEvalListModel>(JsonConvert.DeserializeObject<List<LecturerEvalListModel>>(Preferences.Get("Eval_listing", "[]")));


            lv_timetable.ItemsSource = evaluations;


        }

        private void txt_system_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                txt_semester.ItemsSource = null;
                List<string> semester = new List<string>() { "Semester 1", "Semester 2", "Semester 3" };
                txt_semester.ItemsSource = semester;
                txt_semester.SelectedItem = "Semester" + " " + ralvoria.Libraries.MobileConfig.DefaultSemester("Semester", Preferences.Get("campus", "-"));

            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert("System Error! " + ex.Message);
            }



        }

        void Search(string searchText)
        {

            try
            {
                // DisplayPromptAsync returns null when the user presses Cancel, so null means the
                // search was cancelled.
                if (searchText != null)
                {


                    List<LecturerEvalListModel> evaluations;

                    evaluations = new List<LecturerEvalListModel>(JsonConvert.DeserializeObject<List<LecturerEvalListModel>>(Preferences.Get("Eval_listing", "[]")));

                    // Contains is case-sensitive, so the upper-cased search text only matches
                    // upper-case course names.
                    evaluations = evaluations.Where
                   (c => c.course_name.Contains(searchText.ToUpper())).ToList();

                    lv_timetable.ItemsSource = evaluations;
                }
                else
                {
                    var evaluations = new List<LecturerEvalListModel>(JsonConvert.DeserializeObject<List<LecturerEvalListModel>>(Preferences.Get("Eval_listing", "[]")));


                    lv_timetable.ItemsSource = evaluations;
                    UserDialogs.Instance.Alert("Search Cancelled");
                }
            }
            catch (Exception)
            {
                // If filtering throws, the full stored list is shown again. This happens, for
                // example, when a course_name is null.
                var evaluations = new List<LecturerEvalListModel>(JsonConvert.DeserializeObject<List<LecturerEvalListModel>>(Preferences.Get("Eval_listing", "[]")));


                lv_timetable.ItemsSource = evaluations;
                UserDialogs.Instance.Alert("Search Cancelled");
            }

        }

        private void lv_timetable_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            LecturerEvalListModel details = (LecturerEvalListModel)e.Item;
            // Saves the tapped course's values in preferences so that other pages can read them.
            // Three of these values are also passed directly to StaffEvaluationDetails.
            Preferences.Set("cid", details.ID);
            Preferences.Set("course_id", details.course_id);
            Preferences.Set("course_name", details.course_name);
            Preferences.Set("acad", details.acadyear);
            Preferences.Set("sem", details.semester);
            Preferences.Set("staffno", details.lecturerID);
            Navigation.PushAsync(new StaffEvaluationDetails(details.course_id, details.ID, details.improveComments));
        }

        private async void cmdSearch_Clicked(object sender, EventArgs e)
        {
            Search(await DisplayPromptAsync("Allocation Search", "Enter Search Text", "OK", "Cancel"));

        }
    }
}
