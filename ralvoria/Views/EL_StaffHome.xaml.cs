/*
 * Runs the staff home screen. Each time the page appears it fills a two-column flow grid with six
 * menu tiles. A tap on a tile is sent by its label text to a matching page, a web view or the
 * device browser. A second tap handler routes home items the same way. The logout button clears
 * stored account preferences after the user confirms and returns to the navigation root, while the
 * app-home button returns to the root without clearing anything.
 */
using System;
using System.Collections.Generic;
using ralvoria.Libraries;
using ralvoria.Model;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_StaffHome : ContentPage
    {
        private System.Net.Http.HttpClient _client = new System.Net.Http.HttpClient();

        public EL_StaffHome()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
        }

        async void cmdLogout_Clicked(object sender, EventArgs e)
        {
            // Nothing is cleared unless the user picks "Yes"; "No" leaves the stored session in
            // place.
            if (await DisplayAlert("Warning", "You will loose all saved info on the phone. Proceed with Logout?", "Yes", "No"))
            {
                // These keys are cleared before navigating, so pages at the root see no stored
                // user.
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

        private async void FlowListView_OnFlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The cast throws if the tapped item is not an EL_HomeData.
            EL_HomeData item = (EL_HomeData)e.Item;
            string itemName = item.ItemName;

            // Contains is case-sensitive, so only labels holding upper-case "CLASS" or "CHAT"
            // navigate; any other label does nothing.
            if (itemName.Contains("CLASS"))
            {
                await Navigation.PushAsync(new EL_StaffAllocations());
            }
            else if (itemName.Contains("CHAT"))
            {
                await Navigation.PushAsync(new EL_MyChatList());
            }
          
        }

        void GetFullProfile(object sender, EventArgs e)
        {
        }

        private void cmdAppHome_Clicked(object sender, EventArgs e)
        {
            // The navigation task is not awaited, so the handler returns before the pop finishes.
            Navigation.PopToRootAsync();
        }

        protected override async void OnAppearing()
        {
            // The list is rebuilt on every appearance, so returning to this page resets the grid
            // to these six tiles.
            subFeatures.FlowItemsSource = new List<MenuItemModel> {
                new MenuItemModel("icon_classes.png", "My Classes", "Digital Classes"),               
                new MenuItemModel("icon_money.png", "Teaching Claims", "Teaching Claims"),
                new MenuItemModel("icon_announcements.png", "Announcements", "Announcements"),
                new MenuItemModel("icon_web.png", "E-Resources Centre", "Journals & E-Books"),
                new MenuItemModel("icon_downloads.png", "Digital Library", "Digital Library"),
                new MenuItemModel("icon_web.png", "NORNETOR Repository", "DSpace Repository")
            };
            subFeatures.FlowUseAbsoluteLayoutInternally = true;
            // With two columns, the six tiles form three rows.
            subFeatures.FlowColumnCount = 2;
            subFeatures.FlowRowBackgroundColor = Color.Transparent;
            subFeatures.FlowColumnExpand = DLToolkit.Forms.Controls.FlowColumnExpand.Proportional;
            
            base.OnAppearing();
        }

        private async void subFeatures_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            MenuItemModel item = (MenuItemModel)e.Item;
            // Branches are checked in order, and the first match wins. All branches but "Teaching
            // Claims" use a substring test, while that one needs an exact match. A label matching
            // no branch does nothing.
            string itemName = item.menu_label;

            if (itemName.Contains("Classes"))
            {
                await Navigation.PushAsync(new EL_StaffAllocations());
            }
            else if (itemName.Contains("Announcements"))
            {
                // The base address comes from the stored "campus" preference, or "-" when it is
                // unset. It is joined with the staff announcements path and query.
                WebsiteViewer pageLink = new WebsiteViewer(MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + "/MobileAnnouncements.aspx?role=Staff", "Announcements");
                await Navigation.PushAsync(pageLink);
            }
            else if (itemName.Contains("E-Resources"))
            {
                await Navigation.PushAsync(new EL_EResources());
            }

            else if (itemName.Contains("Digital Library"))
            {
                await Navigation.PushAsync(new DigitalLibHome());
            }

            else if (itemName.Contains("NORNETOR Repository"))
            {
                Uri uri = new Uri("http://repository.example");
                await OpenBrowserAsync(uri);
            }

            else if (itemName == "Teaching Claims")
            {
                await Navigation.PushAsync(new ClaimingCentre());
            }
        }

        /// <summary>
        /// Launcher passes the URI to the device's handler, so the page opens outside the app.
        /// </summary>
        public async System.Threading.Tasks.Task OpenBrowserAsync(Uri uri)
        {
            await Launcher.OpenAsync(uri);
        }

    }
}
