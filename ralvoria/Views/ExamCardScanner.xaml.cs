/*
 * Scans exam cards with a camera barcode view, shows each result and opens a details popup for it,
 * and uploads the stored student list as exam attendance. The "pop_details" preference acts as a
 * latch: a scan opens the popup only while it is "-", then sets it to "YES", and the close button
 * resets it. Scanning runs while the page is shown, and a button pauses or resumes it. The upload
 * posts the "stud_list" preference as JSON to a request built from other saved preferences.
 */
using Acr.UserDialogs;
using ralvoria.Libraries;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Net.Http;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExamCardScanner : ContentPage
    {
        public ExamCardScanner()
        {
            InitializeComponent();

            // The label and navigation are touched only inside a main-thread invoke, because both
            // are UI work.
            zxing.OnScanResult += (result) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    lblresult.Text = result.Text;

                    // While the latch is "YES", further scans only refresh the label, so repeated
                    // reads do not stack popups.
                    if (Preferences.Get("pop_details", "-") == "-")
                    {
                        // Card text that is not a number matches no card (-1), so the popup says so.
                        Navigation.PushPopupAsync(new pop_exam_card_details(int.TryParse(lblresult.Text, out int cardno) ? cardno : -1));
                        Preferences.Set("pop_details", "YES");
                    }
                });
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Scanning starts each time the page appears and stops in OnDisappearing, so the
            // camera is not scanning while another page covers this one.
            zxing.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            zxing.IsScanning = false;
            base.OnDisappearing();
        }

        private void cmdClose_Clicked(object sender, EventArgs e)
        {
            // Clearing the latch lets the next visit to this page open a popup again.
            Preferences.Set("pop_details", "-");
            Navigation.PopAsync();
        }

        private async void cmdAttendance_Clicked(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Updating Clearance Data..."))
            {
                try
                {
                    // The base address depends on the saved campus; free-text values in the query
                    // are escaped with Uri.EscapeDataString, while codes and ids are inserted as
                    // stored.
                    string WebAddress = MobileConfig.GetWebAddress(Preferences.Get("campus", "-"));

                    string Request = WebAddress + $"DataFinder.aspx?dataFormat=RecordExamAttendance&acad={Preferences.Get("acadyear", "-")}&sem={Preferences.Get("semester", "0")}&invig_code={Preferences.Get("userno", "-")}&invig_name={Uri.EscapeDataString(Preferences.Get("username", "-"))}&room_no={Uri.EscapeDataString(Preferences.Get("cur_room", "-"))}&SID={Preferences.Get("SID", "0")}&deviceid={Preferences.Get("phone_id", "-")}&device_type={Uri.EscapeDataString(DeviceInfo.Name ?? "")}&prog={Uri.EscapeDataString(Preferences.Get("prog", "-"))}";


                    var httpClient = new HttpClient();

                    // The body is the saved list as-is, or an empty string when none is stored.
                    var content = new StringContent(Preferences.Get("stud_list", ""), Encoding.UTF8, "application/json");

                    var response = await httpClient.PostAsync(Request, content);

                    // A non-success status shows nothing, and the loading dialog closes when the
                    // using block ends.
                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();

                        // Once the server has taken the list, the next exam starts from an empty one.
                        if (responseContent.Contains("Success")) Preferences.Set("stud_list", null);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UserDialogs.Instance.Alert(responseContent);
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as a network error, is only reported, and the saved list
                    // is left unchanged.
                    UserDialogs.Instance.Alert("Error! [" + ex.Message + "]", "Data Upload Error");
                }
            }
        }

        private void cmdStop_Clicked(object sender, EventArgs e)
        {
            // The button text doubles as state: "STOP" pauses and hides the scanner, and "RESUME"
            // shows it and scans again.
            if (cmdStop.Text.Contains("STOP"))
            {
                zxing.IsScanning = false;
                zxing.IsVisible = false;
                cmdStop.Text = "RESUME SCANNING";
                cmdStop.BackgroundColor = Color.FromHex("#0EAE8A");
            }
            else 
            {
                zxing.IsVisible = true;
                zxing.IsScanning = true;
                cmdStop.Text = "STOP SCANNING";
                cmdStop.BackgroundColor = Color.Red;
            }
            
        }
    }
}
