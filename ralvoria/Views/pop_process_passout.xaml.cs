/*
 * Popup page that sends a new status and a required comment for one passout record to the server
 * as a GET query, then shows the server's reply text. The constructor keeps the record values the
 * caller passes in. The process button checks the comment, then shows a loading indicator while
 * ProcessPassout builds the URL from the campus address and the user number stored in Preferences.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Acr.UserDialogs;
using ralvoria.Libraries;

namespace ralvoria.Views
{
    public partial class pop_process_passout : PopupPage
    {
        int _pno;
        string _reg, _sem, _pstat, _acad;
        HttpClient _client = new HttpClient();

        public pop_process_passout(int pno, string reg, string acad, string sem, string pstat)
        {
            InitializeComponent();
            _pno = pno;
            _reg = reg;
            _sem = sem;
            _pstat = pstat;
            _acad = acad;

            // Preselects the first status, so a status is sent even if the user never changes the
            // picker.
            txt_new_status.SelectedIndex = 0;
            lbl_header.Text = "PROCESS PASSOUT #" + _pno.ToString();
        }

        async void cmdProcessPassout_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A comment made only of whitespace counts as missing, and no request is sent.
                if (string.IsNullOrWhiteSpace(txt_comment.Text))
                { await DisplayAlert("Academica ERP", "Sorry! You MUST add a comment first", "OK"); return; }


                // Disposing the loading dialog hides it once ProcessPassout finishes or throws.
                using (UserDialogs.Instance.Loading("Processing...", null, null, true))
                { await ProcessPassout(); }
            }
            catch (Exception ex) { await DisplayAlert("Academica ERP", "Error! [" + ex.Message + "]", "OK"); }
        }

        void cmdClose_Clicked(object sender, EventArgs e)
        { Navigation.PopPopupAsync(); }

        protected async Task ProcessPassout()
        {
            // Without internet no request is sent; the no-internet popup appears only while the
            // "internet" preference is unset ("-"), otherwise the method just returns.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // Only the comment is URL-escaped; the other values go into the query as they
                    // are.
                    string istrURL = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) +
                                        "DataFinder.aspx?dataFormat=ProcessPassout" +
                                        string.Format("&pno={0}&pstat={1}&regno={2}&newstat={3}&acad={4}&sem={5}&usr={6}&comments={7}",
                                            _pno, _pstat, _reg, txt_new_status.SelectedItem, _acad, _sem, Preferences.Get("userno", "-"), Uri.EscapeDataString(txt_comment.Text ?? ""));

                    string content = await _client.GetStringAsync(istrURL);
                    await DisplayAlert("Academica ERP", content, "OK");
                }
                catch (Exception ex)
                { UserDialogs.Instance.Alert("Error! " + ex.Message, null, null); }
            }
            else if (Preferences.Get("internet", "-") == "-")
            { await Navigation.PushPopupAsync(new pop_nointernet()); }
        }
    }
}
