/*
 * A popup for editing ten per-question exam marks, which checks each against a stored maximum and
 * sends them to the campus web server. The constructor fills the ten text boxes and keeps the exam
 * id. Tapping save runs SaveExamUpdates under a loading dialog. That method checks the network and
 * calls CheckData; when CheckData returns "OK", it posts the marks as query parameters and shows
 * the reply as a toast. At save time, the exam status, campus, current registration number and ten
 * maximum marks are read from Preferences.
 */
using Acr.UserDialogs;
using ralvoria.Libraries;
using Rg.Plugins.Popup.Services;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class pop_exam_results_editor : Rg.Plugins.Popup.Pages.PopupPage
    {

        /// <summary>
        /// One client per popup instance, reused by every save from this popup.
        /// </summary>
        HttpClient _client = new HttpClient();
        /// <summary>
        /// Exam id from the caller, sent as the exid parameter; it stays 0 only if the constructor
        /// has not run.
        /// </summary>
        double _EXID = 0;


        public pop_exam_results_editor(double q1, double q2, double q3, double q4, double q5, double q6, double q7, double q8, double q9, double q10, double exid, string header)
        {
            InitializeComponent();

            // Marks are shown with the current culture's default double format, which is the same
            // culture double.Parse uses in CheckData, so an untouched value parses back unchanged.
            txtAss1.Text = q1.ToString();
            txtAss2.Text = q2.ToString();
            txtAss3.Text = q3.ToString();
            txtAss4.Text = q4.ToString();
            txtAss5.Text = q5.ToString();
            txtAss6.Text = q6.ToString();
            txtAss7.Text = q7.ToString();
            txtAss8.Text = q8.ToString();
            txtAss9.Text = q9.ToString();
            txtAss10.Text = q10.ToString();


            _EXID = exid;
            lbl_csheader.Text = "EXAM MARKS\n" + header;

            // The "examstat" preference, with "Regular" as default, names the title and is also
            // sent as the typ parameter when saving.
            this.Title = "Edit " + Preferences.Get("examstat", "Regular")+" Results";


        }

        private async void onSaveChangesTapped(object sender, EventArgs e)
        {
            // The loading dialog closes when SaveExamUpdates finishes or throws; a mark that doesn't
            // parse or a failed request shows an error.
            using (UserDialogs.Instance.Loading("Saving Changes...")) // Show Progress Dialog
            {
                try
                {
                    await SaveExamUpdates();
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }
            }
        }
        private void CloseForm(object sender, EventArgs e)
        {
            // The returned task is not awaited, so this handler returns before the closing
            // animation ends.
            Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(Navigation, true);
        }
        public async Task SaveExamUpdates()
        {
            // Only the Internet access state goes ahead; any other state, including local-only
            // access, reaches the alert below.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // CheckData returns either "OK" or the first failing message; the else branch
                // calls it again to get that message.
                if (CheckData() == "OK")
                {
                    // Marks are sent as the typed text, not as the parsed doubles.
                    // EscapeDataString keeps characters such as & or spaces from splitting the
                    // query, so "7.5" stays "7.5" but "a&b" becomes "a%26b".
                    string url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("DataFinder.aspx?dataFormat=MobileUpdateExamMarks&q1={0}&q2={1}&q3={2}&q4={3}&q5={4}&q6={5}&q7={6}&q8={7}&q9={8}&q10={9}&typ={10}&exid={11}&regno={12}", Uri.EscapeDataString(txtAss1.Text), Uri.EscapeDataString(txtAss2.Text), Uri.EscapeDataString(txtAss3.Text), Uri.EscapeDataString(txtAss4.Text), Uri.EscapeDataString(txtAss5.Text), Uri.EscapeDataString(txtAss6.Text), Uri.EscapeDataString(txtAss7.Text), Uri.EscapeDataString(txtAss8.Text), Uri.EscapeDataString(txtAss9.Text), Uri.EscapeDataString(txtAss10.Text), Uri.EscapeDataString(Preferences.Get("examstat", "Regular")), Uri.EscapeDataString(_EXID.ToString()), Uri.EscapeDataString(Preferences.Get("cur_regno", "-")));
                    // There is no request body; all data travels in the query string. The status
                    // code is not checked before reading the reply.
                    HttpResponseMessage res = await _client.PostAsync(url, null);

                    string Body = await res.Content.ReadAsStringAsync();
                    UserDialogs.Instance.Toast(Body);
                }
                else
                {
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
            // Preferences.Get returns a double here, and ToString then Parse turns it back into a
            // double. A missing key gives 0, so with no "max_3" stored, a Q3 mark of 5 yields
            // "Error! Maximum mark for Q3 is 0".
            double max1 = double.Parse(Preferences.Get("max_1", 0.0).ToString());
            double max2 = double.Parse(Preferences.Get("max_2", 0.0).ToString());
            double max3 = double.Parse(Preferences.Get("max_3", 0.0).ToString());
            double max4 = double.Parse(Preferences.Get("max_4", 0.0).ToString());
            double max5 = double.Parse(Preferences.Get("max_5", 0.0).ToString());
            double max6 = double.Parse(Preferences.Get("max_6", 0.0).ToString());
            double max7 = double.Parse(Preferences.Get("max_7", 0.0).ToString());
            double max8 = double.Parse(Preferences.Get("max_8", 0.0).ToString());
            double max9 = double.Parse(Preferences.Get("max_9", 0.0).ToString());
            double max10 = double.Parse(Preferences.Get("max_10", 0.0).ToString());


            // double.Parse throws on an empty or non-numeric entry, and that exception reaches the
            // caller of SaveExamUpdates, which shows it. Negative marks are not rejected.
            double q1 = double.Parse(txtAss1.Text);
            double q2 = double.Parse(txtAss2.Text);
            double q3 = double.Parse(txtAss3.Text);
            double q4 = double.Parse(txtAss4.Text);
            double q5 = double.Parse(txtAss5.Text);
            double q6 = double.Parse(txtAss6.Text);
            double q7 = double.Parse(txtAss7.Text);
            double q8 = double.Parse(txtAss8.Text);
            double q9 = double.Parse(txtAss9.Text);
            double q10 = double.Parse(txtAss10.Text);

            // Questions are checked in order from Q1 to Q10, and only the first failure is
            // reported. The comparison is strict, so with max1 = 10 a mark of 10 passes and 10.5
            // fails.
            if (max1 < q1)
            {
                return "Error! Maximum mark for Q1 is " + max1;
            }
            else if (max2 < q2)
            {
                return "Error! Maximum mark for Q2 is " + max2;
            }
            else if (max3 < q3)
            {
                return "Error! Maximum mark for Q3 is " + max3;
            }
            else if (max4 < q4)
            {
                return "Error! Maximum mark for Q4 is " + max4;
            }
            else if (max5 < q5)
            {
                return "Error! Maximum mark for Q5 is " + max5;
            }
            else if (max6 < q6)
            {
                return "Error! Maximum mark for Q6 is " + max6;
            }
            else if (max7 < q7)
            {
                return "Error! Maximum mark for Q7 is " + max7;
            }
            else if (max8 < q8)
            {
                return "Error! Maximum mark for Q8 is " + max8;
            }
            else if (max9 < q9)
            {
                return "Error! Maximum mark for Q9 is " + max9;
            }
            else if (max10 < q10)
            {
                return "Error! Maximum mark for Q10 is " + max10;

            }
            else
            {
                // SaveExamUpdates compares the result against this exact string.
                return "OK";
            }


        }
    }
}
