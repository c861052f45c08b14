/*
 * Lists the programme catalogue and opens a programme's requirements when one is tapped.
 * RefreshProgrammes fetches the list from the main campus server, keeps a good reply in
 * preferences and binds the list from that stored copy. As a result, the last good catalogue shows
 * when offline or after an error. Both appearing and pull-to-refresh call it.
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
    public partial class ProgrammeInformation : ContentPage
    {
        HttpClient _client = new HttpClient();
        public ProgrammeInformation()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshProgrammes();
            }
            // base.OnAppearing is called only after the programmes are bound.
            base.OnAppearing();
        }

        /// <summary>
        /// The catalogue comes from the main campus, as on AdmissionsList, and shares its cache
        /// "gradprogrammelist_json"; the list is always shown from that cache.
        /// </summary>
        protected async Task RefreshProgrammes()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string url = MobileConfig.GetWebAddress("Main Campus") + "DataFinder.aspx?dataFormat=gradprogrammelist";
                    string response = await _client.GetStringAsync(url);
                    // Deserialized only as a check: a reply that is not a programme list throws,
                    // which skips the cache write.
                    new List<ProgrammeModel>(JsonConvert.DeserializeObject<List<ProgrammeModel>>(response));
                    Preferences.Set("gradprogrammelist_json", response);
                }
                catch (Exception ex)
                {
                    // Unlike ClaimingCentre, this page does not clear the cache here, so the
                    // previous catalogue stays on screen.
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }
            }
            else if (Preferences.Get("internet", "-") == "-")
            {
                await Navigation.PushPopupAsync(new pop_nointernet());
            }
            lv_programmes.ItemsSource = new List<ProgrammeModel>(JsonConvert.DeserializeObject<List<ProgrammeModel>>(Preferences.Get("gradprogrammelist_json", "[]")));
            // Also stops the pull-to-refresh spinner when the refresh came from
            // lv_programmes_Refreshing.
            lv_programmes.IsRefreshing = false;
        }

        private async void lv_programmes_Refreshing(object sender, EventArgs e)
        {
            await RefreshProgrammes();
        }

        private async void lv_programmes_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var prog = (ProgrammeModel)e.Item;
            // The programme's name and requirements text are handed straight to AboutInfo; nothing
            // more is fetched.
            await Navigation.PushAsync(new AboutInfo(prog.prog_name, prog.requirements));
        }
    }
}
