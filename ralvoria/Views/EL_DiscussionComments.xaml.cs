/*
 * Shows the comments of one discussion topic and lets the user post a new one. On appearing, on
 * pull-to-refresh and on posting, RefreshChats sends a GET to the campus web address, stores the
 * raw JSON reply in Preferences under class_discussions, and then GetChats deserializes that
 * stored string into the list view. The topic text, discussion id and user details are all read
 * from Preferences.
 */
using Acr.UserDialogs;
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_DiscussionComments : ContentPage
    {
        /// <summary>
        /// One client is shared by every request this page makes.
        /// </summary>
        readonly HttpClient _client = new HttpClient();
        public EL_DiscussionComments()
        {
            InitializeComponent();
            EL_Headers head = new EL_Headers();
            // A null header shows as empty text.
            lbl_headerText.Text = head.class_header ?? "";
            lbl_QnText.Text = "Topic: " + Preferences.Get("ds_text", "-");
        }
        void GetChats()
        {
            // Reads the list back from Preferences rather than from the reply, and an unset key
            // falls back to "[]", which gives an empty list.
            List<EL_DiscussionCommentModel> result;
            result = new List<EL_DiscussionCommentModel>(
            JsonConvert.DeserializeObject<List<EL_DiscussionCommentModel>>(Preferences.Get("class_discussions", "[]")));
            lv_chat.ItemsSource = result;
        }
        protected async override void OnAppearing()
        {
            // Appends any emoji picked on another page to the draft, then clears the key so the
            // same emoji is not added again on the next appearance.
            txtPost.Text = txtPost.Text + Preferences.Get("curr_emoji", "");
            Preferences.Set("curr_emoji", "");
            using (UserDialogs.Instance.Loading("Loading...")) { await RefreshChats(); }
            base.OnAppearing();
        }
        protected async System.Threading.Tasks.Task<bool> RefreshChats(string comments = "")
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // A comment to post is sent as the comments parameter of this same GET (empty on a
                    // plain refresh, so a typed draft is not posted), and the reply is the comment list.
                    var myurl = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) +
                        string.Format("staff_api.aspx?data=DiscussionComments&id={0}&comments={1}&postedby={2}&username={3}&role={4}"
                        , Preferences.Get("dsid", "0")
                        , Uri.EscapeDataString(comments ?? "")
                        , Preferences.Get("username", "-")
                        , Preferences.Get("userno", "0")
                        , Preferences.Get("role", "Student"));
                    // The reply must be stored before GetChats runs, since GetChats reads only
                    // this key.
                    Preferences.Set("class_discussions", await _client.GetStringAsync(myurl));

                    GetChats();
                    return true;
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                    // A failed request empties the list instead of leaving stale comments.
                    lv_chat.ItemsSource = null;
                }

            }
            else
            {
                // The popup appears only while the internet preference is unset, and the method
                // still returns false.
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
            return false;
        }
        protected async System.Threading.Tasks.Task AddChat()
        {
            bool posted;
            using (UserDialogs.Instance.Loading("Loading...")) { posted = await RefreshChats(txtPost.Text); }
            // Cleared only once the request went through, so a failed post keeps the text to send again.
            if (posted) txtPost.Text = "";

            // After a failed load ItemsSource is null, so lastItem is null and no scroll happens.
            object lastItem = lv_chat.ItemsSource?.Cast<object>().LastOrDefault();
            //ScrollToPosition: Start=0, Center=1,End=2, MakeVisible=3.
            if (lastItem != null)
                lv_chat.ScrollTo(lastItem, ScrollToPosition.MakeVisible, true);
        }

        private void lv_chat_ItemTapped(object sender, ItemTappedEventArgs e)
        {

        }

        private async void lv_chat_Refreshing(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Loading...")) { await RefreshChats(); }
            // Cleared after the await so the refresh indicator stays up for the whole load.
            lv_chat.IsRefreshing = false;
        }

        private async void cmdPost_Clicked(object sender, EventArgs e)
        {
            await AddChat();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

        }

        private void cmdClose_Clicked(object sender, EventArgs e)
        {
            // The returned task is not awaited.
            Navigation.PopAsync();
        }
    }
}
