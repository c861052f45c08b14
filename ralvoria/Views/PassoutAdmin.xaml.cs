/*
 * A page for browsing student passouts by academic year, semester and status, and for acting on
 * them. RefreshPassoutData fetches the list from the campus web endpoint and stores the raw JSON
 * in the "studpassouts" preference. DisplayPassoutList then reads that cached string and filters
 * it by the year and semester pickers, so every refresh must finish before the redisplay. Tapping
 * an item opens one of two action sheets, chosen by the item's usr_roles. Each action sends a
 * request, then refreshes the cache and the list.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Newtonsoft.Json;
using System.Linq;
using Acr.UserDialogs;
using Xamarin.Essentials;
using ralvoria.Model;
using ralvoria.Libraries;

namespace ralvoria.Views
{
    public partial class PassoutAdmin : ContentPage
    {
        /// <summary>
        /// A single client serves every request made by this page.
        /// </summary>
        HttpClient _client = new HttpClient();

        public PassoutAdmin()
        {
            InitializeComponent();
            try
            {
                // The academic year starts in July, so months 1 to 6 belong to the year that began
                // the previous calendar year. For example, a month of 3 in year Y gives yr = Y-1,
                // and the first entry becomes "Y-1/Y".
                int yr = System.DateTime.Today.Year;

                if (System.DateTime.Today.Month < 7)
                    yr -= 1;

                // Adds five years, newest first, so index 0 is the current academic year.
                for (int i = 0; i < 5; i++)
                {
                    txt_acadyear.Items.Add(string.Format("{0}/{1}", (yr - i), (yr - i + 1).ToString()));
                }

                txt_acadyear.SelectedIndex = 0;
                txt_status.SelectedIndex = 0;

                // Later code reads the semester number as the character at index 9, right after
                // the nine-character prefix "Semester ".
                txt_semester.SelectedItem = "Semester " + MobileConfig.DefaultSemester("Semester", Preferences.Get("campus", "-"));
            }
            catch (System.Exception) { }
        }


        /// <summary>
        /// Pull-to-refresh handler. It turns the refresh indicator off only after the fetch and the
        /// redisplay are done.
        /// </summary>
        async void lv_passouts_Refreshing(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Loading...")) { await RefreshPassoutData(); }

            DisplayPassoutList();
            lv_passouts.IsRefreshing = false;
        }


        protected async System.Threading.Tasks.Task RefreshPassoutData()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // Substring(9, 1) turns "Semester 2" into "2". Only one digit is read. The
                    // status picker filters on the server only, since DisplayPassoutList does not
                    // check status.
                    string url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("DataFinder.aspx?dataFormat=periodicpassouts&usercode={0}&acad={1}&sem={2}&stat={3}",
                         Preferences.Get("userno", "-"), txt_acadyear.SelectedItem.ToString(),
                        txt_semester.SelectedItem.ToString().Substring(9, 1), txt_status.SelectedItem.ToString());

                    string response = await _client.GetStringAsync(url);

                    // The response is cached before the empty check, so a "[]" result clears the
                    // stored list instead of leaving stale passouts behind.
                    Preferences.Set("studpassouts", response);

                    // This returns without redisplaying, but every caller calls DisplayPassoutList
                    // afterwards, so the emptied list still reaches the view.
                    if (response == "[]")
                    {
                        await DisplayAlert("Error! ", "No Passouts Found", "OK"); return;
                    }
                    
                    DisplayPassoutList();
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is System.Threading.Tasks.TaskCanceledException) { UserDialogs.Instance.Alert("Error! " + ex.Message); }
                catch (Exception) { }
            }
            else
            {
                // When offline, the cache is not touched, so the caller's redisplay shows the last
                // saved response.
                await DisplayAlert("NORNETOR Mobile ", "No Connection. Saved Data will be used", "OK");
            }
        }

        protected async override void OnAppearing()
        {
            // Runs on every appearance, so returning to the page always fetches again.
            using (UserDialogs.Instance.Loading("Loading...")) { await RefreshPassoutData(); }
            DisplayPassoutList();
            base.OnAppearing();
        }
        void DisplayPassoutList()
        {
            try
            {
                // The "[]" default gives an empty list when nothing has been cached yet.
                List<PassoutModel> passouts = new List<PassoutModel>(JsonConvert.DeserializeObject<List<PassoutModel>>(Preferences.Get("studpassouts", "[]")));

                // The filter matches acadyear exactly as the picker text, for example "Y-1/Y", and
                // semester as the parsed digit. If parsing or deserialising throws, the catch
                // keeps the previous ItemsSource.
                passouts = passouts.Where(c => c.acadyear == txt_acadyear.SelectedItem.ToString() &&
                     c.semester == int.Parse(txt_semester.SelectedItem.ToString().Substring(9, 1))).ToList();

                lv_passouts.ItemsSource = passouts;
            }
            catch (System.Exception) { }
        }


        async void lv_passouts_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            PassoutModel passout = (PassoutModel)e.Item;

            // The menu depends on the tapped item's usr_roles, not on a setting stored on the
            // device.
            if (passout.usr_roles.Contains("Security"))
            {
                string action = await DisplayActionSheet("NORNETOR Mobile", "Cancel", "", "Checkout Student", "Check-in Student");

                if (action == "Checkout Student")
                {
                    if (await DisplayAlert("Warning", "Do you want to Check-out the student?", "Yes", "No"))
                    {
                        using (UserDialogs.Instance.Loading("Processing..."))
                        {
                            // "EXITED" and "RETURNED" are the target statuses sent as newstat. The
                            // item's current status goes along as pstat.
                            await ProcessPassout(passout._id, passout.PassoutStatus, passout.stud_reg_no, "EXITED",
                                passout.acadyear, passout.semester.ToString());
                        }

                        // ProcessPassout has already refreshed and redisplayed. This call filters
                        // the same cache again.
                        DisplayPassoutList();
                    }
                }
                else if (action == "Check-in Student")
                {
                    if (await DisplayAlert("NORNETOR Mobile", "Do you want to Check-in the student?", "Yes", "No"))
                    {
                        using (UserDialogs.Instance.Loading("Processing..."))
                        {
                            await ProcessPassout(passout._id, passout.PassoutStatus, passout.stud_reg_no, "RETURNED",
                                passout.acadyear, passout.semester.ToString());
                        }

                        DisplayPassoutList();
                    }

                }
            }
            else
            {
                string action = await DisplayActionSheet("NORNETOR Mobile", "Cancel", "", "Process Passout", "Delete");

                if (action == "Delete")
                {
                    if (await DisplayAlert("Warning", "Do you want to Delete Passout?", "Yes", "No"))
                    {
                        await DeletePassout(passout._id);
                    }

                }
                else if (action == "Process Passout")
                {
                    // The popup gets the year and semester from the pickers rather than from the
                    // item. Both are the same, because the list only holds items that match the
                    // pickers.
                    pop_process_passout popup = new pop_process_passout(passout._id, passout.stud_reg_no, txt_acadyear.SelectedItem.ToString(),
                        txt_semester.SelectedItem.ToString().Substring(9, 1), passout.PassoutStatus);

                    // When the popup closes, the semester handler runs, so the list reloads after
                    // processing.
                    popup.Disappearing += txt_semester_SelectedIndexChanged;

                    await Navigation.PushPopupAsync(popup, true);
                }
            }
        }

        /// <summary>
        /// This handler runs on picker changes and also when the process popup disappears.
        /// </summary>
        async void txt_semester_SelectedIndexChanged(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Loading...")) { await RefreshPassoutData(); }
            DisplayPassoutList();
        }

        /// <summary>
        /// Deletes by id and shows the server's reply text as is. The refresh after the try runs
        /// even if the request failed.
        /// </summary>
        protected async System.Threading.Tasks.Task DeletePassout(int _id)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("DataFinder.aspx?dataFormat=DeletePassout&_id={0}", _id);

                    string response = await _client.GetStringAsync(url);

                    await DisplayAlert("Renrator ERP", response, "OK");

                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }

                using (UserDialogs.Instance.Loading("Loading...")) { await RefreshPassoutData(); }
                DisplayPassoutList();
            }
            else
            {
                // The no-internet popup appears only while the "internet" preference is unset.
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet(), true);
                }
            }
        }

        /// <summary>
        /// Sends a status change from pstat to newstat, with the current user number and a fixed
        /// comments value of "NA". There is no loading dialog here, because the tap handler wraps
        /// this call in one.
        /// </summary>
        protected async System.Threading.Tasks.Task ProcessPassout(int pno, string pstat, string regno, string newstat, string acad, string sem)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {

                    string url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("DataFinder.aspx?dataFormat=ProcessPassout&pno={0}&pstat={1}&regno={2}&newstat={3}&acad={4}&sem={5}&usr={6}&comments=NA",
                        pno, pstat, regno, newstat, acad, sem, Preferences.Get("userno", "-"));

                    string response = await _client.GetStringAsync(url);

                    await DisplayAlert("Renrator ERP", response, "OK");

                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }

                // The refresh and redisplay run whether or not the request succeeded.
                await RefreshPassoutData();
                DisplayPassoutList();
            }
            else
            {
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet(), true);
                }
            }
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {

        }




        /// <summary>
        /// Applies the same year and semester filter as DisplayPassoutList, plus a case-sensitive
        /// substring match on the registration number. Empty search text matches every item.
        /// </summary>
        private void txtSearch_SearchButtonPressed(object sender, EventArgs e)
        {
            try
            {
                List<PassoutModel> passouts = new List<PassoutModel>(JsonConvert.DeserializeObject<List<PassoutModel>>(Preferences.Get("studpassouts", "[]")));

                passouts = passouts.Where(c => c.acadyear == txt_acadyear.SelectedItem.ToString() &&
                   c.semester == int.Parse(txt_semester.SelectedItem.ToString().Substring(9, 1)) &&
                    c.stud_reg_no.Contains(txtSearch.Text)).ToList();

                lv_passouts.ItemsSource = passouts;
            }
            catch (Exception)
            {
                // Any exception, including null search text reaching Contains, produces this "no
                // match" alert, and the list is left as it was.
                DisplayAlert("Error ", "Sorry! No Match Found", "OK");
            }


        }
    }
}
