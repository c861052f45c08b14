/*
 * Popup page where the user picks a class from their personal timetable for one academic period,
 * picks a date and adds it as a new lecture to an existing claim. The constructor stores the
 * period and claim ID, which later build both request URLs. OnAppearing downloads the timetable
 * into a preferences cache and fills the class picker from that cache. The add button sends the
 * picked entry, date, claim ID and user number to the server and shows its reply. The campus and
 * user number come from preferences.
 */
using Acr.UserDialogs;
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pop_new_claim_lecture
    {
        private HttpClient _client = new HttpClient();
        string acad_year, semester, study_sys, _claimID;
        public pop_new_claim_lecture(string acad, string sem, string studysys, string claimID)
        {
            InitializeComponent();
            acad_year = acad;
            semester = sem;
            study_sys = studysys;
            _claimID = claimID;
            // Format slots are reordered, so acad "x", sem "1", studysys "day" gives "NEW LECTURE
            // FOR \nX, DAY 1".
            lbl_header.Text = string.Format("NEW LECTURE FOR \n{0}, {2} {1}", acad, sem, studysys).ToUpper();
        }

        protected override async void OnAppearing()
        {
            using (UserDialogs.Instance.Loading("Refreshing Claims..."))
            {
                // The semester must be an integer string, or int.Parse throws here before any
                // request is made.
                await RefreshTimetables(int.Parse(semester));
            }

            base.OnAppearing();
        }

        protected async Task RefreshTimetables(int Sem)
        {           
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // The period values and the stored user number are placed unescaped into the
                    // query string of the campus address.
                    string Url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-"))
                        + string.Format("DataFinder.aspx?dataFormat=personaltimetable&code={0}&acad={1}&sem={2}&system={3}", Preferences.Get("userno", "-"), acad_year, Sem, study_sys);

                    var _result = await _client.GetStringAsync(Url);

                    // The timetable is cached in preferences, once it parses, per period so the
                    // picker below can still be filled from the last download of this period when
                    // offline or when the request fails.
                    List<TimetableModel> timetable = new List<TimetableModel>(
                        JsonConvert.DeserializeObject<List<TimetableModel>>(_result));
                    // The key joins the three period values, so each year, semester and system
                    // combination keeps its own copy.
                    Preferences.Set("personaltimetable_" + acad_year + "_" + Sem + "_" + study_sys, _result);
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message, null, null);
                    txtclass.ItemsSource = null;
                }
            }
            else
                if (Preferences.Get("internet", "-") == "-") {
                await Navigation.PushPopupAsync(new pop_nointernet());
            }

            // Runs on every path, so an error or no connection still shows whatever timetable of
            // this period was cached before; "[]" yields an empty list when nothing was ever stored.
            List<TimetableModel> courses = new List<TimetableModel>(
                       JsonConvert.DeserializeObject<List<TimetableModel>>(Preferences.Get("personaltimetable_" + acad_year + "_" + Sem + "_" + study_sys, "[]")));

            List<TimetableModel> stu_courses = new List<TimetableModel>();

            foreach (var g in courses)
            {
                TimetableModel entry = new TimetableModel();
                entry.SID = g.SID;
                // The duration field is reused as the picker's display text, giving for example "*
                // Maths - Monday 10:00-12:00 (status)\n".
                entry.duration = string.Format("* {0} - {2} {1} ({3})\n", g.course_name, g.duration, g.lecture_day, g.lecture_status);
                // SID and lecture_day are copied because AddClaim reads them from the selected
                // entry.
                entry.lecture_day = g.lecture_day;
                stu_courses.Add(entry);
            }

            txtclass.ItemsSource = stu_courses;
        }

        protected async Task AddClaim()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // SelectedItem is null when no class was picked, so the selected.SID read below
                    // throws and the catch shows the message.
                    TimetableModel selected = (TimetableModel)txtclass.SelectedItem;

                    // SID and day come from the display entry built in RefreshTimetables. The date
                    // is sent as yyyy-MM-dd, independent of culture.
                    string query = string.Format("DataFinder.aspx?dataFormat=newlecture&SID={0}&day={1}&date={2}&claimID={3}&empcode={4}",
                        selected.SID, selected.lecture_day, txtDate.Date.ToString("yyyy-MM-dd"), _claimID, Xamarin.Essentials.Preferences.Get("userno", "-"));

                    var Url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + query;

                    var _result = await _client.GetStringAsync(Url);

                    // The server's reply text is shown as is, whether it reports success or
                    // failure.
                    await DisplayAlert("NORNETOR Mobile", _result, "OK");
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message, null, null);
                }
            }
            else
            if (Preferences.Get("internet", "-") == "-")
            {
                await Navigation.PushPopupAsync(new pop_nointernet());
            }
        }

        private async void cmdAddNew_Clicked(object sender, EventArgs e)
        {
            // The loading indicator closes when AddClaim returns, because AddClaim handles its own
            // errors.
            using (UserDialogs.Instance.Loading("Adding Lecture...")) {
                await AddClaim();
            }
        }

        private void cmdClose_Clicked(object sender, EventArgs e)
        {
            // The popup is removed without awaiting, so the handler returns at once.
            Navigation.PopPopupAsync();
        }
    }
}
