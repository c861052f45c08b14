/*
 * Lists a course's content items, fetched from a campus web endpoint and cached as JSON in
 * Preferences under "course_content_json". OnAppearing and pull-to-refresh both call
 * RefreshContentLists, which downloads the JSON and then lets RefreshData rebind the list from the
 * cache, so a failed download still shows the last cached list. Tapping an item lets the user open
 * it in the platform handler or, for roles other than Student, delete it and reload. The add
 * button stores the course in Preferences before opening the upload page.
 */
using Acr.UserDialogs;
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseContentList : ContentPage
    {
        /// <summary>
        /// One client per page instance, shared by the fetch and delete requests.
        /// </summary>
        HttpClient _client = new HttpClient();
        string _empcode;
        string _acadyear;
        string _courseID;
        string _courseName;
        public CourseContentList(string empcode, string acadyear, string courseID, string courseName)
        {
            InitializeComponent();
            _empcode = empcode;
            _acadyear = acadyear;
            _courseID = courseID;
            _courseName = courseName;

            // The header puts the name and id on two lines, e.g. "Maths\n [MA101]".
            lbl_headerText.Text = courseName + "\n [" + courseID + "]";


            // The role key reads "-" when it has never been set, which keeps the add button
            // visible.
            if (Preferences.Get("role", "-") == "Student")
            {
                cmdAddNew.IsVisible = false;
            }

            
        }

        private async void lv_contentlist_Refreshing(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshContentLists();
            }
            // Cleared after the load so the spinner stops even when the fetch failed, since
            // RefreshContentLists catches its own errors.
            lv_contentlist.IsRefreshing = false;
        }

        protected async System.Threading.Tasks.Task RefreshContentLists()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // The campus key picks the base address, and the query values are appended as
                    // they are.
                    string address = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + "staff_api.aspx?data=CourseContent&username=" + _empcode + "&acad=" + _acadyear + "&csid=" + _courseID;


                    // The cache is overwritten only when the request succeeds, so a thrown request
                    // leaves the previous JSON in place.
                    Preferences.Set("course_content_json", await _client.GetStringAsync(address));

                }
                catch (Exception)
                {
                }
                // Runs after the try so the list is rebuilt from whatever is cached, even after a
                // failure.
                RefreshData();
            }
            else
            {
                // The no-internet popup appears only while the "internet" key is unset.
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
        }

        protected async System.Threading.Tasks.Task DeleteContent(string fid, string fname, string typ)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    string address = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + "DeleteContent.aspx?fid=" + fid + "&fname=" + fname + "&type=" + typ;


                    var result = await _client.GetStringAsync(address);
                    // The server's reply text becomes the alert message unchanged.
                    await DisplayAlert("Content Deletion", result, "OK");
                }
                catch (Exception)
                {
                }
                RefreshData();
            }
            else
            {
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }
        }
        private void RefreshData()
        {
            try
            {
                // With nothing cached, the default "[]" yields an empty list.
                var json = Preferences.Get("course_content_json", "[]");
                // Malformed JSON throws and lands in the catch; a "null" payload makes
                // DeserializeObject return null, and the List constructor then throws as well.
                var contents = new List<CourseContentModel>(JsonConvert.DeserializeObject<List<CourseContentModel>>(json));
                lv_contentlist.ItemsSource = contents;

            }
            catch (Exception)
            {
                // Not awaited, so the list is cleared while the alert is still showing.
                DisplayAlert("Display Error!", "Sorry. No Data Found", "OK");
                lv_contentlist.ItemsSource = null;
            }
        }
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshData();
        }

        protected async override void OnAppearing()
        {
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshContentLists();
            }


        }
        private async void lv_contentlist_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // For students the second option is an empty string, which matches neither branch
            // below.
            string option = "";
            if (Preferences.Get("role", "-") != "Student")
            {
                option = "Delete Content";
            }

            var action = await DisplayActionSheet("Content Management", "Cancel", null,
new string[] { "View Content", option });

            // Cast before the choice is checked, so picking Cancel falls through both branches.
            var Item = (CourseContentModel)e.Item;

            if (action == "View Content")
            {
                try
                {
                    // Built before the type check, so a combined address that is not a valid URI
                    // ends in the Download Error alert even for a Youtube item.
                    Uri uri = new Uri(MobileConfig.GetContentAddress(Preferences.Get("campus", "-")) + Item.file_name);

                    // Youtube items hold a full link in file_name, used directly instead of the
                    // content address.
                    if (Item.type.Contains("Youtube"))
                    {
                        Uri youtubeUri = new Uri(Item.file_name);
                        await OpenBrowserAsync(youtubeUri);
                    }
                    else
                    {
                        await OpenBrowserAsync(uri);
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Download Error!", ex.Message, "OK");
                }
            }
            else if (action == "Delete Content")
            {
                if (await DisplayAlert("Delete Confirmation", "Do you really want to delete this file?", "Yes", "No"))
                {
                    using (UserDialogs.Instance.Loading("Deleting Content..."))
                    {
                        // DeleteContent rebinds from the old cache, so the fetch that follows is
                        // what loads the updated list.
                        await DeleteContent(Item.id, Item.file_name, Item.type);
                        await RefreshContentLists();
                    }
                        
                }
                

            }
        }
        public async System.Threading.Tasks.Task OpenBrowserAsync(Uri uri)
        {
            await Launcher.OpenAsync(uri);
        }

        private void cmdNewContent_Clicked(object sender, EventArgs e)
        {
            // EL_NewContent reads the course it uploads to from these keys.
            Preferences.Set("course_id", _courseID);
            Preferences.Set("course_name", _courseName);
            Preferences.Set("acad", _acadyear);
            // PushAsync is not awaited, so the handler returns before navigation finishes.
            Navigation.PushAsync(new EL_NewContent());
        }
    }
}
