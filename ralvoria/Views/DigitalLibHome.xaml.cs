/*
 * Builds a library home page with three FlowListView grids: a two-column start menu for searching
 * and requesting e-books, a three-column strip of counts, and a one-column list of libraries. The
 * library list is read from JSON cached in Preferences under "lib_list_data". The constructor
 * draws whatever is cached, and OnAppearing fetches a fresh copy when online and redraws it. Taps
 * pass state to EL_DigitalLibrary through the Preferences keys "lib_name" and "search_text", which
 * are set before that page is pushed. The e-book request is sent as query-string parameters to a
 * web service.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Acr.UserDialogs;
using DLToolkit.Forms.Controls;
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DigitalLibHome : ContentPage
    {
        public DigitalLibHome()
        {
            InitializeComponent();

            List<MenuItemModel> menuItemListdata = new List<MenuItemModel>
            {
                new MenuItemModel("ic_sent.png", "Search Library", "-"),
                new MenuItemModel("ic_sent.png", "Request E-Book", "-"),
            };

            lv_startmenu.FlowItemsSource = menuItemListdata;
            lv_startmenu.FlowUseAbsoluteLayoutInternally = true;
            lv_startmenu.FlowColumnCount = 2;
            lv_startmenu.FlowRowBackgroundColor = Color.Transparent;
            lv_startmenu.FlowColumnExpand = FlowColumnExpand.Proportional;

            RefreshScreen();

            // Draws from the cache before any fetch, so a first run with no cached key shows an
            // empty list until OnAppearing fills it.
            DisplayLibraries();
            lv_iconlist.HeightRequest = 400;

            // Clears a search text left from an earlier search.
            Preferences.Set("search_text", null);
        }

        private async void lv_iconlist_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            MenuItemModel item_select = (MenuItemModel)e.Item;
            item_select.menu_label.Contains("Payments");
        }

      
        protected override async void OnAppearing()
        {
            // Cleared on every appearance, including a return from a search, so a later library
            // tap is pushed with no search text set.
            Preferences.Set("search_text", null);
            await RefreshLibraries();

            base.OnAppearing();
        }

        /// <summary>
        /// One client is shared by the library fetch and the e-book request.
        /// </summary>
        private HttpClient _client = new HttpClient();

        /// <summary>
        /// The raw response is written to Preferences before DisplayLibraries parses it, so the
        /// next constructor run can show it. On any failure an alert is shown and the list's
        /// ItemsSource is cleared. Offline, the no-internet popup opens only while the "internet"
        /// preference is unset.
        /// </summary>
        protected async System.Threading.Tasks.Task RefreshLibraries()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // The campus is fixed here, while the e-book request reads it from the
                    // "campus" preference.
                    string webservice_path = MobileConfig.GetWebAddress("Kampala Campus");
                    string url = string.Format(webservice_path + "digitallib_api.aspx?data=Libraries");
                    var response_data = await _client.GetStringAsync(url);

                    Preferences.Set("lib_list_data", response_data);

                    DisplayLibraries();
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                    dashBoardList.ItemsSource = null;
                }
            }
            else
            {
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
        }

        private void DisplayLibraries()
        {
            try
            {
                // A missing key falls back to "[]" and gives an empty list. Malformed JSON throws,
                // the empty catch swallows it, and the previously set items stay on screen.
                var libraries = new List<DigitalLibModel>(JsonConvert.DeserializeObject<List<DigitalLibModel>>(Preferences.Get("lib_list_data", "[]")));

                dashBoardList.FlowItemsSource = libraries;
                dashBoardList.FlowUseAbsoluteLayoutInternally = true;
                dashBoardList.FlowColumnCount = 1;
                dashBoardList.FlowRowBackgroundColor = Color.Transparent;
                dashBoardList.FlowColumnExpand = FlowColumnExpand.Proportional;
            }
            catch (Exception) { }
        }

        private async void lv_startmenu_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            MenuItemModel item_select = (MenuItemModel)e.Item;
            if (item_select.menu_label.Contains("Search"))
            {
                // Close returns null. Pressing Search with nothing typed returns an empty string,
                // which still takes the search path.
                string search_text = await DisplayPromptAsync("LIBRARY SEARCH", "Enter Search Text", "Search", "Close");
                if(search_text!=null)
                {
                    Preferences.Set("search_text", search_text);

                    // The loading dialog is disposed when the block ends, which is after PushAsync
                    // completes.
                    using (UserDialogs.Instance.Loading("Loading...", null, null, true, null))
                    {
                        // Unlike a library tap, which stores the tapped item's main_category, a
                        // search stores "ALL".
                        Preferences.Set("lib_name", "ALL");
                        await Navigation.PushAsync(new EL_DigitalLibrary());
                    }
                }
                else
                {
                    Preferences.Set("search_text", null);
                }
            }
            else if (item_select.menu_label.Contains("Request"))
            {
                string book_title = await DisplayPromptAsync("E-BOOK REQUEST", "Enter E-book Title eg Databases", "Request", "Close");
                if (book_title != null)
                {
                    using (UserDialogs.Instance.Loading("Sending Request...", null, null, true, null))
                    {
                        try
                        {
                            string text_msg = string.Format("Assalaam alaikum. Please find and upload for us an E-book titled: {0} into the Digital Library", book_title);
                            string email_to = "library.requests@mail.example";
                            string subject = "Request for E-Book";

                            string webservice_path = MobileConfig.GetWebAddress(Preferences.Get("campus", "-"));
                            // Each value is escaped with EscapeDataString so spaces or an
                            // ampersand in a title cannot split the query string.
                            string url = string.Format(webservice_path + "DataFinder.aspx?dataFormat=send_email&message={0}&receipient={1}&subject={2}", Uri.EscapeDataString(text_msg), Uri.EscapeDataString(email_to), Uri.EscapeDataString(subject));

                            var response_data = await _client.GetStringAsync(url);

                            // The server's reply text is shown to the user as it was returned.
                            UserDialogs.Instance.Alert(response_data);
                        }
                        catch (Exception ex)
                        {
                            UserDialogs.Instance.Alert("Error! " + ex.Message);
                            dashBoardList.ItemsSource = null;
                        }
                    }
                }            
            }
        }

        private void RefreshScreen()
        {
            try
            {
                string dummy_data = "[{\"Libraries\":\"3\",\"Members\":\"10,000\",\"Resources\":\"100,000+\"}]";
                // The counts are written to Preferences and then read back, so the strip always
                // shows these three values.
                Preferences.Set("lib_dash_data", dummy_data);

                var list_info = new List<Dashboard_Model>(JsonConvert.DeserializeObject<List<Dashboard_Model>>(Preferences.Get("lib_dash_data", "[]")));

                // Each row replaces the grid's source, so if several rows were present only the
                // last would be shown; this JSON has one.
                foreach (Dashboard_Model item in list_info)
                {
                    List<MenuItemModel> menuItemListdata = new List<MenuItemModel>
                    {
                        new MenuItemModel("ic_lib_libs.png", "Libraries", item.Libraries),
                        new MenuItemModel("ic_lib_users.png", "Users", item.Members),
                        new MenuItemModel("ic_lib_books.png", "E-Books", item.Resources),
                    };

                    lv_iconlist.FlowItemsSource = menuItemListdata;
                }

                lv_iconlist.FlowUseAbsoluteLayoutInternally = true;
                lv_iconlist.FlowColumnCount = 3;
                lv_iconlist.FlowRowBackgroundColor = Color.Transparent;
                lv_iconlist.FlowColumnExpand = FlowColumnExpand.Proportional;
            }
            catch (Exception) { }

        }
        private async void dashBoardList_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            DigitalLibModel item_select = (DigitalLibModel)e.Item;
            // The tapped library's main_category becomes "lib_name" for the page pushed next.
            Preferences.Set("lib_name", item_select.main_category);
            
            await Navigation.PushAsync(new EL_DigitalLibrary());
        }
    }
}
