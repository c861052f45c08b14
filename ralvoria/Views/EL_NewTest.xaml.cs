/*
 * Shows a form for creating or editing a test and sends it to the campus web API. The constructor
 * fills the text, deadline and time pickers from values kept in Preferences, turning stored
 * 24-hour times into picker labels. The button asks for confirmation, then Submit sends a NewTest
 * or EditTest request; the choice depends on whether "cwid" holds an id. After a successful send
 * the button becomes "Close", and the next press leaves the page. OnDisappearing clears the stored
 * edit values so the next visit starts as a new test.
 */
using System;
using Xamarin.Forms;
using System.Net.Http;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;

namespace ralvoria.Views
{
    public partial class EL_NewTest : ContentPage
    {
        /// <summary>
        /// One client is shared by every submission made from this page.
        /// </summary>
        HttpClient _client = new HttpClient();

        public EL_NewTest()
        {
            InitializeComponent();

            // An exception here, such as an unparsable "cw_date", skips the remaining steps, so
            // the time pickers keep whatever selection they already had.
            try
            {
                ralvoria.Libraries.EL_Headers eL_Headers = new Libraries.EL_Headers();
                lbl_headerText.Text = eL_Headers.class_header ?? "";

                // The default instruction text is used when no test text has been stored yet.
                txtTitle.Text = Preferences.Get("cw_text", "Download the test attached and attempt and per the instructions");
                // "cw_date" is month first (MM-dd-yyyy, as EL_TestList stores it), read the same on
                // any phone culture.
                txtDeadline.Date = DateTime.Parse(Preferences.Get("cw_date", DateTime.Today.ToString("MM-dd-yyyy")), System.Globalization.CultureInfo.InvariantCulture);

                string st, et;
                et = Preferences.Get("e_time", "05:00 PM");
                st = Preferences.Get("s_time", "09:00 AM");

                // Stored times are matched by their 24-hour text, e.g. "17:30:00" becomes "05:30
                // PM", one branch per picker item; anything unmatched, including the empty string
                // left by OnDisappearing, falls back to the first default.
                if (et.Contains("17:00:00"))
                {
                    et = "05:00 PM";
                }
                else if (et.Contains("17:30:00"))
                {
                    et = "05:30 PM";
                }
                else if (et.Contains("18:00:00"))
                {
                    et = "06:00 PM";
                }
                else if (et.Contains("18:30:00"))
                {
                    et = "06:30 PM";
                }
                else if (et.Contains("19:30:00"))
                {
                    et = "07:30 PM";
                }
                else
                {
                    et = "05:00 PM";
                }

                if (st.Contains("09:00:00"))
                {
                    st = "09:00 AM";
                }
                else if (st.Contains("09:30:00"))
                {
                    st = "09:30 AM";
                }
                else if (st.Contains("10:00:00"))
                {
                    st = "10:00 AM";
                }
                else if (st.Contains("10:30:00"))
                {
                    st = "10:30 AM";
                }
                else if (st.Contains("11:00:00"))
                {
                    st = "11:00 AM";
                }
                else
                {
                    st = "09:00 AM";
                }

                txtStartTime.SelectedItem = st;
                txtEndTime.SelectedItem = et;

            }
            catch (Exception)
            {

            }

        }

        private async void cmdAddNew_Clicked(object sender, EventArgs e)
        {
            // The same button both submits and closes; its text decides which.
            if (cmdAddNew.Text != "Close")
            {
                var answer = await DisplayAlert("Test Submission", "Do you want to submit this test?", "Yes", "No");

                if (answer)
                {
                    try
                    {
                        // The loading overlay stays up until Submit returns, including while
                        // Submit's result alert is showing.
                        using (UserDialogs.Instance.Loading("Uploading Test..."))
                        {

                            // A "cwid" of "0" means a new test; any other value is the id of the
                            // test being edited and is sent as the id parameter.
                            if (Preferences.Get("cwid", "0").ToString() == "0")
                            {
                                //new
                                await Submit("NewTest");
                            }
                            else
                            {
                                //edit
                                await Submit("EditTest");

                                // Resetting the stored edit values happens only on the edit path
                                // and only once the edit is saved (the button then reads "Close"),
                                // so a retry after a failed save is still this edit.
                                if (this.cmdAddNew.Text == "Close")
                                {
                                    Preferences.Set("cwid", "0");
                                    Preferences.Set("cw_text", "");
                                    Preferences.Set("s_time", "");
                                    Preferences.Set("e_time", "");
                                }
                            }

                        }
                    }
                    catch (Exception)
                    {
                        // Any exception escaping the block above ends in a NewTest submission,
                        // made outside the loading overlay.
                        await Submit("NewTest");
                    }
                }
            }
            else
            {
                // Leaving the page runs OnDisappearing, which clears the stored edit values.
                await this.Navigation.PopAsync();
            }
        }

        private async System.Threading.Tasks.Task Submit(string op)
        {
            // Without internet access nothing is sent; the popup appears only while the "internet"
            // preference is unset.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string stime = "",etime="";

                    // Removing the suffix leaves start labels as 24-hour text, e.g. "09:30 AM"
                    // becomes "09:30"; end labels need the mapping below.
                    stime = txtStartTime.SelectedItem.ToString().Replace(" AM", "");
                    etime = txtEndTime.SelectedItem.ToString().Replace(" PM","");

                    // Afternoon labels are moved to 24-hour time, e.g. "06:30 PM" becomes "06:30"
                    // and then "18:30".
                    if (etime == "05:00")
                    {
                        etime = "17:00";
                    }
                    else if (etime == "05:30")
                    {
                        etime = "17:30";
                    }
                    else if (etime == "06:00")
                    {
                        etime = "18:00";
                    }
                    else if (etime == "06:30")
                    {
                        etime = "18:30";
                    }

                    // The request is a GET whose query carries op as data. The deadline uses the
                    // same MM-dd-yyyy form as "cw_date"; only the question text is escaped.
                    var url = Libraries.MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("staff_api.aspx?data={3}&cid={0}&question={1}&deadline={2}&id={4}&start_time={5}&end_time={6}", Preferences.Get("cid", "0"), Uri.EscapeDataString(txtTitle.Text ?? ""), txtDeadline.Date.ToString("MM-dd-yyyy"),op, Preferences.Get("cwid", "0"),stime,etime);

                    var content = await _client.GetStringAsync(url);

                    // These steps run only when the request succeeds, so the button changes to
                    // "Close" only after a response arrives.
                    Preferences.Set("test_json", content);
                    await DisplayAlert("NORNETOR Mobile", content, "OK");
                    this.cmdAddNew.Text = "Close";
                    this.cmdAddNew.BackgroundColor = Color.Red;

                }
                catch (Exception ex)
                {
                    // A network failure or an empty picker selection lands here; the button keeps
                    // its text, so the user can press it again to retry.
                    await DisplayAlert("NORNETOR Mobile", "Error!"+ex.Message, "OK");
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

        protected override void OnDisappearing()
        {
            // The empty times fall to the default picker labels the next time the constructor
            // runs.
            Preferences.Set("cwid", "0");
            Preferences.Set("cw_text", "");
            Preferences.Set("s_time", "");
            Preferences.Set("e_time", "");
            base.OnDisappearing();
        }
    }
}
