/*
 * Shows the live lectures for the current class in a list, with a JSON copy of the list kept in
 * the preference "livelecture_json". Appearing, pull-to-refresh and deleting all go through
 * RefreshLiveLectures. That method rewrites the cached JSON and then calls RefreshData, which
 * deserializes it into the list view. Tapping a lecture offers options that depend on the user's
 * role: edit hands the lecture's fields to the editor through preferences, start, join and
 * recording open a web URL, and delete asks the server to remove the lecture and then reloads.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Acr.UserDialogs;
using Newtonsoft.Json;
using ralvoria.Libraries;
using ralvoria.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;

namespace ralvoria.Views
{
    public partial class EL_LiveLectures : ContentPage
    {
        HttpClient _client = new HttpClient();
        public EL_LiveLectures()
        {
            InitializeComponent();
            // Only the exact role "Student" hides the add button; any other value, including the
            // "-" default when no role is stored, keeps it visible.
            if (Preferences.Get("role", "-") == "Student")
            {
                cmdAddNew.IsVisible = false;
            }
            EL_Headers headerinfo = new EL_Headers();
            lbl_headerText.Text = headerinfo.class_header ?? "";
        }

        protected override async void OnAppearing()
        {
            using (UserDialogs.Instance.Loading("Loading...", null, null, true))
            {
                await RefreshLiveLectures();
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected async System.Threading.Tasks.Task RefreshLiveLectures()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // The campus preference picks the base address, and the class id comes from
                    // "cid", falling back to "0" when unset.
                    string url = MobileConfig.GetWebAddress(Preferences.Get("campus","-")) + "staff_api.aspx?data=" + String.Format("LiveLectureList&cid={0}", Preferences.Get("cid", "0"));

                    // The reply is stored without being parsed here, so a reply that is not a JSON
                    // list only fails later, in RefreshData.
                    Preferences.Set("livelecture_json", await _client.GetStringAsync(url));

                }
                catch (Exception ex)
                {
                    // The cached lectures may be another class's, so they are not shown as this class's.
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                    Preferences.Set("livelecture_json", "[]");
                }
                // This runs after both success and failure, so a failed fetch leaves the list
                // empty because the cache was set to "[]".
                RefreshData();
            }
            else
            {
                // When offline, the list keeps what it already shows, and the popup appears only
                // while the "internet" preference is unset.
                if (Preferences.Get("internet", "-") == "-") await Navigation.PushPopupAsync(new pop_nointernet());
            }
        }

        void RefreshData()
        {
            try
            {

                // "[]" gives an empty list; a reply of "null" gives a null result, which makes the
                // List constructor below throw, so the catch branch runs.
                var obj_liveLecture = Newtonsoft.Json.JsonConvert.DeserializeObject<List<LiveLectureModel>>(Preferences.Get("livelecture_json", "[]"));
                List<LiveLectureModel> liveLectureList = new List<LiveLectureModel>(obj_liveLecture);
                lv_lectures.ItemsSource = liveLectureList;

            }
            catch (Exception)
            {
                DisplayAlert("Display Error!", "Sorry. No Data Found", "OK");
                // Clearing the source keeps lectures from an earlier successful parse from staying
                // on screen after a bad reply.
                lv_lectures.ItemsSource = null;
            }
        }

        protected async System.Threading.Tasks.Task DeleteLecture(int id)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string url = MobileConfig.GetWebAddress(Preferences.Get("campus","-"))+ String.Format("staff_api.aspx?data=DeleteLecture&id={0}", id);

                    string reply = await _client.GetStringAsync(url);

                    // The server's reply text is shown to the user exactly as received.
                    UserDialogs.Instance.Alert(reply);

                }
                catch (Exception)
                {

                }
                // The list reloads after every delete attempt, so it matches whatever the server
                // now holds.
                await RefreshLiveLectures();
            }
            else
            {
                if (Preferences.Get("internet", "-") == "-") await Navigation.PushPopupAsync(new pop_nointernet());
            }
        }

        private async void lv_lectures_Refreshing(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Loading...", null, null, true))
            {
                await RefreshLiveLectures();
                // The refresh spinner is stopped only after the fetch and the list rebuild have
                // finished.
                lv_lectures.IsRefreshing = false;
            }
        }

        private async void cmdNewLecture_Tapped(object sender, EventArgs e)
        {
            string action = await DisplayActionSheet("New Lecture Options", "Cancel", "", "Add New Lecture");
            // Of the given choices, only "Add New Lecture" contains "Lecture", so picking Cancel
            // or the blank option does nothing.
            if (action != null && action.ToString().Contains("Lecture"))
            {
                await Navigation.PushModalAsync(new EL_LiveLectureEditor());
            }

        }

        private async void lv_lectures_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var Item = (LiveLectureModel)e.Item;

                string action = "";
                if (Preferences.Get("role", "-") == "Student")
                {
                    action = await DisplayActionSheet("Lecture Options", "Cancel", "", "Join Live Class", "View Recording");
                }
                else
                {
                    action = await DisplayActionSheet("Class Options", "Cancel", "", "Start Live Class", "View Recording", "Edit Lecture", "Delete Lecture", "View Attendance");

                }

                // Choices are matched by substring, so "View Recording" reaches the link branch,
                // while "View Attendance" and "Cancel" match no branch and do nothing.
                if (action.ToString().Contains("Edit"))
                {
                    // The editor is built without arguments, so the lecture's id and fields go
                    // through these preference keys.
                    Preferences.Set("lid",Item.ID.ToString());
                    Preferences.Set("txtTitle", Item.lecture_title);
                    Preferences.Set("txtComments", Item.lecture_comments);
                    Preferences.Set("txtDateTime", Item.lecture_date_time);
                    Preferences.Set("txtRecordedLink", Item.stored_link);
                    await Navigation.PushModalAsync(new EL_LiveLectureEditor());
                }
                else if (action.ToString().Contains("Start") || action.ToString().Contains("Join") || action.ToString().Contains("Recording"))
                {
                    // Start, join and view recording all open the same JoinClass URL, built from
                    // the lecture id and the stored "userno", which defaults to empty.
                    await Launcher.OpenAsync(new Uri(MobileConfig.GetWebAddress(Preferences.Get("campus","-")) +
                        String.Format("staff_api.aspx?data=JoinClass&vid={0}&username={1}",
                        Item.ID,Preferences.Get("userno",""))));
                }
                else if (action.ToString().Contains("Delete"))
                {
                    // The delete request is sent only after the user answers Yes.
                    if (await DisplayAlert("Confirmation", "Do you want to delete this lecture?", "Yes", "No"))
                    {
                        await DeleteLecture(Item.ID);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the steps above, such as a failed link launch, is shown to the
                // user as an alert.
                UserDialogs.Instance.Alert("Error! "+ ex.Message);
            }
        }
    }
}
