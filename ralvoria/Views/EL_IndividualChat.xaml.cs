/*
 * Shows a chat with one partner and posts new messages to it through a campus web API.
 * RefreshChats fetches the conversation as JSON and stores the raw text under the "mychats"
 * preference. GetChats then reads that preference back, binds the list and scrolls to the last
 * message. AddChat posts the entry text as a query parameter; on a "Success" reply it clears the
 * entry and reloads. Emoji picking goes through the "curr_emoji" preference, which OnAppearing
 * appends to the entry and then empties.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using ralvoria.Model;
using ralvoria.Libraries;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Extensions;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;

namespace ralvoria.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_IndividualChat : ContentPage
    {
        private string partner_id = "-";
        private string partner_name = "-";
        /// <summary>
        /// One client per page instance, reused by both the fetch and the post requests.
        /// </summary>
        private HttpClient _client = new HttpClient();

        public EL_IndividualChat(string partnerid, string partnername)
        {
            InitializeComponent();
            partner_id = partnerid;
            partner_name = partnername;
            EL_Headers subheaders = new EL_Headers();
            lbl_partner_details.Text =  partnerid + " :: " + partnername.ToUpper();
        }

        private void GetChats()
        {
            // Defaults to an empty JSON array, so with nothing stored the list binds empty and the
            // last item found is null.
            string end_res = Preferences.Get("mychats", "[]");
            var chats = JsonConvert.DeserializeObject<List<ChatMessage>>(end_res);
            List<ChatMessage> mychat = new List<ChatMessage>();
            mychat = chats.ToList<ChatMessage>();
            lv_chat.ItemsSource = mychat;
            var item = lv_chat.ItemsSource.Cast<object>().LastOrDefault();
            lv_chat.ScrollTo(item, ScrollToPosition.End, true);
        }

        protected async override void OnAppearing()
        {
            // Whatever is stored under "curr_emoji" is appended when the page reappears. It is
            // then cleared so the same text is not appended again on the next appearance.
            txtPost.Text = txtPost.Text + Preferences.Get("curr_emoji", "");
            Preferences.Set("curr_emoji", "");
           
            // The loading dialog is disposed when the block ends, after RefreshChats has finished.
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshChats();
            }

            base.OnAppearing();
        }
        protected async Task RefreshChats()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // The partner id is sent as regno. With unset preferences and partner "42",
                    // the query part is "chat_api.aspx?username=-&regno=42&cid=0".
                    string Api_Str = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + String.Format("chat_api.aspx?username={0}&regno={1}&cid={2}",Preferences.Get("userno", "-"), partner_id, Preferences.Get("cid", "0"));
                    Preferences.Set("mychats", await _client.GetStringAsync(Api_Str));
                   
                    GetChats();
                }
                catch (Exception e)
                {
                    // Any failure in the fetch or in GetChats' parsing lands here and empties the
                    // list.
                    UserDialogs.Instance.Alert("No prior chats found.");
                    lv_chat.ItemsSource = null;
                }


            }
            else
            {
                // The popup is shown only while the "internet" preference is unset, since its
                // default is "-".
                if (Preferences.Get("internet", "-") == "-") { await Navigation.PushPopupAsync(new pop_nointernet()); }
            }
        }
        protected async Task AddChat()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // Placeholders are out of order: {3} is the escaped message text and {4} is
                    // the role, sent as status.
                    string Api_Str = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + String.Format("chat_api.aspx?newchat=Y&username={0}&regno={1}&cid={2}&status={4}&chattext={3}"
                        , Preferences.Get("userno", "-"), partner_id, Preferences.Get("cid", "0"), Uri.EscapeDataString(txtPost.Text ?? ""), Preferences.Get("role", "-"));
                    String app_response = await _client.GetStringAsync(Api_Str);
                        Preferences.Set("mychats", app_response);
                    if (app_response.ToString() == "Success")
                    {
                        txtPost.Text = "";
                        await RefreshChats();

                    }
                    else
                    {
                        await DisplayAlert("Chat Error!", "Error! [" + app_response + "]", "OK");
                    }
                }
                catch (Exception e)
                {
                    UserDialogs.Instance.Alert("Error! " + e.Message);
                    lv_chat.ItemsSource = null;
                }


            }
            else
            {
                if (Preferences.Get("internet", "-") == "-") { await Navigation.PushPopupAsync(new pop_nointernet()); }
            }
        }

        void lv_chat_ItemTapped(object sender, ItemTappedEventArgs e)
        {

        }

        async void lv_chat_Refreshing(object sender, EventArgs e)
        {
            await RefreshChats();
            // Runs after the reload is awaited, so the pull-to-refresh indicator stops once
            // loading is done.
            lv_chat.IsRefreshing = false;
        }

        async void cmdPost_Clicked(System.Object sender, System.EventArgs e)
        {
            await AddChat();
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {

        }

        async void cmdEmoji_Tapped(System.Object sender, System.EventArgs e)
        {
            // Cleared before navigating, so a stale value is not appended if the user returns
            // without choosing.
            Preferences.Set("curr_emoji", "");
            await Navigation.PushAsync(new EmojiPopup());

        }

        void txtPost_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {

        }
    }
}
