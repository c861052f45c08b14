/*
 * Shows a list of test attachments fetched from a campus-specific staff API, caching the raw JSON
 * in Preferences under "test_attachment_json" and rebuilding the list from that cache. Page
 * appearance, pull-to-refresh and the status and stream change handlers all go through
 * RefreshAttachments, which downloads, stores and then displays. DisplayAttachments and Search
 * read only the cached JSON, so the list keeps showing the last stored results when offline or
 * when a request fails. Tapping an item opens its document in the external browser, and the add
 * button pushes a page for a new attachment.
 */
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_TestAttachments : ContentPage
    {
        /// <summary>
        /// One client instance serves every refresh made while this page instance lives.
        /// </summary>
        readonly HttpClient _client = new HttpClient();

        public EL_TestAttachments()
        {
            InitializeComponent();

            EL_Headers _side_menu = new EL_Headers();

            //ADD NEW RECORD VISIBLE ONLY FOR STAFF
            if (Preferences.Get("role", "-") == "Student") { cmdAddNew.IsVisible = false; }
        }

        public async System.Threading.Tasks.Task OpenBrowserAsync(Uri uri)
        {
            await Launcher.OpenAsync(uri);
        }

        protected async System.Threading.Tasks.Task RefreshAttachments()
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        // The campus and cwid preferences choose the server and the id; with cwid
                        // unset the query ends in id=0, and with campus unset "-" is passed to
                        // MobileConfig.
                        var strServerURL = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("staff_api.aspx?data=TestAttachments&id={0}", Preferences.Get("cwid", "0"));
                        var content = await _client.GetStringAsync(strServerURL);

                        // An empty array is cached too, so the list no longer shows the previous
                        // test's attachments.
                        if (content != "[]")
                        {
                            Preferences.Set("test_attachment_json", content);
                            DisplayAttachments();
                        }
                        else
                        {
                            Preferences.Set("test_attachment_json", content);
                            UserDialogs.Instance.Alert("No Results Found");
                        }

                        DisplayAttachments();

                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.Alert("General Error: " + ex.Message);
                    }
                }
                else { UserDialogs.Instance.Alert("No Internet Connection"); }
            }
            catch (Exception ex) { UserDialogs.Instance.Alert("Error! " + ex.Message); }
            
            // This runs after the network path and after either catch, so the list is rebuilt from
            // the cache even when offline or after a failed request.
            DisplayAttachments();
        }

        protected override async void OnAppearing()
        {
            // The loading dialog stays up until the refresh finishes and is dismissed when the
            // using block disposes it; base.OnAppearing runs only after that.
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshAttachments();
            }
            base.OnAppearing();
        }

        /// <summary>
        /// Deserializes the cached JSON, falling back to an empty array when nothing has been
        /// stored yet; any exception is swallowed and the list keeps its previous items.
        /// </summary>
        private void DisplayAttachments()
        {
            try
            {
                List<EL_TestAttachmentModel> attachments = JsonConvert.DeserializeObject<List<EL_TestAttachmentModel>>
                (Preferences.Get("test_attachment_json", "[]"));
                lv_TestAttachments.ItemsSource = new List<EL_TestAttachmentModel>(attachments);
            }
            catch (Exception) { }
        }

        private async void lv_TestAttachments_Refreshing(object sender, EventArgs e)
        {
            await RefreshAttachments();
            // RefreshAttachments catches its own exceptions, so the pull-to-refresh spinner is
            // cleared once it returns.
            lv_TestAttachments.IsRefreshing = false;
        }

        private async void onChangeStatus(object sender, EventArgs e)
        {
            await RefreshAttachments();
        }

        private async void onChangeStream(object sender, EventArgs e)
        {
            await RefreshAttachments();
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            Search();
        }

        /// <summary>
        /// Rebuilds the list from the cached JSON in the same way as DisplayAttachments.
        /// </summary>
        private void Search()
        {
            try
            {
                List<EL_TestAttachmentModel> attachments = JsonConvert.DeserializeObject
                <List<EL_TestAttachmentModel>>(Preferences.Get("test_attachment_json", "[]"));
                lv_TestAttachments.ItemsSource = new List<EL_TestAttachmentModel>(attachments);
            }
            catch (Exception) { }
        }

        private async void lv_TestAttachments_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (await DisplayAlert("Test Attachment", "View Document?", "Yes", "No"))
            {
                EL_TestAttachmentModel attachment = (EL_TestAttachmentModel)e.Item;
                // The document link is the campus course-work base address with the tapped item's
                // docname appended.
                var strLink = MobileConfig.GetCourseWorkLink(Xamarin.Essentials.Preferences.Get("campus", "-")) + attachment.docname;
                Uri uri = new Uri(strLink);
                await OpenBrowserAsync(uri);
            }
        }
        private void cmdClose_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        private void cmdNewItem_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new EL_NewAttachment());
        }
    }
}
