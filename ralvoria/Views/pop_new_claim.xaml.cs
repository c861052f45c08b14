/*
 * A popup that files a new lecture claim for one academic year, semester and study system. When it
 * appears it downloads the user's personal timetable for that period, caches the raw JSON in
 * Preferences, and fills the txtclass picker from the cache. The add button sends the picked
 * class's course_id and prog_name to the server's newclaim request and closes the popup when the
 * reply reports creation. Both requests use the campus web address and user number held in
 * Preferences.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ralvoria.Libraries;
using ralvoria.Model;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pop_new_claim : PopupPage
    {
        /// <summary>
        /// One client per popup, shared by the timetable fetch and the claim request.
        /// </summary>
        HttpClient _client = new HttpClient();

        /// <summary>
        /// Set once by the constructor; used to build both request URLs and the cache key.
        /// </summary>
        string acad_year;
        string semester;
        string study_sys;
        string csid;
        string cls;
       
        public pop_new_claim(string acad, string sem, string studysys)
        {
            InitializeComponent();

            acad_year = acad;
            semester = sem;
            study_sys = studysys;

            // Placeholder {2} is the study system and {1} the semester, so acad "X", sem "1",
            // studysys "FT" gives "NEW CLAIM FOR\nX, FT 1", upper-cased.
            lbl_header.Text = string.Format("NEW CLAIM FOR\n{0}, {2} {1}", acad, sem, studysys).ToUpper();
        }
        async void cmdAddClaim_Clicked(object sender, EventArgs e)
        {

            // The loading dialog is disposed only after AddClaim finishes, including after a
            // failure alert.
            using (var dialog = UserDialogs.Instance.Loading("Adding Lecture..."))
            {

                await AddClaim();
               


            }

           

        }
        protected async override void OnAppearing()
        {
            using (var dialog = UserDialogs.Instance.Loading("Loading..."))
            {
                // semester must hold an integer string, or int.Parse throws before anything loads.
                await RefreshTimetables(int.Parse(semester));
            }

            base.OnAppearing();
        }
        protected async Task RefreshTimetables(int Sem)
        {

            List<TimetableModel> data;


            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {

                try
                {

                    string url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("DataFinder.aspx?dataFormat=personaltimetable&code={0}&acad={1}&sem={2}&system={3}", Preferences.Get("userno", "-"), acad_year, Sem, study_sys);

                    var response = await _client.GetStringAsync(url);

                    // A JSON reply of "null" deserializes to null, so the list constructor throws
                    // and the catch clears the picker.
                    List<TimetableModel> downloaded = new List<TimetableModel>(JsonConvert.DeserializeObject<List<TimetableModel>>(response));

                    if (downloaded.Count > 0)
                    {

                        // The cache of this period is overwritten only when the server returns
                        // at least one class, so an empty reply never wipes its saved timetable.
                        Preferences.Set("personaltimetable_" + acad_year + "_" + Sem + "_" + study_sys, response);

                    }
                    else
                    {
                        // Cleared here, but the cache read below still repopulates the picker from
                        // older saved data of this period.
                        txtclass.ItemsSource = null;

                    }
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message, null, null);
                    txtclass.ItemsSource = null;

                }

            }
            else
            {

                // The no-internet popup is shown only while the "internet" preference is unset.
                if (Preferences.Get("internet", "-") == "-")
                {

                    //Show internet setting popup
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }




            // Reads the cache even after a failed or offline fetch, so the picker falls back to
            // the last saved timetable of this period; the "[]" default gives an empty list on first run.
            List<TimetableModel> cached = new List<TimetableModel>(JsonConvert.DeserializeObject<List<TimetableModel>>(Preferences.Get("personaltimetable_" + acad_year + "_" + Sem + "_" + study_sys, "[]")));

            data = new List<TimetableModel>();

            foreach (TimetableModel item in cached)
            {

                TimetableModel tm = new TimetableModel();
                tm.course_id = item.course_id;
                tm.prog_name = item.prog_name;
                tm.SID = item.SID;
                // duration is reused as the picker's display line: course "C", duration "D", day
                // "M", status "S" gives "* C - M D (S) \n"; only course_id and prog_name are kept
                // for the claim.
                tm.duration = string.Format("* {0} - {2} {1} ({3}) \n", item.course_name, item.duration, item.lecture_day, item.lecture_status);
                data.Add(tm);

            }

            // Replaces the whole item list, so repeated appearances do not duplicate entries.
            txtclass.ItemsSource = data;




        }
        protected async Task AddClaim()
        {

            //Check Internet Connecion Internet OK
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {

                try
                {

                    // With nothing selected this is null, and the URL line throws; the catch below
                    // shows that as an error alert.
                    TimetableModel selected = (TimetableModel)txtclass.SelectedItem;

                    string claimserver = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("DataFinder.aspx?dataFormat=newclaim&usr={0}&acad={1}&sem={2}&csid={3}&cls={4}", Preferences.Get("userno", "-"), acad_year, semester, selected.course_id, selected.prog_name);

                    var response = await _client.GetStringAsync(claimserver);

                    // Success is judged only by the reply containing "Created"; that reply text
                    // becomes the toast.
                    if (response.Contains("Created"))
                    {
                        //Show message
                        UserDialogs.Instance.Toast(response, null);

                       // Closing happens only on success, so after an error the user can pick
                       // again.
                       await  Navigation.PopPopupAsync();


                    }
                    else
                    {
                        UserDialogs.Instance.Alert("An error occured. Try again! " , null, null);
                    }





                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message, null, null);

                }

            }
            else
            {

                if (Preferences.Get("internet", "-") == "-")
                {

                    //Show internet setting popup
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }


        }
        /// <summary>
        /// Closes without sending a claim.
        /// </summary>
        private async void cmdClose_Clicked(object sender, EventArgs e)
        {

            await Navigation.PopPopupAsync();

        }
    }
}
