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
    public partial class StudentResults : ContentPage
    {
        HttpClient _client = new HttpClient();
        string _campus;
        public StudentResults(string campus)
        {
            InitializeComponent();
            _campus = campus;
        }

        protected override async void OnAppearing()
        {
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshResults();
            }
            base.OnAppearing();
        }

        /// <summary>
        /// A good reply is cached in "studentresults_json"; the list is always shown from that cache, so offline
        /// the last results are shown.
        /// </summary>
        protected async Task RefreshResults()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string url = MobileConfig.GetWebAddress(_campus) + "DataFinder.aspx?dataFormat=studentresults&regno=" + Preferences.Get("userno", "-");
                    string response = await _client.GetStringAsync(url);
                    new List<ResultStringModel>(JsonConvert.DeserializeObject<List<ResultStringModel>>(response));
                    Preferences.Set("studentresults_json", response);
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }
            }
            else if (Preferences.Get("internet", "-") == "-")
            {
                await Navigation.PushPopupAsync(new pop_nointernet());
            }
            lv_results.ItemsSource = new List<ResultStringModel>(JsonConvert.DeserializeObject<List<ResultStringModel>>(Preferences.Get("studentresults_json", "[]")));
            lv_results.IsRefreshing = false;
        }

        private async void lv_results_Refreshing(object sender, EventArgs e)
        {
            await RefreshResults();
        }
    }
}
