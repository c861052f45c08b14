using DLToolkit.Forms.Controls;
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
    public partial class pop_ticket_progress
    {
        HttpClient _client = new HttpClient();
        int _tid;
        public pop_ticket_progress(int tid, string subject)
        {
            InitializeComponent();

            _tid = tid;
            // subject must be non-null; ToUpper on null throws before the popup is shown.
            lbl_header.Text = "TICKET: " + subject.ToUpper();

        }

        protected async Task RefreshTicketProgress()
        {
            try
            {
                // _tid is inserted unescaped into the query string.
                string url = $"{MobileConfig.Version4api}" + string.Format("CompTicketNotesWebAPI/Get?ticketID={0}",
                    _tid);

                var result = await _client.GetStringAsync(url);

                // The response is wrapped in brackets so the cache always holds a JSON array;
                // DisplayProgressInfo reads element 0 of it. Each ticket has its own cache.
                Preferences.Set("ticket_progress_" + _tid, "[" + result + "]");

            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert("Error! " + ex.Message, null, null);
            }
        }

        private void DisplayProgressInfo()
        {
            try
            {
                // With nothing cached the default "[]" gives an empty list, progress[0] throws, and
                // the catch shows the same no-progress alert.
                var progress = JsonConvert.DeserializeObject<List<TicketProgressData>>(Preferences.Get("ticket_progress_" + _tid, "[]"));

                var _list = new List<TicketProgress>(progress[0].data);
                lv_ticket_progress.ItemsSource = _list;


                if (_list.Count == 0)
                {
                    DisplayAlert("No Progress", "Sorry! There is no progress yet", "OK");
                }

            }
            catch (Exception) {

                DisplayAlert("No Progress", "Sorry! There is no progress yet" , "OK");
            }
        }

        protected async override void OnAppearing()
        {
            using (Acr.UserDialogs.UserDialogs.Instance.Loading("Loading...")) {

                await RefreshTicketProgress();
            }

            // Runs after the loading dialog is disposed, so a failed fetch falls back to whatever
            // was saved for this ticket earlier.
            DisplayProgressInfo();

            base.OnAppearing();
        }

        async void cmdClose_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync(true);
        }
    }
}
