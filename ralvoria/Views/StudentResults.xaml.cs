/*
 * Shows a list of the signed-in student's result lines for one campus. OnAppearing and
 * pull-to-refresh both call RefreshResults, which downloads from the campus DataFinder page when
 * online, stores the raw JSON in Preferences, then binds the list from the stored JSON. Subclasses
 * pass another dataFormat and override Parse for its row type.
 */
using System;
using System.Collections;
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
        string _campus, _dataFormat;
        public StudentResults(string campus) : this(campus, "studentresults", "Results", "MY RESULTS")
        {
        }

        /// <summary>
        /// The same page for another list of result lines (dataFormat) of the signed-in student.
        /// </summary>
        protected StudentResults(string campus, string dataFormat, string title, string header)
        {
            InitializeComponent();
            _campus = campus;
            _dataFormat = dataFormat;
            Title = title;
            lbl_header.Text = header;
        }

        protected virtual IEnumerable Parse(string json) => new List<ResultStringModel>(JsonConvert.DeserializeObject<List<ResultStringModel>>(json));

        protected override async void OnAppearing()
        {
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                // The loading dialog is disposed, and so hidden, once the refresh ends.
                await RefreshResults();
            }
            base.OnAppearing();
        }

        /// <summary>
        /// A good reply is cached in "{dataFormat}_json"; the list is always shown from that cache, so offline
        /// the last results are shown.
        /// </summary>
        protected async Task RefreshResults()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // Example: dataFormat studentresults and userno 123 give {web
                    // address}DataFinder.aspx?dataFormat=studentresults&regno=123; with no stored
                    // userno the regno is "-".
                    string url = MobileConfig.GetWebAddress(_campus) + "DataFinder.aspx?dataFormat=" + _dataFormat + "&regno=" + Preferences.Get("userno", "-");
                    string response = await _client.GetStringAsync(url);
                    // The reply is parsed before it is cached, so a reply that is not valid JSON
                    // lands in the catch and leaves the previous cache in place.
                    Parse(response);
                    Preferences.Set(_dataFormat + "_json", response);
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
            // With nothing cached, "[]" gives an empty list.
            lv_results.ItemsSource = Parse(Preferences.Get(_dataFormat + "_json", "[]"));
            // Reached after a good reply, a caught error or being offline, so the pull-to-refresh
            // spinner stops.
            lv_results.IsRefreshing = false;
        }

        private async void lv_results_Refreshing(object sender, EventArgs e)
        {
            await RefreshResults();
        }
    }
}
