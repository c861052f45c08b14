/*
 * Shows and posts messages for one class chat, selected by the cid preference. RefreshChats
 * fetches the chat list from the campus server as JSON and caches the raw text under the
 * classchats preference. GetChats then deserializes that cache into the list view and scrolls to
 * the last message. AddChat sends the typed post as query-string parameters and, on a Success
 * reply, clears the box and refreshes. Emoji insertion passes through the curr_emoji preference,
 * which is read and cleared each time the page appears.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ralvoria.Libraries;
using ralvoria.Model;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_ClassChat : ContentPage
    {
        /// <summary>
        /// One client is shared by both the refresh and the post requests for the lifetime of the
        /// page.
        /// </summary>
        private HttpClient _client = new HttpClient();
        public EL_ClassChat()
        {
            InitializeComponent();
            lbl_headerText.Text = Preferences.Get("course_name", "-")+" :: "+Preferences.Get("course_id", "-")+" :: "+Preferences.Get("prog_name", "-");
        }

        private void GetChats()
        {
            List<ChatMessage> messages;
            // With no cached value the default "[]" yields an empty list, so the view is cleared
            // rather than left unset.
            string json = Preferences.Get("classchats", "[]");
            messages = new List<ChatMessage>(JsonConvert.DeserializeObject<List<ChatMessage>>(json));

            lv_chat.ItemsSource = messages;
            // Takes the last message so the view opens at the newest entry; on an empty list this
            // is null.
            var item = lv_chat.ItemsSource.Cast<object>().LastOrDefault();

            lv_chat.ScrollTo(item, ScrollToPosition.End, true);
        }

        protected override async void OnAppearing()
        {
            // Appends any emoji left in curr_emoji to the draft, then clears the key so it is
            // added only once.
            txtPost.Text = txtPost.Text + Preferences.Get("curr_emoji", "");
            Preferences.Set("curr_emoji", "");
            await RefreshChats();
            base.OnAppearing();
        }

        protected async Task RefreshChats()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {

                    var server = MobileConfig.GetWebAddress(Preferences.Get("campus", "-"));
                    String url = string.Format("chat_api.aspx?classchat=Y&cid={0}", Preferences.Get("cid", "0"));
                    url = server + url;
                    // The cache is written before GetChats runs, because GetChats reads only from
                    // the preference and not from the response.
                    Preferences.Set("classchats", await _client.GetStringAsync(url));
                    GetChats();
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                    // After a failed request the list is emptied rather than left showing earlier
                    // messages.
                    lv_chat.ItemsSource = null;
                }

            }
            else
            {
                // The popup appears only while the internet key is absent or still equals "-".
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
        }
        protected async Task AddChat()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    var server = MobileConfig.GetWebAddress(Preferences.Get("campus", "-"));
                    // The placeholders are filled out of order: {3} is the escaped post text and
                    // {4} is the role.
                    String url = string.Format("chat_api.aspx?newchat=Y&username={0}&regno={1}&cid={2}&status={4}&chattext={3}", Preferences.Get("userno", "-"), Preferences.Get("cid", "0"), Preferences.Get("cid", "0"), Uri.EscapeDataString(txtPost.Text ?? ""), Preferences.Get("role", "-"));
                    url = server + url;
                    var ans = await _client.GetStringAsync(url);
                    Preferences.Set("classchats", ans);

                    // Only the exact reply Success counts as posted; any other text is shown to
                    // the user as the error.
                    if (ans == "Success")
                    {
                        txtPost.Text = "";
                        await RefreshChats();
                    }
                    else
                    {
                        await DisplayAlert("Chat Error!", "Error! [" + ans + "]", "OK");
                    }
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                    lv_chat.ItemsSource = null;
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
        void lv_chat_ItemTapped(object sender, ItemTappedEventArgs e)
        {

        }

        private async void lv_chat_Refreshing(object sender, EventArgs e)
        {
            await RefreshChats();
            // Clears the pull-to-refresh spinner once RefreshChats returns, whether or not the
            // request succeeded.
            lv_chat.IsRefreshing = false;
        }

        private async void cmdPost_Clicked(object sender, EventArgs e)
        {
            await AddChat();
        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

        }

        private async void cmdEmoji_Tapped(object sender, EventArgs e)
        {
            // Clears any earlier emoji before opening the picker, so OnAppearing appends only a
            // choice made during this visit.
            Preferences.Set("curr_emoji", "");
            await Navigation.PushAsync(new EmojiPopup());
        }

        private void txtPost_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
