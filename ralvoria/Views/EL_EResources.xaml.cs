/*
 * Shows a searchable list of e-resources fetched from the main campus staff API, and caches the
 * raw JSON in Preferences so the list can still be shown offline. Each time the page appears, it
 * refreshes under a loading dialog and then filters the cached JSON by the search box text into
 * the list view. Tapping an item asks for confirmation before opening its URL in the browser.
 */
using ralvoria.Libraries;
using ralvoria.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_EResources : ContentPage
    {
        HttpClient _client = new HttpClient();

        public EL_EResources()
        {
            InitializeComponent();
        }

        protected async Task RefreshEResources()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {

                try
                {
                    string URL = MobileConfig.GetWebAddress("Main Campus") + string.Format("staff_api.aspx?data=EResources");

                    // Storing the response before displaying it means DisplayEResources reads only
                    // from Preferences, both online and offline.
                    Preferences.Set("eresources_json", await _client.GetStringAsync(URL));

                    DisplayEResources();
                }
                catch (Exception)
                {
                    await DisplayAlert("Warning", "Error Occurred", "OK");
                }

            }
            else
            {
                await DisplayAlert("Warning", "No Internet Connection. Saved Data will be used", "OK");
                DisplayEResources();
            }


        }

        protected async override void OnAppearing()
        {
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                // Awaiting inside the using block keeps the loading dialog open until the fetch
                // and the list binding have finished.
                await RefreshEResources();
            }
            base.OnAppearing();
        }

        public void DisplayEResources()
        {
            if (txtSearch.Text != null)
            {
                // The "[]" default gives an empty list when nothing has been cached yet.
                List<EL_EResourceModel> list = new List<EL_EResourceModel>(JsonConvert.DeserializeObject<List<EL_EResourceModel>>(Preferences.Get("eresources_json", "[]")));

                // The match ignores case and checks both the name and the summary, so "jstor"
                // matches a name of "JSTOR Archive". An empty search string matches every item,
                // because Contains("") is true.
                list = list.Where(c => c.resource_name.ToUpper().Contains(txtSearch.Text.ToUpper()) || c.resource_summary.ToUpper().Contains(txtSearch.Text.ToUpper())).ToList();

                lv_eresources.ItemsSource = list;

            }
            else
            {
                List<EL_EResourceModel> list = new List<EL_EResourceModel>(JsonConvert.DeserializeObject<List<EL_EResourceModel>>(Preferences.Get("eresources_json", "[]")));
                lv_eresources.ItemsSource = list;
            }
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            DisplayEResources();
        }

        private async void lv_eresources_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var alertConfirm = await DisplayAlert("E-Resources", "View Website?", "Yes", "No");
            if (alertConfirm)
            {
                // resource_url must hold an absolute URI, because this Uri constructor throws on a
                // relative string.
                Uri uri = new Uri(((EL_EResourceModel)e.Item).resource_url);
                await OpenBrowserAsync(uri);
            }
        }

        public async Task OpenBrowserAsync(Uri uri)
        {
            await Launcher.OpenAsync(uri);
        }
    }
}
