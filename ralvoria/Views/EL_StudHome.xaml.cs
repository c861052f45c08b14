/*
 * Builds the student e-learning home page, which has two grids of tiles. Each time the page
 * appears, OnAppearing fills the one-column grid from a fixed list and calls GenerateMenu, which
 * fetches the three-column dashboard for the stored user and campus from the web API. Stored
 * preferences supply the campus, user number and role used to build request and announcement
 * addresses. Tapping a tile matches text in its name to pick the page to push or the link to open.
 * Logout wipes the stored user details and returns to the root page.
 */
using Acr.UserDialogs;
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DLToolkit.Forms.Controls;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_StudHome : ContentPage
    {
        /// <summary>
        /// One client per page instance, reused by every GenerateMenu call while the page lives.
        /// </summary>
        HttpClient _client = new HttpClient();

        public EL_StudHome()
        {
            InitializeComponent();

            txt_profile_username.Text = "E-LEARNING CENTRE";
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
        }

        private async void cmdLogout_Clicked(object sender, EventArgs e)
        {
            // Logout goes ahead only when the user answers Yes; No leaves every stored value as it
            // was.
            bool answer = await DisplayAlert("Warning", "You will loose all saved info on the phone. Proceed with Logout?", "Yes", "No");

            if (answer)
            {

                // Setting null clears the stored user, allocation, photo and contact details;
                // "campus" and "internet" are not touched here.
                Preferences.Set("username", null);
                Preferences.Set("userno", null);
                Preferences.Set("E_allocations", null);
                Preferences.Set("photo", null);

                Preferences.Set("phone", null);
                Preferences.Set("email", null);
                Preferences.Set("role", null);

                await Navigation.PopToRootAsync();
            }
        }

        protected async Task GenerateMenu()
        {
            // Kept outside the try with a placeholder so the address variable always holds a
            // value.
            string _apiendpoint = "-";

            try
            {                

                // A missing campus or user number falls back to "-", so the request is still sent.
                _apiendpoint = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("stud_api.aspx?data=HomeData&username={0}",
                     Preferences.Get("userno", "-"));

                var reply = await _client.GetStringAsync(_apiendpoint);

                // The API answers an empty JSON array when there is no dashboard data, and the
                // user sees an alert instead of tiles.
                if (reply != "[]")
                {
                    List<EL_HomeData> ret_results = new List<EL_HomeData>(JsonConvert.DeserializeObject<List<EL_HomeData>>(reply));

                    List<EL_HomeData> dashboard = new List<EL_HomeData>();

                    foreach (var r in ret_results)
                    {
                        // Every tile starts with the default icon, and only matching names get
                        // another.
                        string menu_icon = "ic_studs.png";

                        // The checks are case-sensitive and both run in turn, so a name containing
                        // both "Deadline" and "Chat" ends up with the chat icon.
                        if (r.ItemName.Contains("Deadline")) { menu_icon = "ic_timetable.png"; }
                        if (r.ItemName.Contains("Chat")) { menu_icon = "ic_announcements.png"; }

                        // Names are uppercased here, which is why the tile tap handler matches
                        // "CLASS" and "CHAT".
                        dashboard.Add(new EL_HomeData(menu_icon,
                            r.ItemName.ToUpper(), r.data_fact_1, r.data_fact_2));
                    }

                    mainFeatures.FlowItemsSource = dashboard;
                }
                else
                {
                    await DisplayAlert("NORNETOR Mobile ", "A Problem Occured. Check and Try Again ", "OK");
                }


            }
            catch (System.Exception)
            {
                // Any failure in the request or parsing lands here, and the no-internet popup
                // appears only when the "internet" preference is missing or "-".
                if (Preferences.Get("internet", "-") == "-")
                {
                    //no internet connection

                    await Navigation.PushPopupAsync(new pop_nointernet());
                }

            }


            // These layout settings run after the request whether or not it succeeded, giving a
            // three-column grid.
            mainFeatures.FlowUseAbsoluteLayoutInternally = true;
            mainFeatures.FlowColumnCount = 3;
            mainFeatures.FlowRowBackgroundColor = Color.Transparent;
            mainFeatures.FlowColumnExpand = FlowColumnExpand.Proportional;
        }

        private async void mainFeatures_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Items come from the list built in GenerateMenu, so the cast holds.
            var menu = (EL_HomeData)e.Item;

            string get_menu_name = menu.ItemName;

            // A name containing neither "CLASS" nor "CHAT" does nothing.
            if (get_menu_name.Contains("CLASS"))
            {
                //view classes

                await Navigation.PushAsync(new EL_StudAllocations());
            }
            else if (get_menu_name.Contains("CHAT"))
            {
                await Navigation.PushAsync(new EL_MyChatList());
            }


        }

        private void GetFullProfile(object sender, EventArgs e)
        {
        }

        private void cmdAppHome_Clicked(object sender, EventArgs e)
        {
            Navigation.PopToRootAsync();
        }

        protected override async void OnAppearing()
        {
            // The list is rebuilt each time the page appears, so it always shows the same seven
            // fixed tiles.
            subFeatures.FlowItemsSource = new List<MenuItemModel>
            {
                new MenuItemModel("ic_elearning.png", "Digital Classes", "Classes Allocated"),
                new MenuItemModel("ic_coursework.png", "Results Centre", "Results Centre"),
                new MenuItemModel("ic_evaluation.png", "Lecturer Evaluation", "Lecturer Evaluation"),
                new MenuItemModel("ic_announcements.png", "General Announcements", "Announcements"),
                new MenuItemModel("ic_elearning.png", "E-Resources Centre", "Journals E-Publications"),
                new MenuItemModel("ic_download.png", "Digital Library", "Digital Content"),
                new MenuItemModel("ic_elearning.png", "NORNETOR Repository", "DSpace Repository"),
            };

            subFeatures.FlowUseAbsoluteLayoutInternally = true;
            subFeatures.FlowColumnCount = 1;
            subFeatures.FlowRowBackgroundColor = Color.Transparent;
            subFeatures.FlowColumnExpand = FlowColumnExpand.Proportional;

            // The loading dialog stays on screen until GenerateMenu finishes and is closed when
            // the using block ends.
            using (var dialog = UserDialogs.Instance.Loading("Loading...", null, null, true))
            {
                // Runs on every appearance, so coming back from a pushed page fetches the
                // dashboard again.
                await GenerateMenu();
            }

            base.OnAppearing();

        }

        private async void subFeatures_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            var menu = (MenuItemModel)e.Item;

            string get_menu_name = menu.menu_label;

            // The branches are checked in order with substring matches, so a label containing
            // "Classes" opens the allocations page before any later test is tried.
            if (get_menu_name.Contains("Classes"))
            {
                await Navigation.PushAsync(new EL_StudAllocations());
            }
            else if (get_menu_name.Contains("Announcements"))
            {
                // The role from preferences is passed in the query string, so the page shown
                // depends on the stored role.
                string targeturl = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + "/MobileAnnouncements.aspx?role=" + Preferences.Get("role", "-");

                WebsiteViewer pg = new WebsiteViewer(targeturl, "Announcements");
                await Navigation.PushAsync(pg);
            }
            else if (get_menu_name.Contains("E-Resources"))
            {
                await Navigation.PushAsync(new EL_EResources());
            }
            else if (get_menu_name.Contains("Lecturer Evaluation"))
            {
                await Navigation.PushAsync(new EL_StaffEvaluation());
            }
            else if (get_menu_name.Contains("Digital Library"))
            {
                await Navigation.PushAsync(new DigitalLibHome());
            }
            else if (get_menu_name.Contains("NORNETOR Repository"))
            {
                //open browser
                Uri uri = new Uri("http://www.repository.example");
                await OpenBrowserAsync(uri);
            }
            else if (get_menu_name.Equals("Results Centre"))
            {
                await Navigation.PushAsync(new StudentResultCentre(Preferences.Get("campus", "-")));
            }
            else if (get_menu_name.Equals("Teaching Claims"))
            {
                //claim
                await Navigation.PushAsync(new ClaimingCentre());
            }
        }

        /// <summary>
        /// Hands the address to the system launcher, so the link opens outside the app.
        /// </summary>
        public async Task OpenBrowserAsync(Uri uri)
        {
           await Launcher.OpenAsync(uri);
        }


    }


}
