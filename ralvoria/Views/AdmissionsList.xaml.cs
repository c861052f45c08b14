/*
 * Code-behind for a page that lists admission applicants for a chosen entry year, intake and
 * programme. Two downloads feed it, each stored as JSON in Preferences: the programme list under
 * "gradprogrammelist_json" and the applicant list under "admissionlist_json". Display and search
 * methods read only those cached strings, so they show whatever was last stored. Programmes load
 * when the page appears and when the level picker changes; applicants load on pull-to-refresh, and
 * the search button filters the cached applicants by name.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Data;
using Rg.Plugins.Popup.Extensions;
using Newtonsoft.Json;
using ralvoria.Model;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Acr.UserDialogs;

namespace ralvoria.Views
{

    public partial class AdmissionsList : ContentPage
    {
        /// <summary>
        /// One client instance is shared by both downloads on this page.
        /// </summary>
        private HttpClient _client = new HttpClient();

        public AdmissionsList()
        {
            InitializeComponent();
            int year = DateTime.Today.Year;
            for (int i = 0; i < 5; i++)
            {
                // If the current year is Y, the picker holds Y, Y-1, Y-2, Y-3 and Y-4, newest
                // first, so index 0 below selects Y.
                this.txt_year.Items.Add((year - i).ToString());
            }
            this.txt_year.SelectedIndex = 0;
            // UpdateProgrammes filters on this picker's selected text, so the level must be set
            // before programmes are shown.
            this.txt_level.SelectedIndex = 2;
            // The header becomes the stored admission campus in upper case, or "ALL" when none is
            // stored, followed by the header text from the XAML.
            this.lbl_header.Text = Preferences.Get("AdmissionCampus", "ALL").ToUpper() + " " + this.lbl_header.Text;

        }



        protected async Task RefreshProgrammes()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // Programmes always come from the address returned for "Main Campus",
                    // whichever admission campus is stored.
                    String progurl_data = Libraries.MobileConfig.GetWebAddress("Main Campus") + String.Format("DataFinder.aspx?dataFormat=gradprogrammelist");
                    String progurl_response = await _client.GetStringAsync(progurl_data);
                    List<ProgrammeModel> progdl = new List<ProgrammeModel>(JsonConvert.DeserializeObject<List<ProgrammeModel>>(progurl_response));
                    // Only a response that parses as a programme list reaches this line; if the
                    // request or parsing fails, the earlier cache stays in place.
                    Preferences.Set("gradprogrammelist_json", progurl_response);
                }
                catch (Exception ex)
                {

                }
                // This runs even after a failed download, so the picker is filled from the cached
                // list.
                this.UpdateProgrammes();

            }
            else if (Preferences.Get("internet", "-") == "-")
            {
                // With no connection, the popup appears only while the "internet" preference is
                // unset; otherwise nothing happens.
                await Navigation.PushPopupAsync(new pop_nointernet());
            }
        }

        private void UpdateProgrammes()
        {
            try
            {
                List<ProgrammeModel> req = new List<ProgrammeModel>(JsonConvert.DeserializeObject<List<ProgrammeModel>>(Preferences.Get("gradprogrammelist_json", "[]")));
                // Keeps programmes whose name contains the selected level text. This is an
                // ordinal, case-sensitive match, and any exception leaves the programme picker
                // unchanged.
                req = req.Where(c => c.prog_name.Contains(txt_level.SelectedItem.ToString())).ToList();
                txtProgramme.ItemsSource = req;
            }
            catch (Exception ex)
            {
                
            }
        }

        protected async Task RefreshApplicants()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string weburl = "https://erpmc.campus.example/api/";
                    // The API base follows the stored admission campus; any value not matched
                    // below keeps the first address.
                    if (Preferences.Get("AdmissionCampus", "-").ToString() == "Kampala Campus")
                    {
                        weburl = "https://erpkc.campus.example/api/";   
                    }
                    else if (Preferences.Get("AdmissionCampus", "-").ToString() == "Females Campus")
                    {
                        weburl = "https://erpfc.campus.example/api/";   
                    }
                    else if (Preferences.Get("AdmissionCampus", "-").ToString() == "Arua Campus")
                    {
                        weburl = "https://erpac.campus.example/api/";
                    }
                    // With no programme selected this cast gives null, so the next line throws and
                    // the final catch ends the method with the cache unchanged.
                    ProgrammeModel prog = (ProgrammeModel)txtProgramme.SelectedItem;
                    // The placeholders are out of order: {0} is the year, {2} the intake month and
                    // {1} the programme id.
                    String url_data = weburl + String.Format("admissionapi.aspx?data=AdmissionList&entyear={0}&intake={2}&prog={1}", txt_year.SelectedItem.ToString(), prog.prog_id, txt_month.SelectedItem.ToString());
                    String response = await _client.GetStringAsync(url_data);
                    List<ApplicFormModel> req = new List<ApplicFormModel>(JsonConvert.DeserializeObject<List<ApplicFormModel>>(response));
                    // An empty result overwrites the cache with "[]" so stale applicants from
                    // another query are not shown.
                    if (req.Count > 0)
                    {
                        Preferences.Set("admissionlist_json", response);
                    }
                    else
                    {
                        Preferences.Set("admissionlist_json", "[]");
                        UserDialogs.Instance.Alert("No Data Found. Check Your Connection");
                    }

                    this.DisplayApplicants(prog.prog_name);
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
                {
                    // Network errors and timeouts also clear the cache, while any other exception
                    // is ignored and leaves it unchanged.
                    Preferences.Set("admissionlist_json", "[]");
                    UserDialogs.Instance.Alert("No Data Found. Check Your Connection");
                }
                catch (Exception ex)
                {
                }
            }
            else if (Preferences.Get("internet", "-") == "-")
            {
                await Navigation.PushPopupAsync(new pop_nointernet());

            }

        }

        protected override async void OnAppearing()
        {
            // The loading dialog is disposed once the programme refresh completes, before the base
            // handler runs.
            using (UserDialogs.Instance.Loading("Loading..."))
             await RefreshProgrammes();
                      
            base.OnAppearing();
        }

        private void DisplayApplicants(String prog)
        {
            var progressDialog = UserDialogs.Instance.Loading("Loading...");
            try
            {
                // A null programme name leaves the list as it was, with no toast.
                if (prog != null)
                {
                    // Reads only the cache written by RefreshApplicants, so a failed download shows
                    // whatever that cache last held.
                    List<ApplicFormModel> req = new List<ApplicFormModel>(JsonConvert.DeserializeObject<List<ApplicFormModel>>(Preferences.Get("admissionlist_json", "[]")));
                    lv_applicants.ItemsSource = req;
                    UserDialogs.Instance.Toast(req.Count + " Applicants Found");

                }
            }
            catch (Exception ex)
            {
                lv_applicants.ItemsSource = null;
            }
            finally
            {
                // Disposing in finally closes the loading dialog even when the cached JSON fails
                // to parse.
                progressDialog.Dispose();             
            }

        }

        private void Search(String prog, String searchText)
        {
            try
            {
                if (prog != null)
                {
                    if (searchText != null)
                    {
                        List<ApplicFormModel> req = new List<ApplicFormModel>(JsonConvert.DeserializeObject<List<ApplicFormModel>>(Preferences.Get("admissionlist_json", "[]")));

                        // The search text is upper-cased before a case-sensitive Contains, so a
                        // name matches only where it holds that text in upper case.
                        req = req.Where(
                        c
                        => (c.stud_name.Contains(searchText.ToUpper()))
                        ).ToList();

                        lv_applicants.ItemsSource = req;

                    }
                    else
                    {
                        // A null search text, as from a cancelled prompt, restores the full cached
                        // list.
                        List<ApplicFormModel> req = new List<ApplicFormModel>(JsonConvert.DeserializeObject<List<ApplicFormModel>>(Preferences.Get("admissionlist_json", "[]")));
                        lv_applicants.ItemsSource = req;
                    }


                }

            }
            catch (Exception ex)
            {
                lv_applicants.ItemsSource = null;
            }


        }

        private async void lv_applicants_Refreshing(object sender, EventArgs e)
        {
            try
            {
                using (UserDialogs.Instance.Loading("Loading..."))
                {
                    await RefreshApplicants();
                    ProgrammeModel prog = (ProgrammeModel)txtProgramme.SelectedItem;
                    DisplayApplicants(prog?.prog_name);
                    // The refresh indicator is ended here, after the list has been rebuilt from
                    // the cache.
                    this.lv_applicants.EndRefresh();
                }
            }
            catch (Exception ex)
            {
                lv_applicants.ItemsSource = null;
            }


        }

        private async void txt_level_SelectedIndexChanged(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshProgrammes();
                // Runs after RefreshProgrammes, so the picker is filtered again by the newly
                // selected level, even when offline.
                this.UpdateProgrammes();
            }
        }

        private async void cmdSearch_Clicked(object sender, EventArgs e)
        {

            // Returns null if the prompt is cancelled, which makes Search show every cached
            // applicant.
            String newtext = await this.DisplayPromptAsync("Programme Search", "Enter Search Text");

            ProgrammeModel prog = (ProgrammeModel)txtProgramme.SelectedItem;
            Search(prog?.prog_name, newtext);

        }
    }
}
