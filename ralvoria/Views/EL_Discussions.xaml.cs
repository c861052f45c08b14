/*
 * Lists the discussion topics of the class whose id is kept in preferences, fetched from the
 * campus staff API. A fetch stores the raw JSON in the "discussion_json" preference, and
 * RefreshData rebuilds the list only from that stored string, so the fetch must finish first.
 * Search, pull-to-refresh and page appearance all redraw from the same string. Tapping a topic
 * offers actions by role, handing the topic id and text to the next page through the "dsid" and
 * "ds_text" preferences.
 */
using System;
using System.Net.Http;

using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using Rg.Plugins.Popup.Extensions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Acr.UserDialogs;
using System.Threading.Tasks;
using ralvoria.Libraries;
using ralvoria.Model;

namespace ralvoria.Views
{
    public partial class EL_Discussions : ContentPage
    {
      
        /// <summary>
        /// One client instance serves both the topic fetch and the delete request for the page's
        /// lifetime.
        /// </summary>
        HttpClient _client = new HttpClient();
        public EL_Discussions()
        {
            InitializeComponent();
            EL_Headers header_ = new EL_Headers();
            lbl_headerText.Text = header_.class_header??"";

            // The role must equal "Student" exactly; a missing role reads as "-", so the add
            // button stays visible.
            if (Preferences.Get("role", "-") == "Student")
            {

                cmdAddNew.IsVisible = false;
            }
        }
        private async void lv_discussions_Refreshing(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Loading..."))
            {


                await RefreshDiscussionTopics();
            }
            // Stops the pull-to-refresh spinner only after the fetch and redraw have finished.
            lv_discussions.IsRefreshing = false;
        }
        protected async Task RefreshDiscussionTopics()
        {
            // Without internet access the stored JSON is left unchanged and the list is not
            // redrawn here; the popup appears only while the "internet" preference is unset.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {

                try
                {
                    // The class id falls back to "0" when none has been stored.
                    string url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + "staff_api.aspx?data=ClassDiscussions&cid=" + Preferences.Get("cid", "0");
                    Preferences.Set("discussion_json", await _client.GetStringAsync(url));



                }
                catch (Exception ex)
                {
                    // The cached topics may be another class's, so they are not shown as this class's.
                    await DisplayAlert("NORNETOR Mobile", "Error!" + ex.Message, "OK");
                    Preferences.Set("discussion_json", "[]");
                }
                RefreshData();
            }
            else
            {
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
        }

        private void RefreshData()
		{
            try
            {
                // A missing preference yields "[]" and an empty list; malformed JSON, or a literal
                // "null" that makes the List constructor throw, falls to the catch, which empties
                // the list.
                List<EL_DiscussionModel> rslt = new List<EL_DiscussionModel>(JsonConvert.DeserializeObject<List<EL_DiscussionModel>>(Preferences.Get("discussion_json", "[]")));
                lv_discussions.ItemsSource = rslt;
            }
            catch (Exception) {

                DisplayAlert("Display Error!", "Sorry. No Data Found", "OK");
                lv_discussions.ItemsSource = null;
            }
        
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Reloading from the stored JSON before filtering means each keystroke filters the
            // full set, so deleting characters widens the results again.
            RefreshData();
            // Keeps the topics that contain the search text, upper-cased on both sides.
            lv_discussions.ItemsSource = (lv_discussions.ItemsSource as List<EL_DiscussionModel>)?.Where(c => (c.topic ?? "").ToUpper().Contains((e.NewTextValue ?? "").ToUpper())).ToList();
        }
        /// <summary>
        /// Runs each time the page is shown, including on return from the editor or comments page,
        /// so changes made there are picked up.
        /// </summary>
        protected override async void OnAppearing()
        {
            using (UserDialogs.Instance.Loading("Loading..."))
            {

                await RefreshDiscussionTopics();
            }
            RefreshData();
        }
        private async void lv_discussions_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var Item = (EL_DiscussionModel)e.Item;
                string optioned = "";
                if (Preferences.Get("role", "-") == "Student")
                {
                    optioned = await DisplayActionSheet("Discussion Management", "Cancel", null, "View Discussion Posts");
                }
                else
                {
                     optioned = await DisplayActionSheet("Discussion Management", "Cancel", null, "Delete Topic", "Edit Topic", "View Discussion Posts");
                }
               
                // Choosing "Cancel" matches none of the branches, so nothing is done.
                if (optioned.ToString() == "Delete Topic")
                {
                    if (await DisplayAlert("Delete Topic?", "", "Yes", "No")==true)
                    {
                        using (UserDialogs.Instance.Loading("Deleting..."))
                        {

                            // The delete finishes before the refetch, so the redrawn list reflects
                            // the server after the removal.
                            await DeleteDiscussion(Item.id);
                            await RefreshDiscussionTopics();
                        }
                        RefreshData();
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("Deletion Called!");
                    }
                }
                else if (optioned.ToString() == "Edit Topic")
                {
                    // The tapped topic's text and id go to the next page through preferences
                    // rather than constructor arguments.
                    Preferences.Set("ds_text", Item.topic);
                    Preferences.Set("dsid", Item.id.ToString());
                    await Navigation.PushAsync(new EL_DiscussionEditor());
                }else if (optioned.ToString() == "View Discussion Posts")
                {
                    Preferences.Set("dsid", Item.id.ToString());
                    Preferences.Set("ds_text", Item.topic );
                    await Navigation.PushAsync(new EL_DiscussionComments());
                }

            }
            catch (Exception) { }
         
        }
        private async Task DeleteDiscussion(int id)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + "staff_api.aspx?data=DeleteDiscussion&id=" + id;
                    // Whatever text the server returns is shown as a toast; request failures are
                    // dropped silently.
                    string rslt = await _client.GetStringAsync(url);
                    UserDialogs.Instance.Toast(rslt);

                }
                catch (Exception) { }
            }
            else
            {
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
        }
        public async Task OpenBrowserAsync(Uri uri)
        {
            await Launcher.OpenAsync(uri);
        }

        private async void cmdAddNew_Clicked(object sender, EventArgs e)
        {
            // Unlike editing, which stores the tapped topic's id and text, this stores "0" and
            // empty text before opening the same editor.
            Preferences.Set("ds_text", "");
            Preferences.Set("dsid", "0");
            await Navigation.PushAsync(new EL_DiscussionEditor());
        }
    }
}
