/*
 * Lists a lecturer's teaching claims for a chosen academic year and semester, and opens popups to
 * add a claim or to record lectures under one. The constructor fills the year and semester
 * pickers, then sets _ready so that later semester changes reload the list. Every load goes
 * through RefreshData, which fetches the claims, caches the reply in preferences and binds the
 * list from that cache, so the last good list still shows when the device is offline. When either
 * popup closes, the semester handler runs again and reloads the list.
 */
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Net.Http;
using Rg.Plugins.Popup.Extensions;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClaimingCentre : ContentPage
    {
        HttpClient _client = new HttpClient();
        /// <summary>
        /// False while the constructor fills the pickers. Setting the semester there raises
        /// SelectedIndexChanged, and without this guard the page would load claims before it
        /// appears.
        /// </summary>
        bool _ready;
        public ClaimingCentre()
        {
            InitializeComponent();
            // Academic years start in July; five years are listed, newest first.
            var s_year = DateTime.Today.Year;
            // Before July, the current academic year began in the previous calendar year. A page
            // opened in March therefore starts its list at the year that began the July before.
            if (DateTime.Today.Month < 7)
            {
                s_year = s_year - 1;
            }
            for (int i = 0; i < 5; i++)
            {
                txt_year.Items.Add(string.Format("{0}/{1}", s_year - i, s_year - i + 1));
            }
            txt_year.SelectedIndex = 0;
            // In March, DefaultSemester gives "2", so "Semester 2" is selected. The campus
            // argument does not change its result.
            txt_semester.SelectedItem = "Semester " + MobileConfig.DefaultSemester("Semester", Preferences.Get("campus", "-"));
            _ready = true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await RefreshData();
        }

        // "Semester 2" gives the study system "Semester" and the period "2".
        string StudySystem => txt_semester.SelectedItem.ToString().Split(' ')[0];
        /// <summary>
        /// Both properties throw when no semester is selected. RefreshClaims and
        /// cmdNewClaim_Clicked check SelectedItem before using them.
        /// </summary>
        string Period => txt_semester.SelectedItem.ToString().Split(' ')[1];

        private async void txt_semester_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_ready)
            {
                await RefreshData();
            }
        }

        async Task RefreshData()
        {
            // The loading dialog closes when the using block ends, which is after the claims are
            // bound.
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshClaims();
            }
            // Stops the list's pull-to-refresh indicator if one was running.
            lv_claims.IsRefreshing = false;
        }

        /// <summary>
        /// A good reply is cached in "myclaims_json"; the list is always shown from that cache.
        /// </summary>
        protected async Task RefreshClaims()
        {
            if (txt_year.SelectedItem == null || txt_semester.SelectedItem == null)
            {
                return;
            }
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // The request sends the signed-in user number from preferences, the selected
                    // year text and only the period number, for example "2".
                    string url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("DataFinder.aspx?dataFormat=myclaims&empcode={0}&acad={1}&sem={2}", Preferences.Get("userno", "-"), txt_year.SelectedItem, Period);
                    string response = await _client.GetStringAsync(url);
                    // Deserialized only as a check: a reply that is not a claim list throws here,
                    // so the cache below is not overwritten with it.
                    new List<ClaimModel>(JsonConvert.DeserializeObject<List<ClaimModel>>(response));
                    Preferences.Set("myclaims_json", response);
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                    // After an error the cache is emptied, so the list below shows no claims
                    // instead of those of another period.
                    Preferences.Set("myclaims_json", "[]");
                }
            }
            else if (Preferences.Get("internet", "-") == "-")
            {
                // The no-internet popup appears only while the "internet" preference is unset.
                // Otherwise the page stays quiet offline and shows the cache.
                await Navigation.PushPopupAsync(new pop_nointernet());
            }
            // Binds from the cache in every case: the fresh reply, the emptied cache after an
            // error, or the last stored reply when offline.
            lv_claims.ItemsSource = new List<ClaimModel>(JsonConvert.DeserializeObject<List<ClaimModel>>(Preferences.Get("myclaims_json", "[]")));
        }

        private async void cmdNewClaim_Clicked(object sender, EventArgs e)
        {
            if (txt_year.SelectedItem == null || txt_semester.SelectedItem == null)
            {
                await DisplayAlert("NORNETOR Mobile ", "Data Error! Please Enter valid information and try again", "OK");
                return;
            }
            var popup = new pop_new_claim(txt_year.SelectedItem.ToString(), Period, StudySystem);
            // The list reloads when the popup closes, so a new claim shows at once.
            popup.Disappearing += txt_semester_SelectedIndexChanged;
            await Navigation.PushPopupAsync(popup);
        }

        private async void lv_claims_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var claim = (ClaimModel)e.Item;
            // The tapped claim's ID goes to the popup together with the selected year, period and
            // study system.
            var popup = new pop_new_claim_lecture(txt_year.SelectedItem.ToString(), Period, StudySystem, claim.claimID);
            popup.Disappearing += txt_semester_SelectedIndexChanged;
            await Navigation.PushPopupAsync(popup);
        }
    }
}
