/*
 * Shows a course home page with two menus: a list of class services that depends on the user's
 * role, and a three-column grid of summary items fetched from the staff API. OnAppearing builds
 * the service list in memory and then awaits GenerateMenu under a loading dialog, which fills the
 * grid from the JSON response. The request uses campus, cid, acad and sem read from Preferences,
 * so those values must be stored before the page appears. Both tap handlers pick the next page by
 * substring matching on item labels, so the order of their checks decides where an item goes.
 * Logout clears the stored user keys and returns to the root page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using Newtonsoft.Json;
using System.Net.Http;

using ralvoria.Model;
using ralvoria.Libraries;

using Rg.Plugins.Popup.Extensions;

using Acr.UserDialogs;


namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_CourseHome : ContentPage
    {
        /// <summary>
        /// A single client is created per page instance and reused by every GenerateMenu call,
        /// including the repeat that runs each time the page reappears.
        /// </summary>
        HttpClient _client = new HttpClient();

        public EL_CourseHome()
        {
            InitializeComponent();
            EL_Headers elh = new EL_Headers();
            // Falls back to an empty string when no class header is available.
            lbl_headerText.Text = elh.class_header ?? "" ;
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
            // The answer is true only when "Yes" is chosen, so dismissing the alert leaves
            // everything as it is.
            bool answer = await DisplayAlert("Warning", "You will loose all saved info on the phone. Proceed with Logout?", "Yes", "No");
            if (answer == true)
            {
                // Only these user keys are cleared; campus, cid, acad, sem, OTP and AuthDate keep
                // their stored values.
                Preferences.Set("username", null);
                Preferences.Set("userno", null);
                Preferences.Set("username", null);
                Preferences.Set("photo", null);
                Preferences.Set("phone", null);
                Preferences.Set("email", null);
                Preferences.Set("role", null);
                await Navigation.PopToRootAsync();
            }
        }

        protected async Task GenerateMenu()
        {

            string url = "-";

            try{

            // ITEMS
            url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + $"staff_api.aspx?data=ClassSummary&cid={Preferences.Get("cid", "0")}&acad={Preferences.Get("acad", "0")}&sem={Preferences.Get("sem", "0")}";
            // Missing cid, acad or sem go into the query as "0", and a missing campus is passed to
            // MobileConfig as "-". A failed request throws and lands in the catch below.
            var mainitems = await _client.GetStringAsync(url);

            // Only the exact text "[]" counts as empty and shows the alert. Any other body is
            // deserialized, and a parse failure is caught below.
            if (mainitems != "[]")
            {
                List<EL_HomeData> mainmenu = new List<EL_HomeData>(JsonConvert.DeserializeObject<List<EL_HomeData>>(mainitems));
                List<EL_HomeData> mainmenuitems = new List<EL_HomeData>();

                foreach (EL_HomeData dm in mainmenu)
                {

                    // The icon defaults to the library image. "Student" is checked after "Period",
                    // so a name containing both, such as "Period Students", gets ic_studs.png.
                    String icon = "ic_lib.png";

                    if (dm.ItemName.Contains("Period"))
                    {
                        icon = "ic_timetable.png";
                    }

                    if (dm.ItemName.Contains("Student"))
                    {
                        icon = "ic_studs.png";
                    }

                    // Names are uppercased here, which is why mainFeatures_FlowItemTapped matches
                    // the uppercase "CLASS" and "CHAT".
                    mainmenuitems.Add(new EL_HomeData(icon, dm.ItemName.ToUpper(), dm.data_fact_1, dm.data_fact_2));

                }


                // The grid source is replaced only on success, so after a failure the items from
                // the previous load stay on screen.
                mainFeatures.FlowItemsSource = mainmenuitems;

            } else
            {
                await DisplayAlert("NORNETOR Mobile ", "A Problem Occured. Check and Try Again ", "OK");
            }

            } catch (Exception)
            {
                // Any exception, whether from the network or from JSON, ends here. The no-internet
                // popup appears only while the "internet" preference is unset; otherwise the
                // failure is silent.
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet(), true);
                }
            }

            // FEATURES
            mainFeatures.FlowUseAbsoluteLayoutInternally = true;
            // These layout settings run after the fetch whether or not it succeeded.
            mainFeatures.FlowColumnCount = 3;

            mainFeatures.FlowRowBackgroundColor = Color.Transparent;
            mainFeatures.FlowColumnExpand = DLToolkit.Forms.Controls.FlowColumnExpand.Proportional;
        }

        private async void mainFeatures_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {

            // The cast relies on the grid holding EL_HomeData items, as GenerateMenu supplies
            // them.
            EL_HomeData mmenu = (EL_HomeData)e.Item;

            // "CLASS" is tested first, so an item containing both words opens the staff
            // allocations page.
            if (mmenu.ItemName.Contains("CLASS"))
            {
                await Navigation.PushAsync(new EL_StaffAllocations());
            }
            else if (mmenu.ItemName.Contains("CHAT"))
            {
                await Navigation.PushAsync(new MyAccount());
            }

        }

        private void GetFullProfile(object sender, EventArgs e)
        {

        }

        // GO ROOT
        private void cmdAppHome_Clicked(object sender, EventArgs e)
        {
            Navigation.PopToRootAsync();
        }

        // USUAL
        protected override async void OnAppearing()
        {


            // These are the labels for every role other than Student, including an unset role
            // ("-").
            String stud_label = "Student Enrolment";
            String stud_chat = "Student Chats";

            if (Xamarin.Essentials.Preferences.Get("role", "-") == "Student")
            {
                // STUDENT
                stud_label = "Classmates";
                stud_chat = "Lecturer Chats";

                // Students get nine entries and no Results Centre, while other roles get ten.
                List<MenuItemModel> services = new List<MenuItemModel>();

                services.Add(new MenuItemModel("ic_announcements.png", "Class Announcements", "Announcements to the class"));
                services.Add(new MenuItemModel("ic_studs.png", stud_label, "Student Lists by Status"));
                services.Add(new MenuItemModel("ic_download.png", "Digital Content", "Documents, Video, Audio"));
                services.Add(new MenuItemModel("ic_elearning.png", "Live Lectures", "Zoom, Jitsi, Teams Lectures"));
                services.Add(new MenuItemModel("ic_coursework.png", "Course Work", "Questions and Submissions"));
                services.Add(new MenuItemModel("ic_results.png", "Class Tests", "Test Questions and Submissions"));
                services.Add(new MenuItemModel("ic_stud.png", stud_chat, "Chat with Students"));
                services.Add(new MenuItemModel("ic_announcements.png", "Class Chatroom", "Chatroom for entire class"));
                services.Add(new MenuItemModel("ic_lib.png", "Class Discussions", "Discussion Topics"));

                subFeatures.FlowItemsSource = services;

            } else
            {
                // TEACHER
                List<MenuItemModel> services = new List<MenuItemModel>();

                services.Add(new MenuItemModel("ic_announcements.png", "Class Announcements", "Announcements to the class"));
                services.Add(new MenuItemModel("ic_studs.png", stud_label, "Student Lists by Status"));
                services.Add(new MenuItemModel("ic_download.png", "Digital Content", "Documents, Video, Audio"));
                services.Add(new MenuItemModel("ic_elearning.png", "Live Lectures", "Zoom, Jitsi, Teams Lectures"));
                services.Add(new MenuItemModel("ic_coursework.png", "Course Work", "Questions and Submissions"));
                services.Add(new MenuItemModel("ic_results.png", "Class Tests", "Test Questions and Submissions"));
                services.Add(new MenuItemModel("ic_content_detail.png", "Results Centre", "Student Results Centre"));
                services.Add(new MenuItemModel("ic_stud.png", stud_chat, "Chat with Students"));
                services.Add(new MenuItemModel("ic_announcements.png", "Class Chatroom", "Chatroom for entire class"));
                services.Add(new MenuItemModel("ic_lib.png", "Class Discussions", "Discussion Topics"));

                subFeatures.FlowItemsSource = services;
            }

            subFeatures.FlowUseAbsoluteLayoutInternally = true;
            // Unlike the three-column summary grid, the services are shown as a single column.
            subFeatures.FlowColumnCount = 1;

            subFeatures.FlowRowBackgroundColor = Color.Transparent;
            subFeatures.FlowColumnExpand = DLToolkit.Forms.Controls.FlowColumnExpand.Proportional;


            // The loading dialog closes when the using block exits, which happens after
            // GenerateMenu finishes.
            using (UserDialogs.Instance.Loading("Loading...")) {

                await GenerateMenu();

            }


            // Because the base call comes after the await, it runs only once the fetch has
            // completed.
            base.OnAppearing();
        }



        private async void subFeatures_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {

            // The cast relies on OnAppearing filling subFeatures with MenuItemModel items.
            MenuItemModel mmenu = (MenuItemModel)e.Item;

            // The order of these checks matters. "Lecturer Chats" also contains "Lecture", but the
            // "Chats" test comes before the "Lecture" test, so it opens the chat list rather than
            // live lectures. "Class Chatroom" does not contain "Chats" and has its own branch.
            if (mmenu.menu_label.Contains("Content"))
            {
                // Each argument falls back to "-" when its preference is missing.
                await Navigation.PushAsync(new CourseContentList(Xamarin.Essentials.Preferences.Get("staffno", "-"), Xamarin.Essentials.Preferences.Get("acad", "-"), Xamarin.Essentials.Preferences.Get("course_id", "-"), Xamarin.Essentials.Preferences.Get("course_name", "-")));
            }
            else if (mmenu.menu_label.Contains("Course Work"))
            {
                await Navigation.PushAsync(new EL_CourseWork());
            }
            else if (mmenu.menu_label.Contains("Class Tests"))
            {
                await Navigation.PushAsync(new EL_TestList());
            }
            else if (mmenu.menu_label.Contains("Enrolment") || mmenu.menu_label.Contains("Classmates"))
            {
                await Navigation.PushAsync(new EL_StudentEnrolmentCentre());
            }
            else if (mmenu.menu_label.Contains("Announcement"))
            {
                await Navigation.PushAsync(new EL_ClassAnnoucements());
            }
            else if (mmenu.menu_label.Contains("Class Chatroom"))
            {
                await Navigation.PushAsync(new EL_ClassChat());
            }
            else if (mmenu.menu_label.Contains("Class Discussions"))
            {
                await Navigation.PushAsync(new EL_Discussions());
            }
            else if (mmenu.menu_label.Contains("Chats"))
            {
                await Navigation.PushAsync(new EL_MyChatList());
            }
            else if (mmenu.menu_label.Contains("Lecture"))
            {
                await Navigation.PushAsync(new EL_LiveLectures());
            } else if (mmenu.menu_label == "Results Centre")
            {

                // The Results Centre is matched by its exact label. It opens directly only when an
                // OTP is stored and AuthDate equals today's date formatted as two-digit day,
                // two-digit month and four-digit year.
                if (Preferences.Get("OTP", "-") != "-")
                {

                    if (Preferences.Get("AuthDate", "-") == DateTime.Today.ToString("dd-MM-yyyy"))
                    {
                        await Navigation.PushAsync(new TeachingAllocation());
                    }
                    else
                    {
                        // An OTP from an earlier day, or an AuthDate in any other format, sends
                        // the user back through the OTP check.
                        await Navigation.PushAsync(new EL_OTPCheck("Results"));
                    }
                }
                else
                {
                    // With no stored OTP, the user always has to pass the check first.
                    await Navigation.PushAsync(new EL_OTPCheck("Results"));
                }
            }

        }

    }
}
