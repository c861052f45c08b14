/*
 * Lets staff create or edit a live lecture for the course held in app preferences. When the stored
 * "lid" is not "0", the constructor treats the page as an edit and fills the fields from values
 * left in preferences. Otherwise it starts a new lecture. The button sends every field to the
 * campus web API as a GET query, and a successful reply turns it into a CLOSE button that
 * dismisses the modal page.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_LiveLectureEditor : ContentPage
    {
        System.Net.Http.HttpClient _client = new System.Net.Http.HttpClient();
        public EL_LiveLectureEditor()
        {
            InitializeComponent();

            lbl_headerText.Text = Preferences.Get("acad", "-") + "\n" + Preferences.Get("course_id", "-") + " :: " + Preferences.Get("course_name", "-");

            // A "lid" of "0" means a new lecture; any other value is the lecture being edited and
            // is later sent as the id parameter.
            if (Preferences.Get("lid", "0") != "0")
            {
                txtTitle.Text = Preferences.Get("txtTitle","");
                txtComments.Text = Preferences.Get("txtComments", "");
                txtDateTime.Text = Preferences.Get("txtDateTime", "");
                txtRecordedLink.Text = Preferences.Get("txtRecordedLink", "");
            }
            else
            {
                // A new lecture's date field starts at today; an edit keeps the stored date.
                txtDateTime.Text = DateTime.Today.ToString("ddd dd MMMM, yyyy");
            }
        }

        protected override void OnDisappearing()
        {
            // Resetting "lid" to "0" returns the next opening to new-lecture mode; without it a
            // later new lecture would be sent with the old id.
            Preferences.Set("lid", "0");
            Preferences.Set("txtTitle", "");
            Preferences.Set("txtComments", "");
            Preferences.Set("txtDateTime", "");
            Preferences.Set("txtRecordedLink", "");
            base.OnDisappearing();
        }

        private async void cmdAddNew_Clicked(object sender, EventArgs e)
        {
            // One button both submits and closes; its text becomes "CLOSE" only after the server
            // reports success, so a failed submission can be retried.
            if (cmdAddNew.Text != "CLOSE")
            {
                using (var dialog = UserDialogs.Instance.Loading("Creating Lecture..."))
                {
                    await LiveLectureEditor();
                }
            }
            else
            {
              
                await Navigation.PopModalAsync();
            }
        }
        protected async Task LiveLectureEditor()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // The free-text fields are escaped with Uri.EscapeDataString, and a null field
                    // is sent as empty; cid, username and lid go in unescaped.
                    var url = ralvoria.Libraries.MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) +
                    String.Format("staff_api.aspx?data={0}&cid={1}&title={2}&comments={3}&date_time={4}&stored_link={5}&username={6}&id={7}",
                        "LiveLectureEditor",
                        Preferences.Get("cid","0"),
                        Uri.EscapeDataString(txtTitle.Text ?? ""),
                        Uri.EscapeDataString(txtComments.Text ?? ""),
                        Uri.EscapeDataString(txtDateTime.Text ?? ""),
                        Uri.EscapeDataString(txtRecordedLink.Text ?? ""),
                        Preferences.Get("username", "-"),
                        Preferences.Get("lid","0"));

                    var reply = await _client.GetStringAsync(url);

                    var msg_text = "";

                    // Success is judged only by substrings, so a reply such as "Updates saved"
                    // gives the update message; any other reply keeps the submit button.
                    if (reply.Contains("Added"))
                    {
                        msg_text = "Live Lecture Added Successfully";
                        cmdAddNew.Text = "CLOSE";
                        cmdAddNew.BackgroundColor = Color.Red;
                    }else
                    if(reply.Contains("Updates"))
                    {
                        msg_text = "Lecture Updated Successfully";
                        cmdAddNew.Text = "CLOSE";
                        cmdAddNew.BackgroundColor = Color.Red;
                    }
                    else
                    {
                        msg_text = "Error! Please check your data and try again";
                    }

                    UserDialogs.Instance.Alert(msg_text);
                }
                catch (Exception ex)
                {
                    // Failures from the request, such as a network error, are shown as the
                    // exception's message.
                    UserDialogs.Instance.Alert(ex.Message);
                }
            }
            else if (Preferences.Get("internet", "-") == "-")
            {
                // This popup appears only while the "internet" preference is unset; otherwise an
                // offline tap does nothing.
                await Navigation.PushPopupAsync(new pop_nointernet());
            }
        }
    }
}
