/*
 * Shows the attachments of one ticket in a popup. On appearing, it fetches the ticket's document
 * list from the web API under a loading indicator and caches the raw response in Preferences. It
 * then fills the list view from that cache, so the fetch must finish before the display step reads
 * it. Tapping an item opens the document in the device's browser, and the close button pops the
 * popup.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PancakeView;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Newtonsoft.Json;
using ralvoria.Model;
using Acr.UserDialogs;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pop_ticket_attachments : Rg.Plugins.Popup.Pages.PopupPage
    {
        int _tid;
        HttpClient _client = new HttpClient();
        public pop_ticket_attachments(int tid, string subject)
        {
            InitializeComponent();
            _tid = tid;
            this.lbl_header.Text = "TICKET: " + subject.ToUpper();
        }

        protected async Task RefreshTicketDocuments()
        {
            try
            {
                string url = Libraries.MobileConfig.Version4api + string.Format("CompDocumentsWebAPI/Get?ticketID={0}", _tid);
                // The response body is wrapped in brackets so it parses as a one-element list;
                // DisplayDocuments reads element [0].data from it. Each ticket has its own cache.
                Preferences.Set("ticket_docs_" + _tid, "[" + await _client.GetStringAsync(url) + "]");
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert("Error! " + ex.Message, null, null);
            }
        }

        private void DisplayDocuments()
        {
            try
            {
                // When nothing is cached, the default "[]" parses to an empty list, so indexing
                // [0] throws and the catch below shows the "No Progress" alert. A null data field
                // also throws in the List constructor and ends up in the same catch.
                List<TicketDocuments> documents = new List<TicketDocuments>(JsonConvert.DeserializeObject<List<TicketDocumentsData>>(Preferences.Get("ticket_docs_" + _tid, "[]"))[0].data);
                this.lv_ticket_docs.ItemsSource = documents;

                // An empty data array still binds an empty list and then shows this alert.
                if (documents.Count == 0)
                {
                    // The alert is not awaited, so the method returns while it is still on screen.
                    DisplayAlert("No Attachments", "There are no attachments", "OK");
                }
            }
            catch (Exception)
            {
                DisplayAlert("No Progress", "Sorry! There is no progress yet", "OK");

            }
        }

        protected override async void OnAppearing()
        {
            using (UserDialogs.Instance.Loading("Loading...", null, null, true))
            {
                // On failure the error is shown and the list saved for this ticket by a previous
                // load is shown instead.
                await RefreshTicketDocuments();
            }

            DisplayDocuments();

            base.OnAppearing();
        }

        private async void cmdClose_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }

        public async Task OpenBrowserAsync(Uri uri)
        {
            await Launcher.OpenAsync(uri);
        }

        private async void lv_ticket_docs_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            TicketDocuments document = (TicketDocuments)e.Item;

            // DocLink is appended to the fixed base path as it stands, so "a.pdf" gives
            // ".../staff_images/a.pdf".
            String file_url = "https://portal.example/images/staff_images/" + document.DocLink;

            await OpenBrowserAsync(new Uri(file_url));

           
        }
    }
}
