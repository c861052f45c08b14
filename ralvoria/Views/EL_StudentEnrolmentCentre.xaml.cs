/*
 * Shows the students enrolled in the current class for a chosen status and lets staff contact them
 * one at a time or all at once. RefreshAllocations requests the list from the campus staff API and
 * stores the raw JSON in the "stud_enrolment_json" preference. RefreshData then deserializes that
 * cached string into the flow list, optionally filtered by name. Changing the status clears the
 * cache before fetching, and the bulk SMS button reads its numbers from the same cache. For the
 * Student role, the status picker and bulk SMS button are hidden and the chat option is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_StudentEnrolmentCentre : ContentPage
    {
        /// <summary>
        /// One client is reused for every fetch made by this page.
        /// </summary>
        HttpClient _client = new HttpClient();
        public EL_StudentEnrolmentCentre()
        {
            InitializeComponent();
            //Filter Items
            txt_status.SelectedIndex = 0;

            //Headers
            EL_Headers header = new EL_Headers();
            // A missing header leaves the label empty instead of null.
            lbl_headerText.Text = header.class_header ?? "";


            //set labels
            if (Preferences.Get("role", "-") == "Student")
            {
                // Students cannot change the status filter or text the whole list, so they see
                // only the list for the initial status.
                txt_status.IsVisible = false;
                cmdSendSMS.IsVisible = false;

            }


        }
        /// <summary>
        /// The loading dialog is disposed as soon as the fetch ends, and the pull-to-refresh
        /// spinner is stopped only after that.
        /// </summary>
        private async void lv_studentlist_Refreshing(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Loading...", null, null, true, null))
            {
                await RefreshAllocations();

            }
            lv_studentlist.IsRefreshing = false;
        }

        /// <summary>
        /// Fetches only when online, and the cache is overwritten only on success. Offline, the
        /// list is not redrawn, and the no-internet popup appears only while the "internet"
        /// preference is still unset ("-").
        /// </summary>
        protected async Task RefreshAllocations()
        {

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                //Pick from the server
                try
                {
                    //Fill data from API                    
                    string url = "" + MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + "staff_api.aspx?data=StudentEnrolment&cid=" + Preferences.Get("cid", "-") + "&stat=" + txt_status.SelectedItem.ToString() + "";

                    // The body is cached exactly as received, and RefreshData parses it later.
                    var json = await _client.GetStringAsync(url);
                    Preferences.Set("stud_enrolment_json", json);
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }
                // This runs even when the request fails, so the cached list is shown instead: the
                // last one of this status, or none when the status was just changed.
                RefreshData(null);
            }
            else
            {
                //check for Internet connection
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet(), true);
                }

            }
        }

        /// <summary>
        /// A null searchText shows the whole cached list with a toast. Any other text keeps
        /// students whose name contains it, ignoring case: "ann" matches "JOANNE". An empty string
        /// matches everyone and shows no toast.
        /// </summary>
        private void RefreshData(string searchText)
        {
            try
            {
                if (searchText != null)
                {
                    List<EL_StudentModel> items = JsonConvert.DeserializeObject<List<EL_StudentModel>>(Preferences.Get("stud_enrolment_json", "[]"));
                    // An entry whose stud_name is null makes this throw, which empties the list
                    // below.
                    items = items.Where(c => c.stud_name.ToUpper().Contains(searchText.ToUpper())).ToList();
                    lv_studentlist.FlowItemsSource = items;

                }
                else
                {
                    UserDialogs.Instance.Toast("Showing ALL students");
                    List<EL_StudentModel> items = JsonConvert.DeserializeObject<List<EL_StudentModel>>(Preferences.Get("stud_enrolment_json", "[]"));
                    lv_studentlist.FlowItemsSource = items;
                }

            }
            catch (Exception)
            {
                // If the cache cannot be parsed or filtered, an empty list is shown rather than
                // stale items.
                lv_studentlist.FlowItemsSource = null;
            }


        }

        /// <summary>
        /// Each option is matched by its exact label, so Cancel falls through without acting. Any
        /// exception from launching or navigating is reported in one alert.
        /// </summary>
        private async void lv_studentlist_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var student = (EL_StudentModel)e.Item;
                //display options

                string chat_option = "Start Chat";
                //student cannot message students
                if (Preferences.Get("role", "-") == "Student")
                {
                    // A null button is left out of the action sheet, so students never see Start
                    // Chat.
                    chat_option = null;
                }

                string action = await DisplayActionSheet("Student Interactions", "Cancel", null, "Send SMS", "Initiate Call", chat_option, "Send Email");
                if (action.ToString() == "Initiate Call")
                {
                    await Launcher.OpenAsync(new Uri("tel:" + student.stud_phone));
                }//Send Email
                else if (action.ToString() == "Send Email")
                {

                    // "-" is the value stored when a student has no email.
                    if (student.stud_email == "-")
                    {
                        await DisplayAlert("Email Error!", "Sorry! Student has no valid Email", "OK");
                        return;

                    }
                    await Launcher.OpenAsync(new Uri("mailto:" + student.stud_email));
                }
                else if (action.ToString() == "Start Chat")
                {

                    await Navigation.PushAsync(new EL_IndividualChat(student.stud_reg_no, student.stud_name));

                }//Send SMS
                else if (action.ToString() == "Send SMS")
                {
                    // The prompt returns null on Cancel, which leads to the "no message" alert.
                    string messageData = await DisplayPromptAsync("Enter Message to\n " + student.stud_name, "Message", "OK", "Cancel");
                    if (messageData != null)
                    {
                        using (UserDialogs.Instance.Loading("Sending SMS...", null, null, true, null))
                        {
                            // The sender's username is appended to the text, so the message "Hi"
                            // from user "jdoe" goes out as "Hi - By jdoe".
                            var resp = await SMSSenderDLL.SendSMS(Preferences.Get("username", "Lecturer"), messageData + " - By " + Preferences.Get("username", "Lecturer"), student.stud_phone);
                            // The SMS sender's response string is shown as-is.
                            Acr.UserDialogs.UserDialogs.Instance.Toast(resp);

                        }

                    }
                    else
                    {
                        Acr.UserDialogs.UserDialogs.Instance.Alert("Sorry! No message specified");
                    }

                }

            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert("Error! " + ex.Message);

            }

        }
        private async void txt_status_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The cached list is of the previous status (or class): it is neither shown nor texted
            // as this status's students unless this status's fetch succeeds.
            Preferences.Set("stud_enrolment_json", "[]");
            lv_studentlist.FlowItemsSource = null;
            await RefreshAllocations();
        }

        /// <summary>
        /// The numbers come from the cached list, which is what the current status's last
        /// successful fetch returned.
        /// </summary>
        private async void cmdSendSMS_Clicked(object sender, EventArgs e)
        {
            string messageData = await DisplayPromptAsync("Enter Message to\n " + txt_status.SelectedItem.ToString() + " Students", "Message", "OK", "Cancel");
            //pick phone numbers
            List<EL_StudentModel> items = JsonConvert.DeserializeObject<List<EL_StudentModel>>(Preferences.Get("stud_enrolment_json", "[]"));
            List<string> myNumbers = new List<string>();
            string[] numbers = null;
            foreach (var student in items)
            {
                // Numbers of 8 characters or fewer are skipped, so "0712345678" is kept and the
                // "-" placeholder is dropped.
                if (student.stud_phone.Length > 8)
                {
                    myNumbers.Add(student.stud_phone);
                }

            }
            numbers = myNumbers.ToArray();

            if (messageData != null)
            {
                // The numbers become a single comma-separated string, such as
                // "0711111111,0722222222". If no number qualifies, this string is empty.
                string numbersNow = String.Join(",", numbers);
                // The sending dialog shows only while the message goes out, not over the prompt.
                using (UserDialogs.Instance.Loading("Sending SMS...", null, null, true, null))
                {
                    var resp = await SMSSenderDLL.SendSMS(Preferences.Get("username", "Lecturer"), messageData + " - By " + Preferences.Get("username", "Lecturer"), numbersNow);
                    Acr.UserDialogs.UserDialogs.Instance.Toast(resp);
                }

            }
            else
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert("Sorry! No message specified");
            }
        }



        /// <summary>
        /// Cancelling the prompt yields null, so the full list is shown again.
        /// </summary>
        private async void cmdSearch_Clicked(object sender, EventArgs e)
        {
            //get search data

            string searchData = await DisplayPromptAsync(txt_status.SelectedItem.ToString() + " Student Search", "Enter Student Name", "OK", "Cancel");
            RefreshData(searchData);
        }
    }
}
