/*
 * Shows a searchable list of study programmes and submits the applicant's chosen programme and
 * study session. The programme list is fetched as JSON and the raw text is cached in
 * Application.Current.Properties under "prog_json". Search always filters from that cache, so the
 * list can still fill when the fetch fails and an earlier fetch has succeeded. Tapping a programme
 * asks for confirmation and a session, then posts the choice.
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
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicantNewChoice : ContentPage
    {
        /// <summary>
        /// Used only to fetch the programme list; SubmitChoice creates its own client with a base
        /// address.
        /// </summary>
        HttpClient _client = new HttpClient();
        public ApplicantNewChoice()
        {
            InitializeComponent();
            // Starts on the BACHELORS level, which Search maps to prog_level "U".
            txt_level.SelectedItem = "BACHELORS";
        }
        private void cmdClose_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        protected async Task RefreshProgrammes()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // The list always comes from the "Main Campus" address, whatever level is
                    // selected.
                    string url = MobileConfig.GetWebAddress("Main Campus")
                        + string.Format("DataFinder.aspx?dataFormat=gradprogrammelist");
                    var content = await _client.GetStringAsync(url);
                    List<ProgrammeModel> items = new List<ProgrammeModel>(JsonConvert.DeserializeObject<List<ProgrammeModel>>(content));
                    if (items.Count > 0)
                    {
                        // The cache is replaced only by a non-empty list. On an empty list, a
                        // failed request or bad JSON, the previous cache stays, and the error is
                        // swallowed.
                        Application.Current.Properties["prog_json"] = content;
                    }
                }
                catch (Exception)
                {

                }
            }
            // Runs even when offline or after a failure, so the list is rebuilt from whatever is
            // cached.
            await Search("");
        }
        async Task SubmitChoice(string progid,string session)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(MobileConfig.AdmissionsLink);
                        var content = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("op", "AddCourseChoice"),
                            new KeyValuePair<string, string>("formNo", Preferences.Get("formNo","0")),
                            new KeyValuePair<string, string>("progid", progid),
                            new KeyValuePair<string, string>("StudySession", session)
                        });
                        var result = await client.PostAsync("api.aspx", content);
                        string resultContent = await result.Content.ReadAsStringAsync();
                        // The server's reply text is shown to the user exactly as returned.
                        await DisplayAlert("NORNETOR Mobile", resultContent, "Ok");
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("NORNETOR Mobile", "Error! [" + ex.Message + "]", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }
        }
        protected override async void OnAppearing()
        {
            using (var dlog = UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshProgrammes();
            }

            // Filters again after the loading dialog has been disposed.
            await Search("");
            base.OnAppearing();
        }
        async Task Search(string searchText)
        {
            List<ProgrammeModel> items = null;
            string level = "U";
            try
            {
                // If "prog_json" is missing, this throws and control goes to the catch block with
                // items still null.
                items = new List<ProgrammeModel>(JsonConvert.DeserializeObject<List<ProgrammeModel>>(Application.Current.Properties["prog_json"].ToString()));
                if (txt_level.SelectedItem.ToString() == "BACHELORS")
                {
                    level = "U";
                }
                else if (txt_level.SelectedItem.ToString() == "POST GRADUATE")
                {
                    level = "P";
                }
                else if (txt_level.SelectedItem.ToString() == "DIPLOMA")
                {
                    level = "D";
                }
                else
                {
                    // Any picker text other than the three listed values maps to level "C".
                    level = "C";
                }
                // Needs at least three characters, so "en" shows the whole level while "eng" keeps
                // names containing "ENG". The match ignores case because both sides are
                // upper-cased.
                if (searchText.Length > 2)
                {
                    lv_programmes.ItemsSource =
                    items.Where(c => c.prog_name.ToUpper().Contains(searchText.ToUpper()) && c.prog_level==level).ToList();
                }
                else
                {
                    lv_programmes.ItemsSource =
                    items.Where(c => c.prog_level == level).ToList();
                }

            }
            catch (Exception)
            {
                try
                {
                    // Fallback filter on level_name. If items is null, this throws as well, and
                    // the inner catch leaves the list as it was.
                    lv_programmes.ItemsSource = items.Where(c => c.level_name.Contains(txt_level.SelectedItem.ToString())).ToList();

                }
                catch (Exception)
                {

                }
            }
        }

        

        private async void lv_programmes_Refreshing(object sender, EventArgs e)
        {
            using (var dlog = UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshProgrammes();
                await Search("");
                // Stops the pull-to-refresh spinner once the list has been rebuilt.
                lv_programmes.EndRefresh();
            }

        }

        private async  void lv_programmes_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ProgrammeModel Item = (ProgrammeModel)e.Item;
            bool answer = await DisplayAlert("Choice Confirmation",
                "Add "+Item.prog_name+"?",
                "Yes", "No");
            if (answer)
            {
                // Returns null when the sheet is dismissed and "Close" when the cancel button is
                // pressed; both cases skip submission.
                var studySession = await DisplayActionSheet("STUDY SESSION", "Close", null, new string[] { "DAY", "EVENING", "WEEKEND" });
                if (studySession != "Close" && studySession != null)
                {
                    using (var dlog = UserDialogs.Instance.Loading("Submitting..."))
                    {
                        // The loading dialog stays open until the post finishes and its alert is
                        // closed.
                        await SubmitChoice(Item.prog_id, studySession.ToUpper());
                    }
                }
            }
        }

        private void lv_programmes_ChildAdded(object sender, ElementEventArgs e)
        {
        }

        private async void txt_level_SelectedIndexChanged(object sender, EventArgs e)
        {
            using (var dlog = UserDialogs.Instance.Loading("Loading..."))
            {
                // Changing level refetches and clears any search, because Search receives an empty
                // string.
                await RefreshProgrammes();
                await Search("");
            }
        }

        private async void cmdSearch_Clicked(object sender, EventArgs e)
        {
            // Returns null on Cancel. A max length of -1 places no length limit, and the field
            // starts empty.
            var searchText = await DisplayPromptAsync("Programme Search", "Enter Search Text","OK","Cancel",null,-1,null,"");
            if (searchText != null) await Search(searchText);
        }
    }
}
