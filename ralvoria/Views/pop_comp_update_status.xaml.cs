/*
 * A popup lets a user change a complaint ticket's status and add a comment. The constructor stores
 * the ticket number and fills the header, and the update button checks that a comment was entered.
 * It then shows a loading dialog while SubmitUpdate sends the ticket number, comment and chosen
 * status to the web API as a GET query. The reply's message is shown in an alert, and when there
 * is no internet a no-internet popup may open instead.
 */
using Acr.UserDialogs;
using ralvoria.Libraries;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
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
    public partial class pop_comp_update_status : PopupPage
    {
        /// <summary>
        /// The ticket number, sent as ticketID in the update request.
        /// </summary>
        int _cno;
        string _reg;
        string _sem;
        string _pstat;
        string _acad;

        HttpClient _client = new HttpClient();

        public pop_comp_update_status(int cno, string reg, string comp_name, string title)
        {
            InitializeComponent();

            _cno = cno;
            _reg = reg;
            // The status picker starts on its third entry.
            txt_new_status.SelectedIndex = 2; // Resolved

            lbl_header.Text = string.Format("UPDATES TO COMPLAINT #{0}\n\nTitle: {1}\nBY {2} - ({3})", cno, title, comp_name, reg);
        }

        private async void cmdProcessUpdate_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(txt_comment.Text))
                {
                    await DisplayAlert("Academica ERP", "Sorry! You MUST add a comment first", "OK");

                    return;
                }

                // Disposing the loading dialog closes it whether SubmitUpdate finishes or throws.
                using (UserDialogs.Instance.Loading("Processing..."))
                {
                    await SubmitUpdate();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Academica ERP", "Error! [" + ex.Message + "]", "OK");
            }
        }

        private void cmdClose_Clicked(object sender, EventArgs e)
        {
            Navigation.PopPopupAsync();
        }

        /// <summary>
        /// Catches its own request and parse errors and shows them, so the caller's catch does not
        /// see those.
        /// </summary>
        protected async Task SubmitUpdate()
        {
            if (Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)//mobile or wifi
            {
                try
                {
                    String status = txt_new_status.SelectedItem.ToString(); // values are Under Investigation, Rejected, Resolved

                    // Escaping keeps spaces or '&' in the comment or status from breaking the
                    // query, e.g. "Under Investigation" becomes "Under%20Investigation".
                    string link = MobileConfig.Version4api + "CompTicketNotesWebAPI/" + "MobileUpdateTicketStatus" + "?ticketID=" + _cno + "&comments=" + Uri.EscapeDataString(txt_comment.Text) + "&status=" + Uri.EscapeDataString(status);
                    string reply = await _client.GetStringAsync(link);

                    // A single reply object such as {"mresponse":"ok"} becomes
                    // [{"mresponse":"ok"}], so its first item holds the message.
                    List<Model.Comments> replies = JsonConvert.DeserializeObject<List<Model.Comments>>("[" + reply + "]");//Convert string to array

                    UserDialogs.Instance.Alert("Ticket Info " + replies[0].mresponse);
                }
                catch (Exception exmsg)
                {
                    UserDialogs.Instance.Alert("Error! " + exmsg.Message);
                }
            }
            else
            {
                // Preferences.Get returns "-" when the key is unset, so the popup opens unless
                // another value is stored.
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new Views.pop_nointernet());
                }
            }
        }
    }
}
