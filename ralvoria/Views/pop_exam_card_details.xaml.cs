/*
 * Shows one exam card's details, looked up by its regid in a JSON list of cards cached in
 * Preferences, and records the student's attendance. The id given to the constructor is kept in a
 * field and used again by every lookup. The offline path adds the student's reg number and script
 * number to a text list held in the "stud_list" preference. The online path sends the same data in
 * a single HTTP GET to the campus web address.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;

using Acr.UserDialogs;

using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;

using ralvoria.Model;
using ralvoria.Libraries;

using Xamarin.Essentials;

using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Linq;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pop_exam_card_details : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Card regid passed to the constructor. OnAppearing, RecordAttendanceOffline and
        /// RecordAttendance all filter the cached cards by it.
        /// </summary>
        int cardid;
        public pop_exam_card_details (int cardno)
        {
            InitializeComponent();
            cardid = cardno;
            // Room number comes from the "cur_room" preference, or "-" if none is set.
            // RecordAttendance later sends this text to the server.
            txt_room_no.Text = Preferences.Get("cur_room", "-");
        }

        protected override void OnAppearing()
        {
            try
            {
                // Cached cards are stored as a JSON array; the "[]" default gives an empty list.
                // No card with this regid makes matches[0] throw, which the catch turns into
                // the alert.
                var cards = new List<ExamCardDataModel>(JsonConvert.DeserializeObject<List<ExamCardDataModel>>(Preferences.Get("exam_card_data", "[]")));
                var matches = cards.Where(a => a.regid == cardid).ToList();

                txt_student_name.Text = matches[0].stud_name;
                txt_cleared_by.Text = matches[0].Teller;
                txt_date_cleared.Text = matches[0].DateClear;
                txt_regno.Text = matches[0].stud_reg_no;
                txt_prog_session.Text = matches[0].prog;
                txt_clear_stat.Text = matches[0].clear_status;
                txt_fees_balance.Text = matches[0].curr_balance;
                txt_cardno.Text = matches[0].regid.ToString();


                // The campus picks the photo server. The default here is "Main Campus", while
                // RecordAttendance defaults to "-".
                string cur_campus = Preferences.Get("campus", "Main Campus");

                img_profilepic.Source = "no_photo.png";
                // The photo address is the campus photo address, then the reg number, then
                // "_photo.jpg". For reg number A1 the address ends in "A1_photo.jpg".
                img_profilepic.Source = ImageSource.FromUri(
                    new Uri(MobileConfig.GetPhotoAddress(cur_campus)
                    + matches[0].stud_reg_no
                    + "_photo.jpg"));
            }
            catch (Exception)
            {
                // The alert is not awaited, so base.OnAppearing runs while it is still showing.
                UserDialogs.Instance.AlertAsync("Error! No Matching Card Found", null, null);
            }
            base.OnAppearing();
        }

        async void cmdClose_Clicked(System.Object sender, System.EventArgs e)
        {
            Preferences.Set("pop_details", "-");
            await Navigation.PopPopupAsync();
        }

        async void cmdAttendance_Clicked(System.Object sender, System.EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Posting Attendance..."))
            {
                // RecordAttendanceOffline contains no await, so it runs to its end before the
                // loading dialog is disposed.
                RecordAttendanceOffline();
            }
        }

        protected async void RecordAttendanceOffline()
     {
         try
         {
                    // Same lookup as OnAppearing. A missing card throws at matches[0], and the
                    // catch below shows the exception message.
                    var cards = new List<ExamCardDataModel>(JsonConvert.DeserializeObject<List<ExamCardDataModel>>(Preferences.Get("exam_card_data", "[]")));
                    var matches = cards.Where(a => a.regid == cardid).ToList();

                   // The card's academic year and semester are saved as preferences.
                   Preferences.Set("acadyear", matches[0].academicyr);
                   Preferences.Set("semester", matches[0].semester);

                   // "-" means the list is empty, so the first entry is written without a leading
                   // comma. After two students the value is
                   // {"regno":"A","scriptno":"1"},{"regno":"B","scriptno":"2"}, with no enclosing
                   // brackets.
                   if (Preferences.Get("stud_list", "-") == "-")
                   {
                       Preferences.Set("stud_list", "{\"regno\":\"" + txt_regno.Text + "\",\"scriptno\":\"" + txt_script_no.Text + "\"}");
                   }
                   else
                   {
                       // The quoted regno entry is looked for, so a regno inside a longer one does
                       // not skip the append. Each student is therefore added at most once.
                       if(!Preferences.Get("stud_list", "-").Contains("\"regno\":\"" + txt_regno.Text + "\""))
                       {
                            // A student already in the list keeps the first script number entered.
                            // A new script number for them is dropped.
                            Preferences.Set("stud_list", Preferences.Get("stud_list", "") + ",{\"regno\":\"" + txt_regno.Text + "\",\"scriptno\":\"" + txt_script_no.Text + "\"}");
                       }
                   }


                   // Shows the whole list built up so far, not just the entry just added.
                   UserDialogs.Instance.Alert(Preferences.Get("stud_list", "-"));
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert("Error! [" + ex.Message + "]");
            }
         }

        protected async Task RecordAttendance()
        {
            var httpClient = new HttpClient();

             var cards = new List<ExamCardDataModel>(JsonConvert.DeserializeObject<List<ExamCardDataModel>>(Preferences.Get("exam_card_data", "[]")));
             var matches = cards.Where(a => a.regid == cardid).ToList();
        
            string acadyear = matches[0].academicyr;
            string semester = matches[0].semester;
            
            // SID is sent as it is, or as "-" when unset.
            var ssid = Preferences.Get("SID", "-");
            var phone_id = Preferences.Get("phone_id", "-");
            // A device id is made once as a new GUID and stored, so every later request sends the
            // same id.
            if (phone_id == "-")
            {
                phone_id = Guid.NewGuid().ToString();
                Preferences.Set("phone_id", phone_id);
            }

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // The web address for the "campus" preference is the base that the
                    // DataFinder.aspx query is added to.
                    string local_address = MobileConfig.GetWebAddress(Preferences.Get("campus", "-"));

                    // Username, room, script number, device name and prog are URL-escaped, and a
                    // null text becomes an empty string. Reg number, year, semester, userno, SID
                    // and device id go into the URL unescaped.
                    string request = local_address + String.Format("DataFinder.aspx?dataFormat=RecordExamAttendance&regno={0}&acad={1}&sem={2}&invig_code={3}&invig_name={4}&room_no={5}&script_no={6}&SID={7}&deviceid={8}&device_type={9}&prog={10}",
                        txt_regno.Text, acadyear, semester, Preferences.Get("userno", "-"),
                        Uri.EscapeDataString(Preferences.Get("username", "-")),
                        Uri.EscapeDataString(txt_room_no.Text ?? ""), Uri.EscapeDataString(txt_script_no.Text ?? ""), ssid,
                        Preferences.Get("phone_id", "-"), Uri.EscapeDataString(DeviceInfo.Name ?? ""),
                   Uri.EscapeDataString(Preferences.Get("prog", "-")));

                    var attendanceRecord = await httpClient.GetStringAsync(request);
                    // The server's reply text is shown just as it arrives.
                    UserDialogs.Instance.Alert(attendanceRecord);
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }
            }
            else
            {
                // The no-internet popup opens only while the "internet" preference is still unset
                // ("-"). Otherwise nothing is sent and nothing is shown.
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }

        }
    }
}
