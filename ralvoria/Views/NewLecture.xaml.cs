/*
 * Lets the user record a lecture against a claim. The constructor stores the academic year,
 * semester, study system and claim ID, sets the header and starts loading the user's personal
 * timetable into the class picker. RefreshTimetables fetches the timetable, saves the raw JSON in
 * Preferences under a key built from year, semester and system, then fills the picker from that
 * saved copy. The add button sends the picked class, the picked date and the claim ID to the
 * server and shows its reply.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Acr.UserDialogs;
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewLecture : ContentPage
    {

        private string acad_year, semester, study_sys;
        /// <summary>
        /// One client per page, shared by the timetable fetch and the add request.
        /// </summary>
        HttpClient _client = new HttpClient();
        private string _claimID;

        public NewLecture(string acad, string sem, string studysys, string claimID)
        {
            InitializeComponent();
            acad_year = acad;
            semester = sem;
            study_sys = studysys;
            _claimID = claimID;
            // The format puts the study system before the semester, so acad "A", sem "1", studysys
            // "B" gives "NEW LECTURE FOR \nA, B 1".
            lbl_header.Text = string.Format("NEW LECTURE FOR \n{0}, {2} {1}", acad, sem, studysys).ToUpper();
            // int.Parse throws here, in the constructor, if sem is not a whole number; otherwise
            // the load runs as async void and the constructor returns before it finishes.
            RefreshTimetables(int.Parse(sem));
        }


        protected async void RefreshTimetables(int Sem)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string uriPersonalTimetable = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) +
                                            string.Format("DataFinder.aspx?dataFormat=personaltimetable&code={0}&acad={1}&sem={2}&system={3}",
                                            Preferences.Get("userno", "-"), acad_year, Sem, study_sys);
                    // The response is saved, per period, only after the request succeeds and it
                    // parses, so a failed fetch leaves the previous saved timetable in place.
                    var _result = await _client.GetStringAsync(uriPersonalTimetable);
                    new List<TimetableModel>(JsonConvert.DeserializeObject<List<TimetableModel>>(_result));
                    Preferences.Set("personaltimetable_" + acad_year + "_" + Sem + "_" + study_sys, _result);
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                    // The code after the catch block sets ItemsSource again from the saved copy,
                    // so this cleared list does not stay.
                    txtclass.ItemsSource = null;
                }
            }
            else
            {
                UserDialogs.Instance.Alert("Sorry! No Internet Connection");
            }


            // This runs whether or not the fetch worked, so offline or after an error the picker
            // shows the last saved timetable of this period. If nothing was ever saved, "[]" gives an empty list.
            var lst = new List<TimetableModel>(JsonConvert.DeserializeObject<List<TimetableModel>>(Preferences.Get("personaltimetable_" + acad_year + "_" + Sem + "_" + study_sys, "[]")));
            List<TimetableModel> classes = new List<TimetableModel>();
            foreach (var item in lst)
            {
                // Only SID, duration and lecture_day are copied; duration becomes the picker's
                // display text of course, day, then time, e.g. "Math", "08-10", "Mon" gives "Math
                // - Mon 08-10".
                classes.Add(new TimetableModel
                {
                    SID = item.SID,
                    duration = String.Format("{0} - {2} {1}", item.course_name, item.duration, item.lecture_day),
                    lecture_day = item.lecture_day
                });
            }
            txtclass.ItemsSource = classes;
        }

        protected async void AddClaim()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    TimetableModel t = new TimetableModel();
                    // SelectedItem is null when no class is picked; t.SID then throws, and the
                    // catch shows it as an error alert.
                    t = (TimetableModel)txtclass.SelectedItem;

                    string uri = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) +
                                            String.Format("DataFinder.aspx?dataFormat=newlecture" +
                                            "&SID={0}&day={1}&date={2}&claimID={3}&empcode={4}",
                                            t.SID, t.lecture_day, txtDate.Date.ToString("yyyy-MM-dd"), _claimID, Preferences.Get("userno", "-"));

                    string status = await _client.GetStringAsync(uri);
                    // The server's reply string is shown as is, so success or failure wording
                    // comes from the server.
                    await DisplayAlert("NORNETOR Mobile", status, "OK");

                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }
            }
            else
            {
                UserDialogs.Instance.Alert("Sorry! No Internet Connection");
            }

        }

        void cmdAddLecture_Clicked(object sender, EventArgs e)
        {
            // AddClaim is async void, so this returns at once; its errors are caught and shown
            // inside AddClaim.
            AddClaim();
        }

        void cmdClose_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
