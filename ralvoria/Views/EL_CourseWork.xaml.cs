/*
 * Shows a course's coursework list for the campus and course id kept in Preferences, and sends a
 * tapped task to editing, deletion, attachments or submissions depending on the stored role.
 * Server replies are cached as JSON under "course_work_json". Fetching writes that key and
 * RefreshData only reads it, so the list can be redrawn from the cache without the network. Other
 * pages get their context through Preferences keys such as "cwid", which are set before each push.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_CourseWork : ContentPage
    {
        /// <summary>
        /// One client serves both the list fetch and the delete request for the page's lifetime.
        /// </summary>
        HttpClient _client = new HttpClient();

        public EL_CourseWork()
        {
            InitializeComponent();
            EL_Headers eh = new EL_Headers();
            lbl_headerText.Text = eh.class_header ?? "";

            // With no stored role the default "-" is not "Student", so the add button stays
            // visible.
            if (Preferences.Get("role", "-") == "Student")
            {
                cmdAddNew.IsVisible = false;
            }
        }

        private async void lv_coursework_Refreshing(object sender, EventArgs e)
        {
            // The loading dialog is disposed once the fetch ends, and only after that is the
            // pull-to-refresh spinner cleared.
            using (UserDialogs.Instance.Loading("Loading...", null, null, true, null))
            {
                await RefreshCourseworkList();
            }
            lv_coursework.IsRefreshing = false;
        }

        protected async Task RefreshCourseworkList()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-"));
                    // For a stored cid of 17 the request ends in
                    // "staff_api.aspx?data=CourseWork&cid=17"; with no stored cid it sends cid=0.
                    url += string.Format("staff_api.aspx?data=CourseWork&cid={0}", Preferences.Get("cid", "0"));

                    // Fetch failures are swallowed, so the next line draws whatever JSON was
                    // cached last.
                    Preferences.Set("course_work_json", await _client.GetStringAsync(url));
                }
                catch (Exception)
                {
                }
                RefreshData();

            }
            else if (Preferences.Get("internet", "-") == "-")
            {
                // Offline, the popup appears only while the "internet" key is unset, and the list
                // is not redrawn here.
                await Navigation.PushPopupAsync(new pop_nointernet(), true);
            }
        }

        private void RefreshData()
        {
            try
            {
                // With nothing cached, the "[]" default yields an empty list; malformed JSON, or
                // JSON that parses to null and makes the list copy throw, lands in the catch.
                var content = JsonConvert.DeserializeObject<System.Collections.Generic.List<EL_CourseWorkModel>>(Preferences.Get("course_work_json", "[]"));
                var list = new System.Collections.Generic.List<EL_CourseWorkModel>(content);
                lv_coursework.ItemsSource = list;
            }
            catch (Exception)
            {
                // The alert is started without awaiting, and the list is cleared at once.
                DisplayAlert("Display Error!", "Sorry. No Data Found", "OK");
                lv_coursework.ItemsSource = null;
            }
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only redraws from the cached JSON; no request is sent.
            RefreshData();
        }

        protected override async void OnAppearing()
        {
            using (UserDialogs.Instance.Loading("Loading...", null, null, true, null))
            {
                await RefreshCourseworkList();
            }
            // When offline, RefreshCourseworkList draws nothing, so this call shows the cached
            // list; when online it draws the list a second time.
            RefreshData();
        }

        private async void lv_coursework_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var Item = ((EL_CourseWorkModel)e.Item);
                string selected_option = "";

                if (Preferences.Get("role", "-") != "Student")
                {
                    // Staff and students get different option sets, and the chosen text is matched
                    // below, so the labels here and in the comparisons must stay identical.
                    selected_option = await DisplayActionSheet("Course Work Management", "Cancel", null, "Delete Task", "Edit Task", "Manage Attachments", "View Submissions");
                }
                else
                {
                    selected_option = await DisplayActionSheet("Course Work Submission", "Cancel", null, "Submit Coursework", "View Attachments");
                }

                if (selected_option.ToString() == "Delete Task")
                {
                    var optDelete = await DisplayAlert("Delete Question?", "", "Yes", "No");
                    if (optDelete)
                    {
                        // Deletion, refetch and redraw run in this order so that the list matches
                        // the server after the deletion reply has been shown.
                        await DeleteCourseWork(Item.id);
                        await RefreshCourseworkList();
                        RefreshData();
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("Deletion Called!");
                    }
                }
                else if (selected_option.ToString() == "Edit Task")
                {
                    Preferences.Set("cw_text", Item.task_text);
                    // The editor reads the task text, the deadline as two-digit month-day-year,
                    // and the id from these keys.
                    Preferences.Set("cw_date", Item.deadline.ToString("MM-dd-yyyy"));
                    Preferences.Set("cwid", Item.id.ToString());

                    await Navigation.PushAsync(new EL_NewCourseWork());
                }
                else if (selected_option.ToString() == "View Submissions")
                {
                    Preferences.Set("cwid", Item.id.ToString());
                    await Navigation.PushAsync(new EL_CourseworkSubmissions());
                }
                else if (selected_option.ToString().Contains("Attachment"))
                {
                    // Matches both "Manage Attachments" and "View Attachments", so both roles open
                    // the same attachment page.
                    Preferences.Set("cwid", Item.id.ToString());
                    await Navigation.PushAsync(new EL_CourseworkAttachment());
                }
                else if (selected_option.ToString() == "Submit Coursework")
                {
                    Preferences.Set("cwid", Item.id.ToString());
                    await Navigation.PushAsync(new EL_NewCWSubmission());
                }
            }
            catch (Exception)
            { }
        }


        private async Task DeleteCourseWork(int cwid)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-"));
                    url += string.Format("staff_api.aspx?data=DeleteCourseWork&cwid={0}", cwid);

                    string returnvalue = await _client.GetStringAsync(url);
                    // The reply is stored under the list key and shown, and the caller's refetch
                    // replaces it when that fetch succeeds.
                    Preferences.Set("course_work_json", returnvalue);
                    await DisplayAlert("NORNETOR Mobile", returnvalue, "OK");
                }
                catch (Exception ex)
                {
                    await DisplayAlert("NORNETOR Mobile", "Error!" + ex.Message, "OK");
                    // On a failed request the method returns early, but the caller still refetches
                    // and redraws.
                    return;
                }
            }
            else if (Preferences.Get("internet", "-") == "-")
            {
                await Navigation.PushPopupAsync(new pop_nointernet(), true);
            }
        }

        public async Task OpenBrowserAsync(Uri uri)
        {
            // Opens the URI with the platform's default handler for it.
            await Launcher.OpenAsync(uri);
        }

        void cmdAddNew_Clicked(System.Object sender, System.EventArgs e)
        {
            // The editor takes any "cwid" but "0" as an edit; a task opened before leaves its id.
            Preferences.Set("cwid", "0");
            Navigation.PushAsync(new EL_NewCourseWork());
        }
    }
}
