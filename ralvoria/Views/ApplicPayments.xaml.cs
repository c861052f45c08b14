/*
 * Lists an applicant's payments and starts new payments. Each time the page appears, it checks a
 * stored "formlock" preference and may disable the payment controls. It then posts the stored
 * applicant number to the admissions API and binds the returned JSON list to the payments view. A
 * separate path checks connectivity, posts a mobile payment request with a channel, a phone
 * number, a fixed amount and the applicant reference, and shows the server's raw reply.
 */
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ralvoria.Views
{
    public partial class ApplicPayments : ContentPage
    {
        public ApplicPayments()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Pushing the web viewer onto the navigation stack means going back returns here, and
        /// OnAppearing then reloads the list.
        /// </summary>
        private async void cmdNewPayment_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new WebsiteViewer("https://www.schoolpay.co.ug/payfees/default/select-channel", "Schoolpay"));
        }

        protected override async void OnAppearing()
        {
            // Only the exact string "1" locks the controls; a missing key defaults to "0" and
            // leaves them enabled.
            if (Preferences.Get("formlock", "0") == "1")
            {
                cmdNewPayment.IsEnabled = false;
                img_payment.IsEnabled = false;
            }
            // Disposing the loading dialog closes it once LoadPaymentsData returns, whether the
            // load succeeded or ended in an alert.
            using (Acr.UserDialogs.UserDialogs.Instance.Loading("Loading Payments..."))
            {
                await LoadPaymentsData();
            }

            base.OnAppearing();
        }
        /// <summary>
        /// The connectivity check comes first, so an offline attempt shows an alert and never
        /// reaches the HTTP call.
        /// </summary>
        async Task InitiatingPayment(string PayChannel, string PhoneNo)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("Initiating Mobile Payment..."))
                {
                    await MTNPayment(PhoneNo, PayChannel);
                }
            }
            else
            {
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }
        }
        /// <summary>
        /// The form is posted URL-encoded to the base address itself, since the relative path is
        /// empty. The reply body is shown whatever the status code; only thrown exceptions reach
        /// the catch.
        /// </summary>
        async Task MTNPayment(string PhoneNo,string Channel)
        {

            try
            {
                
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(MobileConfig.PaymentLink);
                    var values = new Dictionary<string, string>
                    {
                        { "channelCode",Channel},
                        { "phoneNumber", PhoneNo},
                       { "amount", "50000" },
                        { "studentReference",Preferences.Get("applic_no","-")}
                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync("", content);

                    var responseString = await response.Content.ReadAsStringAsync();
                    await DisplayAlert("NORNETOR Mobile", responseString, "Ok");

                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("NORNETOR Mobile", "No Approved Payments Found. Please pay and try again later.", "Ok");
            }
        }

        async Task LoadPaymentsData()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(MobileConfig.AdmissionsLink);
                        var values = new Dictionary<string, string>
   {
       { "op","ApplicantPayments" },
       { "applicNo",Preferences.Get("applic_no","0")},
   };
                        var content = new FormUrlEncodedContent(values);
                        var response = await client.PostAsync("api.aspx", content);

                        // On a non-success status the code shows a generic alert and leaves the
                        // previously bound list unchanged.
                        if (response.IsSuccessStatusCode)
                        {
                            var responseString = await response.Content.ReadAsStringAsync();
                            // Malformed JSON throws here. A body of "null" gives null, and the
                            // List copy then throws ArgumentNullException. The catch below handles
                            // both cases.
                            var payments = JsonConvert.DeserializeObject<List<SchoolPayPaymentModel>>(responseString);
                            lv_payments.FlowItemsSource = new List<SchoolPayPaymentModel>(payments);
                        }
                        else
                        {
                            await DisplayAlert("NORNETOR Mobile ", "A Problem Occured", "OK" );
                        }
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("NORNETOR Mobile", "No Payments Found", "OK" );
                }
            }
            else
            {
                await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
            }
        }
    }
}
