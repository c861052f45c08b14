/*
 * Shows a searchable list of digital library resources fetched from a campus web API and opens a
 * chosen item's address in the browser. The search text and library name are read from
 * Preferences, and both feed the request URL. RefreshEResources writes the raw JSON response into
 * Preferences under "digitallib_json", then DisplayEResources reads that cached value to fill the
 * list. When there is no internet, the last cached JSON is shown instead. The page-appearing,
 * picker-change, pull-to-refresh, search-prompt and focus handlers all end in RefreshEResources,
 * wrapped in a loading dialog.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using ralvoria.Libraries;
using ralvoria.Model;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_DigitalLibrary : ContentPage
    {
        HttpClient _client = new HttpClient();
        
        public EL_DigitalLibrary()
        {
            InitializeComponent();
            String search_txt = Preferences.Get("search_text", "");
            if (search_txt == "")
            {
                search_txt = "";
            }
            else
            {
                search_txt = "SEARCH TERM: " + search_txt;
            }
            // Library name fills {1} and the upper-cased search line fills {0}, so search "math"
            // with no library gives "DIGITAL LIBRARY RESOURCES\nLIBRARY:ALL\nSEARCH TERM: MATH".
            // The library name itself is not upper-cased.
            lbl_header.Text = String.Format("DIGITAL LIBRARY RESOURCES\nLIBRARY:{1}\n{0}", search_txt.ToUpper(), Preferences.Get("lib_name", "ALL"));
        }

       

        protected async Task RefreshEResources()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // Both query values are escaped so spaces or ampersands in a search term
                    // cannot break the query string; a missing search text is sent as an empty
                    // txt.
                    string url = MobileConfig.GetWebAddress("Kampala Campus") + "digitallib_api.aspx?data=BookSearch&txt=" + Uri.EscapeDataString(Preferences.Get("search_text", "")) + "&libname=" + Uri.EscapeDataString(Preferences.Get("lib_name", "ALL"));
                    string jsonString = await _client.GetStringAsync(url);
                    // The response is cached before display, so DisplayEResources and the offline
                    // branch below both read the same stored JSON.
                    Preferences.Set("digitallib_json", jsonString);
                    DisplayEResources();
                    // "-" is the default for an absent key, so the alert appears only when a
                    // non-empty search term is stored.
                    if(Preferences.Get("search_text", "-") != "-" && Preferences.Get("search_text", "-") != "")
                    {
                        UserDialogs.Instance.Alert("Showing Results for \"" + Preferences.Get("search_text", "-") + "\"", "SEARCH INFO", "OK");
                    }
                   
                    
                }
                catch (Exception ex)
                {
                    // On failure the list is left as it was; the cache is not redisplayed here.
                    await DisplayAlert("Warning", "Error Occurred" + ex.Message, "OK");
                }
            }
            else
            {
                await DisplayAlert("Warning", "No Internet Connection. Saved Data will be used", "OK");
                DisplayEResources();
            }
        }
        protected override async void OnAppearing()
        {
            
            
            cmdSearch.Focus();
            // Disposing the dialog at the end of the using block keeps it visible for the whole
            // awaited fetch.
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshEResources();
            }
            base.OnAppearing();
        }

        public void DisplayEResources()
        {

            try
            {
                // With no cache yet, the "[]" default gives an empty list and the blank panel.
                // Stored JSON of "null" deserializes to null, which the List constructor rejects,
                // and that lands in the catch.
                List<DigitalLibraryResourceModel> resources = new List<DigitalLibraryResourceModel>(JsonConvert.DeserializeObject<List<DigitalLibraryResourceModel>>(Preferences.Get("digitallib_json", "[]")));

                lv_digitallib.ItemsSource = resources;

                if (resources.Count == 0)
                {
                    panel_blank.IsVisible = true;
                }
                else
                {
                    panel_blank.IsVisible = false;
                }
            }
            catch (Exception)
            {
                // Any deserialization failure clears the list and shows the blank panel rather
                // than surfacing an error.
                lv_digitallib.ItemsSource = null;
                panel_blank.IsVisible = true;
            }

            
        }

        private async void lv_digitallib_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            

            if (await DisplayAlert("Digital Library", "View Content?", "Yes", "No"))
            {
                var item = (DigitalLibraryResourceModel)e.Item;
                // "-" is the marker for an item with no content address.
                if (item.DigitalAddress != "-")
                {
                    Uri uri = new Uri(item.DigitalAddress);
                    await OpenBrowserAsync(uri);
                }
                else
                {
                    UserDialogs.Instance.Alert("Sorry! No Content Available");
                }
            }
        }

        public async Task OpenBrowserAsync(Uri uri)
        {
            await Xamarin.Essentials.Launcher.OpenAsync(uri);   
        }

        private async void txt_category_SelectedIndexChanged(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshEResources();
            }
        }

        private async void lv_digitallib_Refreshing(object sender, EventArgs e)
        {
            // Clears the stored search so the refresh below runs without a search term.
            Preferences.Set("search_text", null);
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshEResources();
            }
            // Ends the pull-to-refresh spinner only after the fetch finishes.
            lv_digitallib.IsRefreshing = false;
        }

        private async void cmdAdvancedSearch_Clicked(object sender, EventArgs e)
        {
             string result = await this.DisplayPromptAsync("LIBRARY SEARCH", "Enter Search Text", "Search", "Close", null, -1, null, "");

            // The prompt returns null when Close is pressed. An empty Search submission stores ""
            // and fetches unfiltered results without the search alert.
            if (result != null)
            {
                Preferences.Set("search_text", result);
                using (UserDialogs.Instance.Loading("Loading..."))
                {
                    await RefreshEResources();
                }
            }
            else
            {
                Preferences.Set("search_text", null);
            }
           
            
        }

        private async void cmdSearch_Focused(object sender, FocusEventArgs e)
        {
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshEResources();
            }
        }
    }
}
