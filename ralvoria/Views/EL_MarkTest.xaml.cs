/*
 * Shows a form for a test score and comments, prefilled from the eval_comments and test_score
 * preferences, with the header from EL_Headers. After the user confirms, Submit sends both values
 * with tsid as a GET query to the campus staff API and shows the server's reply. A successful
 * upload turns the button into a red Close button that pops the page. Leaving the page resets the
 * three preferences.
 */
using ralvoria.Libraries;
using System;
using System.Net.Http;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Extensions;
using Acr.UserDialogs;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_MarkTest : ContentPage
    {
        HttpClient _client = new HttpClient();

        public EL_MarkTest()
        {
            InitializeComponent();

            Libraries.EL_Headers headers = new Libraries.EL_Headers();
            this.lbl_headerText.Text = headers.class_header ?? "";

            txtComments.Text = Preferences.Get("eval_comments", "");
            txtScore.Text = Preferences.Get("test_score", "0");
        }

        private async void cmdAddNew_Clicked(object sender, EventArgs e)
        {
            // The button text acts as state: it reads "Close" only after a successful upload, so a
            // later tap goes back instead of sending again.
            if(cmdAddNew.Text != "Close")
            {
                bool answer = await DisplayAlert("Test Scores", "Do you want to submit this score?", "Yes", "No");

                if (answer == true)
                {
                    try
                    {
                        using (UserDialogs.Instance.Loading("Uploading Test Scores...")) { await Submit(); }
                    }
                    catch (Exception) { await Submit(); }
                }
            }
            else
            {
                await Navigation.PopAsync();
            }
        }

        private async Task Submit()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // Each value is escaped so spaces or "&" in comments cannot split the query;
                    // tsid is sent as cid and defaults to "0".
                    string address = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + "staff_api.aspx?data=MarkTest" + String.Format("&cid={0}&comments={1}&score={2}", Uri.EscapeDataString(Preferences.Get("tsid", "0") ?? ""), Uri.EscapeDataString(txtComments.Text ?? ""), Uri.EscapeDataString(txtScore.Text ?? ""));
                    string respond = await _client.GetStringAsync(address);
                    await DisplayAlert("NORNETOR Mobile", respond, "OK");

                    this.cmdAddNew.Text = "Close";
                    this.cmdAddNew.BackgroundColor = Color.Red;
                }
                catch (Exception ex)
                {
                    await DisplayAlert("NORNETOR Mobile", "Error!" + ex.Message, "OK");
                }
            }
            else
            {
                // The popup appears only while the "internet" preference is unset ("-"); otherwise
                // an offline tap gives no feedback.
                if(Preferences.Get("internet","-") == "-")
                {
                    await this.Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
        }
        protected override void OnDisappearing()
        {
            // This runs on every disappearance, so the values are cleared even when nothing was
            // uploaded.
            Preferences.Set("tsid", "0");
            Preferences.Set("eval_comments", "");
            Preferences.Set("test_score", "0");

            base.OnDisappearing();
        }
    }
}
