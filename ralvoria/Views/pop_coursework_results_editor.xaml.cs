/*
 * Shows a popup where the five coursework marks for one record are edited, checked against
 * per-question maximums saved in device preferences, and sent to the server. The constructor fills
 * the five mark boxes. SaveChanges wraps SaveCourseworkUpdates in a loading dialog.
 * SaveCourseworkUpdates first needs an internet connection, then needs CheckData to return "OK",
 * and only then posts the marks in a URL built from the saved campus. It shows the server's reply
 * as a toast. CloseForm dismisses the popup.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using ZXing.Net.Mobile.Forms;


namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pop_coursework_results_editor : PopupPage
    {
        /// <summary>
        /// One client per popup instance, used for the update request in SaveCourseworkUpdates.
        /// </summary>
        HttpClient _client = new HttpClient();
        /// <summary>
        /// Coursework record ID given by the caller; it is appended to the URL as the cwid
        /// parameter.
        /// </summary>
        double CWID;
        
        /// <summary>
        /// cw1 to cw5 fill the mark boxes in order, so they must be passed in question order to
        /// line up with cw_max_1 to cw_max_5 in CheckData.
        /// </summary>
        public pop_coursework_results_editor(double cw1, double cw2, double cw3, double cw4, double cw5, string header, double cwid)
        {
            InitializeComponent();

            //get the course coursework marks
            txtAss1.Text = cw1.ToString();
            txtAss2.Text = cw2.ToString();
            txtAss3.Text = cw3.ToString();
            txtAss4.Text = cw4.ToString();
            txtAss5.Text = cw5.ToString();

            //set the form header as appropriate
            lbl_csheader.Text = header;
            //hold the coursework ID
            CWID = cwid;
        }
        private async void SaveChanges(object sender, EventArgs e)
        {
            
            // The loading dialog is disposed when the using block ends, after the save awaits and
            // also if it throws; a mark that doesn't parse or a failed request shows an error.
            using (UserDialogs.Instance.Loading("Saving Changes...")) 
            {
                //Update coursework marks
                try
                {
                    await SaveCourseworkUpdates();
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }
            }
        }
        private void CloseForm(object sender, EventArgs e)
        {
            // Removes this popup from the popup stack; the task is not awaited, so the handler
            // returns at once.
            Navigation.PopPopupAsync();
        }
        public async Task SaveCourseworkUpdates()
        {
            //check that device is connected to the internet
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                //check that data is OK
                if (CheckData() == "OK")
                {
                    //Update coursework marks
                    string url = Libraries.MobileConfig.GetWebAddress(Xamarin.Essentials.Preferences.Get("campus", "-")) + @"DataFinder.aspx?dataFormat=MobileUpdateCourseWork&cw1=" + txtAss1.Text + "&cw2=" + txtAss2.Text + "&cw3=" + txtAss3.Text + "&cw4=" + txtAss4.Text + "&cw5=" + txtAss5.Text + "&compFormat=" + Libraries.MobileConfig.get_coursework_compForm() + "&cwid=" + CWID;
                    // The marks go into the query string exactly as typed, not as parsed numbers,
                    // and the POST body is null, so everything is sent in the URL; with no saved
                    // campus the "-" default is passed to GetWebAddress.
                    HttpResponseMessage response = await _client.PostAsync(url, null);
                    string result = await response.Content.ReadAsStringAsync();
                    // The reply body is shown as a short toast.
                    UserDialogs.Instance.Toast(result);
                }
                else
                {
                    // CheckData runs again here to get the message for the alert, re-reading the
                    // preferences and parsing the boxes once more.
                    UserDialogs.Instance.Alert(CheckData());
                }
            }
            else
            {
                UserDialogs.Instance.Alert("Sorry. Internet Connection not available");
            }
        }

        private string CheckData()
        {
            // Preferences.Get with an int default returns an int, which is turned to text and
            // parsed; if no maximum was saved for a question, that maximum is 0 and any mark above
            // 0 fails.
            double Max_Q1 = double.Parse(Xamarin.Essentials.Preferences.Get("cw_max_1", 0).ToString());
            double Max_Q2 = double.Parse(Xamarin.Essentials.Preferences.Get("cw_max_2", 0).ToString());
            double Max_Q3 = double.Parse(Xamarin.Essentials.Preferences.Get("cw_max_3", 0).ToString());
            double Max_Q4 = double.Parse(Xamarin.Essentials.Preferences.Get("cw_max_4", 0).ToString());
            double Max_Q5 = double.Parse(Xamarin.Essentials.Preferences.Get("cw_max_5", 0).ToString());
            // double.Parse throws on an empty or non-numeric entry (a mark box left blank too);
            // SaveChanges shows it as an error.
            double cw1 = double.Parse(txtAss1.Text);
            double cw2 = double.Parse(txtAss2.Text);
            double cw3 = double.Parse(txtAss3.Text);
            double cw4 = double.Parse(txtAss4.Text);
            double cw5 = double.Parse(txtAss5.Text);

            // Checks run from Q1 to Q5 and stop at the first failure, and a mark equal to its
            // maximum passes. For example, a maximum of 20 and a mark of 25 return "Error! Maximum
            // mark for Q1 is 20".
            if(Max_Q1 < cw1)
            {
                return "Error! Maximum mark for Q1 is " + Max_Q1;
            }
            if (Max_Q2 < cw2)
            {
                return "Error! Maximum mark for Q2 is " + Max_Q2;
            }
            if (Max_Q3 < cw3)
            {
                return "Error! Maximum mark for Q3 is " + Max_Q3;
            }
            if (Max_Q4 < cw4)
            {
                return "Error! Maximum mark for Q4 is " + Max_Q4;
            }
            if (Max_Q5 < cw5)
            {
                return "Error! Maximum mark for Q5 is " + Max_Q5;
            }
            // SaveCourseworkUpdates compares the result against this exact string.
            return "OK";
        }
    }
}
