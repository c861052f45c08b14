/*
 * Shows the signed-in user's complaint tickets and the actions for each. When the page appears or
 * the list is pulled to refresh, RefreshMyTickets fetches tickets from the web API if there is
 * internet access and caches the reply in the "my_tickets" preference. It then binds the list from
 * that cached string, so the last saved tickets still show when offline. Tapping a ticket opens a
 * progress or attachments popup, or a page for adding an attachment.
 */
using ralvoria.Model;
using ralvoria.Libraries;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Acr.UserDialogs;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompMyTickets : ContentPage
    {
        /// <summary>
        /// A single client is kept for the page and reused on every refresh.
        /// </summary>
        HttpClient _client = new HttpClient();

        public CompMyTickets()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            using (UserDialogs.Instance.Loading("Refreshing Tickets...", null, null, true))
            {
                await RefreshMyTickets();
            }
        }

        protected async System.Threading.Tasks.Task RefreshMyTickets()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                //Refresh My Tickets
                try
                {
                    // The query uses the campus code mapped from the "campus" preference and the
                    // user number, falling back to "Main Campus" and "-" when they are unset.
                    string api = MobileConfig.Version4api + "CompTicketsWebAPI/MobileGetMyTickets?campus=" + MobileConfig.GetCampusCode(Preferences.Get("campus", "Main Campus")) + "&code=" + Preferences.Get("userno", "-");
                    var response = await _client.GetStringAsync(api);

                    // The reply is one JSON object, so wrapping it in brackets lets it deserialize
                    // as a list whose first element is read below.
                    string str_mytickets = "[" + response + "]";
                    Preferences.Set("my_tickets", str_mytickets); //Save Tickets to Preferences
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);

                    // The block after this one still rebinds the list from whatever was cached
                    // earlier.
                    lv_mytickets.ItemsSource = null;
                }
            }
            else
            {
                // The no-internet popup opens only while the "internet" preference is unset.
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }

            try
            {
                // If nothing was ever cached, the default "[]" gives an empty list, so indexing
                // [0] throws and the catch shows the alert.
                ComplaintTicketData data_tickets = JsonConvert.DeserializeObject<List<ComplaintTicketData>>(Preferences.Get("my_tickets", "[]"))[0];

                List<ComplaintTickets> my_tickets = new List<ComplaintTickets>(data_tickets.data);
                lv_mytickets.ItemsSource = my_tickets;

                lv_mytickets.IsRefreshing = false;
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert("Error! " + ex.Message);
                lv_mytickets.IsRefreshing = false;
            }
        }

        private async void lv_mytickets_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ComplaintTickets ticket = (ComplaintTickets)e.Item;

            // The chosen label is matched as text; choosing Cancel or dismissing the sheet matches
            // no branch, so nothing opens.
            string action = await DisplayActionSheet("Select Action", "Cancel", null, "View Progress", "View Attachments", "Add New Attachment");
            if (action == "View Progress")
            {
                await Navigation.PushPopupAsync(new pop_ticket_progress(ticket.Id, ticket.CompSubject));
            }
            else if (action == "View Attachments")
            {
                await Navigation.PushPopupAsync(new pop_ticket_attachments(ticket.Id, ticket.CompSubject));
            } else if (action == "Add New Attachment")
            {
                await Navigation.PushAsync(new CompNewAttachment(ticket.Id, ticket.CompSubject));
            }
        }

        private async void lv_mytickets_Refreshing(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Refreshing Tickets...", null, null, true))
            {
                await RefreshMyTickets();
            }
        }

        private void cmdNewTicket_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new CompNewTicket());
        }
    }
}
