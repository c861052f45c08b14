/*
 * A Xamarin.Forms page for filing a new support ticket. Each time it appears, it fetches the
 * campus's department managers, caches the raw reply in Preferences under "my_depts", then binds
 * the department picker from that cache, so an earlier list still shows when offline or when the
 * fetch fails. Submitting combines the picker, subject, details, category and priority with the
 * stored user profile into query string parameters of a GET request and shows the server's reply.
 * Both calls run under a loading dialog and share one HttpClient.
 */
using Acr.UserDialogs;
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompNewTicket : ContentPage
    {
        HttpClient _client = new HttpClient();

        public CompNewTicket()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The dialog stays up until the refresh finishes, because the using block disposes it
            // only after the await completes.
            using (UserDialogs.Instance.Loading("Refreshing Tickets..."))
            {
                await RefreshManagers();
            }
        }

        private async void cmdSubmit_Clicked(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Submitting Ticket..."))
            {
                await CreateTicket();
            }
        }

        //Departmental Managers
        protected async Task RefreshManagers()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string endpoint = MobileConfig.Version4api
                    + "CompManagersWebAPI/Get?campus="
                    + MobileConfig.GetV4CampusCode(Preferences.Get("campus", "Main Campus"));

                    var response = await _client.GetStringAsync(endpoint);
                    // The reply is wrapped in brackets so it parses as a one-element list that the
                    // cache read indexes at [0]; for example {"data":[...]} is stored as
                    // [{"data":[...]}].
                    string jsonResult = "[" + response + "]";
                    Preferences.Set("my_depts", jsonResult);

                }
                catch (Exception)
                {
                }
            }
            else
            {
                // The no-internet popup appears only while the "internet" preference is unset
                // (default "-"); any stored value suppresses it.
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }

            }

            // This runs whether or not the fetch succeeded. With nothing cached, the default "[]"
            // gives an empty list, [0] throws, and the picker keeps its current items.
            try
            {
                TicketManagerData data_managers = JsonConvert.DeserializeObject<List<TicketManagerData>>(Preferences.Get("my_depts", "[]"))[0];
                List<TicketManagers> managers = new List<TicketManagers>(data_managers.data);
                txt_department.ItemsSource = managers;
            }
            catch (Exception)
            {
            }
        }

        //Save Ticket
        protected async Task CreateTicket()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // With no department selected, manager is null and reading DeptName throws,
                    // which the catch below reports as an error alert.
                    TicketManagers manager = (TicketManagers)txt_department.SelectedItem;

                    // Each value passes through Uri.EscapeDataString, with null text becoming an
                    // empty string, so spaces or ampersands in the subject cannot split the query.
                    string endpoint = MobileConfig.Version4api
                    + "CompTicketsWebAPI/MobileCreateTicket?campus=" + MobileConfig.GetCampusCode(Preferences.Get("campus", "Main Campus"))
                    + "&subject=" + Uri.EscapeDataString(txt_subject.Text ?? "")
                    + "&ticket_text=" + Uri.EscapeDataString(txtTicketDetails.Text ?? "")
                    + "&dept=" + Uri.EscapeDataString(manager.DeptName ?? "")
                    + "&ticket_cat=" + Uri.EscapeDataString(txt_category.SelectedItem?.ToString() ?? "")
                    + "&priority=" + Uri.EscapeDataString(txt_priority.SelectedItem?.ToString() ?? "")
                    + "&authorcode=" + Uri.EscapeDataString(Preferences.Get("userno", "") ?? "")
                    + "&author_name=" + Uri.EscapeDataString(Preferences.Get("username", "") ?? "")
                    + "&authoremail=" + Uri.EscapeDataString(Preferences.Get("email", "") ?? "")
                    + "&authorphone=" + Uri.EscapeDataString(Preferences.Get("phone", "") ?? "");

                    var response = await _client.GetStringAsync(endpoint);
                    string jsonResult = "[" + response + "]";

                    List<Comments> comments = JsonConvert.DeserializeObject<List<Comments>>(jsonResult);
                    UserDialogs.Instance.Alert("Ticket Info " + comments[0].mresponse, null, null);
                    // The page leaves the navigation stack only when the message contains
                    // "Success" (case-sensitive); otherwise the user stays on the form.
                    if (comments[0].mresponse.Contains("Success"))
                    {
                        Navigation.RemovePage(this);
                    }

                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message, null, null);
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
    }
}
