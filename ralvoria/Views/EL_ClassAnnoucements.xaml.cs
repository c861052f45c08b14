/*
 * Shows a class's announcements fetched from the campus web server and lets users other than
 * students add, edit or delete them. Each refresh caches the server's JSON in Preferences, and the
 * list is always drawn from that cache, so an offline visit shows the last fetched copy. Adding
 * and editing share a set of Preferences keys (ann_title, ann_text, anid, ann_author, ann_stat)
 * that are filled before EL_NewClassAnnoucement is pushed. Deletion calls the server and then
 * refreshes the list.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_ClassAnnoucements : ContentPage
    {
        /// <summary>
        /// One client per page instance, reused by both the list fetch and the delete call.
        /// </summary>
        HttpClient _client = new HttpClient();
        public EL_ClassAnnoucements()
        {
            InitializeComponent();

            Libraries.EL_Headers _headers = new Libraries.EL_Headers();
            lbl_headerText.Text = _headers.class_header ?? "";

            // Only the exact value "Student" hides the add button; an unset role reads "-" and
            // keeps it visible.
            if (Preferences.Get("role", "-") == "Student")
            {
                cmdAddNew.IsVisible = false;
            }
        }

        protected async System.Threading.Tasks.Task RefreshAnnoucementList()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // The stored "cid" value is sent as the role query parameter.
                    var server = Libraries.MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + $"DataFinder.aspx?dataFormat=announcements&role={ Preferences.Get("cid", "-")}";
                    var response = await _client.GetStringAsync(server);
                    // The raw response is cached before display, because DisplayAnnouncements
                    // reads only from Preferences, never from this variable.
                    Preferences.Set("class_announcements_json", response);
                    DisplayAnnouncements();
                }
                catch (Exception e)
                {
                    // On failure the list keeps whatever it showed before.
                    await DisplayAlert("Warning", "Error Occurred", "OK");
                }
            }
            else
            {
                await DisplayAlert("Warning", "No Internet Connection. Saved Data will be used", "OK");
                DisplayAnnouncements();
            }
        }

        protected override async void OnAppearing()
        {

            // The loading indicator closes when this block exits, after the refresh has finished.
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshAnnoucementList();
            }

            base.OnAppearing();
        }






        #region Annoucement Display
        public void DisplayAnnouncements()
        {
            // With nothing cached, the default "[]" gives an empty list.
            string json = Preferences.Get("class_announcements_json", "[]");
            List<Model.AnnouncementModel> announcements = new List<Model.AnnouncementModel>(JsonConvert.DeserializeObject<List<Model.AnnouncementModel>>(json));
            lv_announcements.ItemsSource = announcements;
        }



        /// <summary>
        /// Fills the same keys the edit branch uses, with blank title and text, id "0", status "0"
        /// and the current username as author.
        /// </summary>
        private async void cmdAddNew_Clicked(object sender, EventArgs e)
        {
            Preferences.Set("ann_title", "");
            Preferences.Set("ann_text", "");
            Preferences.Set("anid", "0");
            Preferences.Set("ann_author", Preferences.Get("username", ""));
            Preferences.Set("ann_stat", "0");
            await Navigation.PushAsync(new EL_NewClassAnnoucement());
        }

        private async void lv_announcements_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps by students do nothing; for other roles any exception in this block is ignored.
            if (Preferences.Get("role", "-") != "Student")
            {
                try
                {
                    Model.AnnouncementModel Item = (Model.AnnouncementModel)e.Item;

                    string action = await DisplayActionSheet("Announcement Management", "Cancel", null, "Delete Announcement", "Edit Announcement");
                    if (action == "Delete Announcement")
                    {
                        await DeleteAnnouncement(Item.id);
                        // Re-fetches from the server so a deleted item leaves the list.
                        await RefreshAnnoucementList();

                        return;
                    }
                    if (action == "Edit Announcement")
                    {
                        // Copies the tapped item into the shared keys, converting id, author and
                        // status to strings.
                        Preferences.Set("ann_title", Item.title);
                        Preferences.Set("ann_text", Item.text);
                        Preferences.Set("anid", Item.id.ToString());
                        Preferences.Set("ann_author", Item.author.ToString());
                        Preferences.Set("ann_stat", Item.archive_stat.ToString());
                        await Navigation.PushAsync(new EL_NewClassAnnoucement());
                    }
                }
                catch (Exception ex) { }
            }
        }

        async System.Threading.Tasks.Task DeleteAnnouncement(int anid)
        {

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    var server = Libraries.MobileConfig.GetWebAddress(Preferences.Get("campus", "-"));
                    var url_msg = server + $"staff_api.aspx?data=DeleteAnnouncement&id={anid}";
                    // The delete is a GET with the id in the query string, and the server's reply
                    // text is shown as a toast.
                    var response = await _client.GetStringAsync(url_msg);
                    Acr.UserDialogs.UserDialogs.Instance.Toast(response);
                }

                catch (Exception ex)
                {
                    await DisplayAlert("NORNETOR Mobile", "Error!" + ex.Message, "OK");
                }
            }
            else
            {
                // When offline, the no-internet popup appears only if the "internet" preference is
                // unset; otherwise nothing is shown.
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
        }
        #endregion
    }
}
