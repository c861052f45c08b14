/*
 * Loads the signed-in user's chat list from the campus web API and shows it in a flow list view.
 * RefreshMyChats fetches JSON into the "mychats_json" preference, then RefreshData deserializes
 * that cached text into the list. Appearing, pull-to-refresh and a status change all run the same
 * refresh. Tapping a chat stores its class id and opens the individual chat page.
 */
using DLToolkit.Forms.Controls;
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_MyChatList : ContentPage
    {
        /// <summary>
        /// One client instance is reused for every refresh of this page.
        /// </summary>
        HttpClient _client = new HttpClient();
        public EL_MyChatList()
        {
            InitializeComponent();
        }
        private async void lv_studentlist_Refreshing(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Loading...")) { await RefreshMyChats(); }
            // Reset after the loading dialog closes, otherwise the pull-to-refresh spinner keeps
            // showing.
            lv_studentlist.IsRefreshing = false;
        }


        protected async System.Threading.Tasks.Task RefreshMyChats()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // The base address comes from the stored campus and the query from the stored
                    // user number; either falls back to "-" when unset.
                    string searchAddress = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + String.Format("chat_api.aspx?Mychats=Y&username={0}", (Preferences.Get("userno", "-")));

                    string content = await _client.GetStringAsync(searchAddress);


                    // Caching the raw response lets RefreshData still show the last good list when
                    // a later fetch throws.
                    Preferences.Set("mychats_json", content);
                }
                catch (Exception ex)
                {

                }
                // Runs whether or not the fetch succeeded.
                RefreshData(null);
            }
            else if (Preferences.Get("internet", "-") == "-")
            {
                // The popup appears only while the "internet" preference is unset.
                await Navigation.PushPopupAsync(new pop_nointernet());
            }
        }


        private void RefreshData(string searchText)
        {
            try
            {
                UserDialogs.Instance.Toast("Showing ALL Chats");
                List<MyChatModel> myChatmodels = new List<MyChatModel>();
                // With nothing cached the "[]" default yields an empty list; malformed JSON falls
                // to the catch and clears the view.
                myChatmodels = new List<MyChatModel>(JsonConvert.DeserializeObject<List<MyChatModel>>(Preferences.Get("mychats_json", "[]")));

                lv_studentlist.FlowItemsSource = myChatmodels;
            }
            catch (Exception ex)
            {
                lv_studentlist.FlowItemsSource = null;
            }
        }

        protected override async void OnAppearing()
        {
            using (UserDialogs.Instance.Loading("Loading...")) { await RefreshMyChats(); }
            base.OnAppearing();
        }
        private async void lv_studentlist_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            MyChatModel tappedChat = (MyChatModel)e.Item;
            // The class id travels through Preferences as a string, while the student number and
            // name go to the constructor.
            Preferences.Set("cid", tappedChat.class_id.ToString());
            await Navigation.PushAsync(new EL_IndividualChat(tappedChat.stud_reg_no,tappedChat.stud_name));
        }

        private async void txt_status_SelectedIndexChanged(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Loading...")) { await RefreshMyChats(); }
        }
    }
}
