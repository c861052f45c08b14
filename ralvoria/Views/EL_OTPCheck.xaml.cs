/*
 * Sends a one-time code by SMS or email to the phone number or email address stored in
 * Preferences, then checks the typed code against it before opening one of two pages. The send and
 * check handlers share state only through the "OTP" preference: sending writes a new code there,
 * and a successful check replaces it. The string passed to the constructor picks which page opens
 * after a match. The two checkboxes choose the channel, and email is used whenever SMS is
 * unchecked.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Security.Cryptography;
using Xamarin.Forms;
using Xamarin.Essentials;
using Acr.UserDialogs;
using ralvoria.Libraries;
using Rg.Plugins.Popup.Extensions;

namespace ralvoria.Views
{
    public partial class EL_OTPCheck : ContentPage
    {
        /// <summary>
        /// Any value other than "Results" sends a successful check to the staff allocations page.
        /// </summary>
        string op = "Results";
        HttpClient _client = new HttpClient();

        public EL_OTPCheck(string ops)
        {
            InitializeComponent();
            op = ops;
        }

        private static string NewOtp()
        {
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] bytes = new byte[4];
                rng.GetBytes(bytes);
                uint value = BitConverter.ToUInt32(bytes, 0);
                // The modulo gives 0 to 89998, so codes run from 10000 to 99998 and always have
                // five digits; for example, 100000 % 89999 = 10001, which yields "20001".
                return (10000 + value % 89999).ToString();
            }
        }

        private async void cmdNewMessage_Clicked(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Sending OTP Code...", null, null, true))
            {
                string msg, otp = NewOtp();
                string myPhone = Preferences.Get("phone", "-");

                // The code is stored before the phone check, so a request with no phone number
                // still replaces the previously stored code.
                Preferences.Set("OTP", otp);

                if (myPhone == "-")
                {
                    UserDialogs.Instance.Alert("Sorry! You have no valid Phone No. Please call 0700000000 for Support");
                    return;
                }

                if (cb_sms.IsChecked)
                {
                    msg = "NORNETOR Mobile OTP Code: " + otp;
                    string result = await SMSSenderDLL.SendSMS("Academica ERP Security", msg, myPhone);

                    // Any reply containing "Error" anywhere counts as a failed send.
                    if (!result.Contains("Error"))
                    {
                        // Math.Min keeps Substring within range when the number is shorter than
                        // eight characters.
                        UserDialogs.Instance.Toast("OTP Code Sent to [ " + myPhone.Substring(0, Math.Min(8, myPhone.Length)) + ".... ]");                        
                    }
                    else
                    {
                        UserDialogs.Instance.Alert("SMS Error. Code not sent. Please try again");
                    }
                }
                else
                {
                    await SendMailOTP("NORNETOR Mobile OTP Code: " + otp);
                }
            }
        }

        private async void cmdCheckCode_Clicked(object sender, EventArgs e)
        {
            // "-" is the stored default before any code was requested; it never grants access.
            if (Preferences.Get("OTP", "-") != "-" && Preferences.Get("OTP", "-") == txtOTPCode.Text)
            {
                // Swapping in a fresh code means the code just typed no longer matches on a second
                // press.
                Preferences.Set("OTP", NewOtp());
                // The date is stored as day-month-year text.
                Preferences.Set("AuthDate", DateTime.Today.ToString("dd-MM-yyyy"));

                UserDialogs.Instance.Toast("Access Granted");

                if (op == "Results")
                {
                    await Navigation.PushAsync(new TeachingAllocation());
                }
                else
                {
                    await Navigation.PushAsync(new EL_StaffAllocations());
                }
            }
            else
            {
                UserDialogs.Instance.Alert("Access Denied. Invalid OTP Code");
            }
        }

        private void cb_sms_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Unchecking a box does not check the other one, so both can end up unchecked, and
            // sending then falls to the email branch.
            if (cb_sms.IsChecked)
            {
                cb_email.IsChecked = false;
            }
        }

        private void cb_email_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (cb_email.IsChecked)
            {
                cb_sms.IsChecked = false;
            }
        }

        protected async System.Threading.Tasks.Task SendMailOTP(string OTPMessage)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string url, subject = "NORNETOR Mobile OTP Code";

                    // The address starts with the campus-specific base and carries the recipient,
                    // subject and message as query values of a GET request.
                    url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + String.Format("DataFinder.aspx?dataFormat=send_email&receipient={0}&subject={1}&message={2}",
                        Preferences.Get("email", "-"), subject,OTPMessage);

                    string result = await _client.GetStringAsync(url);

                    if (!result.Contains("Error"))
                    {
                        string email = Preferences.Get("email", "-");
                        UserDialogs.Instance.Toast("OTP Code Sent to [ " + email.Substring(0, Math.Min(8, email.Length)) + ".... ]");                        
                    }
                    else
                    {
                        UserDialogs.Instance.Alert("Email Error. Code not sent. Please try again");
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from building or sending the request is shown as an alert
                    // rather than propagating out of the click handler.
                    await DisplayAlert("Error!", ex.Message ?? "", "OK");
                }
            }
            else
            {
                // Without internet, the popup appears only while the "internet" preference is
                // missing; otherwise the method returns silently.
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
        }
    }
}
