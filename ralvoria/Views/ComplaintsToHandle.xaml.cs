/*
 * Shows the complaint tickets the current user must handle, filtered by the status picker. On
 * appearing or on pull-to-refresh, tickets are downloaded when online and the raw response is
 * cached in the "handle_tickets" preference. The list is then rebuilt only from that cache, both
 * after a refresh and on a picker change. Tapping a ticket opens popups, and closing the update
 * popup triggers another refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using Newtonsoft.Json;
using System.Net.Http;

using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;


namespace ralvoria.Views
{	

	public partial class ComplaintsToHandle : ContentPage
	{
		HttpClient _client = new HttpClient();

        public ComplaintsToHandle ()
		{
			InitializeComponent ();

			try
			{
				// Starts the status filter on the first picker item; any exception here is
				// ignored.
				txt_new_status.SelectedIndex = 0;
			}
			
			catch (Exception)
			{
			}
			
		}

		protected async override void OnAppearing()
		{
			base.OnAppearing();

			using (UserDialogs.Instance.Loading("Refreshing Tickets..."))
			{
				await RefreshTicketsToHandle();
			}
		}

		protected async System.Threading.Tasks.Task RefreshTicketsToHandle()
		{
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				try
				{

					var myCampus = ralvoria.Libraries.MobileConfig.GetCampusCode(Preferences.Get("campus", "Main Campus"));
					// Placeholder {0} takes the user number ("-" if none is stored) and {1} the
					// campus code, so campus comes first in the query even though it is passed
					// second.
					string lnk = ralvoria.Libraries.MobileConfig.Version4api + string.Format("CompTicketsWebAPI/MobileGetTicketsToHandle?campus={1}&code={0}",
						Preferences.Get("userno", "-"), myCampus);

					var res = await _client.GetStringAsync(lnk);
					// Wrapping the response in brackets lets it deserialize as a one-element list,
					// read below as ticket_data[0].
					Preferences.Set("handle_tickets", "[" + res + "]");
				}

				catch (Exception ex)
				{
					UserDialogs.Instance.Alert("Error! " + ex.Message, null, null);
					// The cache read below can still refill the list from an earlier save.
					lv_tickets_to_handle.ItemsSource = null;
				}

				
			}
			else
			{
				// The popup appears only while the "internet" preference holds its default "-";
				// otherwise offline use falls through to the cache.
				if (Preferences.Get("internet", "-") == "-")
				{
					await this.Navigation.PushPopupAsync(new pop_nointernet(), true);
				}
			}



			try
			{
				
				// Reads only the cache, so offline, or after a failed download, the last saved
				// tickets are shown; with nothing saved, "[]" gives an empty list and ticket_data[0]
				// throws, which the catch turns into an alert.
				var ticket_data = JsonConvert.DeserializeObject<List<ralvoria.Model.ComplaintTicketData>>(Preferences.Get("handle_tickets", "[]"));
				var tickets = new List<ralvoria.Model.ComplaintTickets>(ticket_data[0].data);
				// Statuses are matched against the picker's text exactly, so they must equal its
				// entries; a null selection throws into the catch.
				tickets = tickets.Where(a => a.CompStatus == this.txt_new_status.SelectedItem.ToString()).ToList();

				this.lv_tickets_to_handle.ItemsSource = tickets;
				// Stops the pull-to-refresh spinner.
				this.lv_tickets_to_handle.IsRefreshing = false;
			}

			catch (Exception ex)
			{
				UserDialogs.Instance.Alert("Error! " + ex.Message, null, null);
				this.lv_tickets_to_handle.IsRefreshing = false;
			}
		}

		async void lv_tickets_to_handle_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			var data = (ralvoria.Model.ComplaintTickets)e.Item;

			var action = await DisplayActionSheet("Select Action", "Cancel", null, "View Attachments", "View Progress", "Update Progress");

			if (action == "View Attachments")
			{
				await this.Navigation.PushPopupAsync(new pop_ticket_attachments(data.Id, data.CompSubject), true);
			}

			else if (action == "Update Progress")
			{
				var mypopup = new pop_comp_update_status(data.Id, data.ComplainantNo, data.ComplainantName, data.CompSubject);
				// Refreshes whenever the popup closes, whether or not an update was saved.
				mypopup.Disappearing += lv_tickets_to_handle_Refreshing;

				await this.Navigation.PushPopupAsync(mypopup, true);
			}

			else if (action == "View Progress")
			{
				await this.Navigation.PushPopupAsync(new pop_ticket_progress(data.Id, data.CompSubject + " \nBY " + data.ComplainantName + " (" + data.ComplainantNo + ")"), true);
			}

		}

		/// <summary>
		/// Serves both pull-to-refresh and the update popup's Disappearing event.
		/// </summary>
		async void lv_tickets_to_handle_Refreshing(System.Object sender, System.EventArgs e)
		{
			using (UserDialogs.Instance.Loading("Refreshing Tickets..."))
			{
				await RefreshTicketsToHandle();
			}
		}

		void cmdNewTicket_Tapped(object sender, System.EventArgs e)
		{			

			this.Navigation.PushAsync(new CompNewTicket());

		}

		void txt_new_status_SelectedIndexChanged(System.Object sender, System.EventArgs e)
		{
			// Caught: a throw out of this handler (empty cache) would leave the picker stuck.
			try {
			var ticket_data = JsonConvert.DeserializeObject<List<ralvoria.Model.ComplaintTicketData>>(Preferences.Get("handle_tickets", "[]"));
			var tickets = new List<ralvoria.Model.ComplaintTickets>(ticket_data[0].data);
			tickets = tickets.Where(a => a.CompStatus == this.txt_new_status.SelectedItem.ToString()).ToList();

			this.lv_tickets_to_handle.ItemsSource = tickets;
			this.lv_tickets_to_handle.IsRefreshing = false;
			} catch (Exception) { }
		}
	}
}
