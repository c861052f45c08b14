/*
 * Admissions landing page that builds two tile menus each time it appears and routes taps to other
 * pages by matching text in the tapped item's label. Both menus use the FlowListView control; the
 * upper one has three columns and the lower one is a single column. The stored "applic_no"
 * preference decides whether applying leads to ApplicantHome or ApplicantLogin. Logging out
 * overwrites the stored profile preferences with null and returns to the root page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using ralvoria.Model;
using Xamarin.Essentials;
using Acr.UserDialogs;
using ralvoria.Libraries;

namespace ralvoria.Views
{
    public partial class AdmissionsHome : ContentPage
    {

        public AdmissionsHome()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed() {
            // The default back handling closes this page, back to the login page beneath it.
            return base.OnBackButtonPressed();
        }
      
        private async void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
          
        }

        private async void Button_Clicked(object sender, System.EventArgs e)
        {
            // The preferences are changed only after the user picks "Yes"; "No" leaves everything
            // stored.
            bool answer = await DisplayAlert("Warning", "You will loose all saved info on the phone. Proceed with Logout?", "Yes", "No");
            if (answer == true)
            {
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


       
        /// <summary>
        /// Called from OnAppearing, so the upper menu is rebuilt from this fixed list on every
        /// appearance.
        /// </summary>
        protected async Task GenerateMenu()
        {
            //List of Items in the DataModel
            mainFeatures.FlowItemsSource = new List<EL_HomeData>()
            {                
                new EL_HomeData("ic_coursework.png", "PROGRAMME INFO", "100+ Programmes", "Accredited")
                 ,new EL_HomeData("ic_stud.png", "APPLY NOW", "Apply or Check Status", "Pay on Mobile")
               
            };
            mainFeatures.FlowUseAbsoluteLayoutInternally = true;
            mainFeatures.FlowColumnCount = 3;
            mainFeatures.FlowRowBackgroundColor = Color.Transparent;


            // Proportional expansion lets the two items fill the three-column row instead of
            // leaving a fixed empty slot.
            mainFeatures.FlowColumnExpand = DLToolkit.Forms.Controls.FlowColumnExpand.Proportional;

        }

        private async void FlowListView_OnFlowItemTapped(object sender, ItemTappedEventArgs e)
        {

            // Routing compares substrings of ItemName: "PROGRAMME INFO" contains "PROGRAMME", and
            // "APPLY NOW" contains "APPLY".
            EL_HomeData value = e.Item as EL_HomeData;
            if (value.ItemName.Contains("PROGRAMME")  )
            {
                await Navigation.PushAsync(new ProgrammeInformation());

            } else if (value.ItemName.Contains("APPLY") )
            {
                // "-" is the fallback when no applicant number is stored, so any other stored
                // value counts as an existing applicant.
                if (Preferences.Get("applic_no","-") != "-")
                {
                    await Navigation.PushAsync(new ApplicantHome());
                }else
                {
                    await Navigation.PushAsync(new ApplicantLogin());
                }
                
            }
        }

        private void GetFullProfile(object sender, EventArgs e)
        {

        }
        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler returns before the navigation
            // finishes.
            Navigation.PopToRootAsync();
        }

        protected override async void OnAppearing()
        {
            // Each time the page appears, the stored admission list is reset to an empty JSON
            // array.
            Preferences.Set("admissionlist_json", "[]");
            // The loading dialog is shown while the menus are assigned and is dismissed when the
            // using block disposes it.
            using (Acr.UserDialogs.UserDialogs.Instance.Loading("Loading..."))
            {
                subFeatures.FlowItemsSource = new List<MenuItemModel>()
            {
                new MenuItemModel("ic_content_detail.png", "Programmes", "List of Programmes"),
                new MenuItemModel("ic_stud.png", "Apply Now", "Apply or check status"),
               new MenuItemModel("ic_content_detail.png", "Admission Lists", "Admission Lists by Status"),
               new MenuItemModel("ic_coursework.png", "Entry Requirements", "Admission Policies")

            };
                subFeatures.FlowUseAbsoluteLayoutInternally = true;
                // One column puts each of the four entries on its own row.
                subFeatures.FlowColumnCount = 1;
                subFeatures.FlowRowBackgroundColor = Color.Transparent;
                subFeatures.FlowColumnExpand = DLToolkit.Forms.Controls.FlowColumnExpand.Proportional;
                await GenerateMenu();
            }

            base.OnAppearing();
        }

        private async void subFeatures_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            MenuItemModel value = e.Item as MenuItemModel;


            // The checks run in order, so each label must contain only its own keyword; for
            // example, "Admission Lists" matches no branch before "Lists".
            if (value.menu_label.Contains("Apply")  )
            {
                if (Preferences.Get("applic_no", "-") != "-")
                {
                    await Navigation.PushAsync(new ApplicantHome());
                }
                else
                {
                    await Navigation.PushAsync(new ApplicantLogin());
                }
            } else if (value.menu_label.Contains("Programmes"))
            {
                await Navigation.PushAsync(new ProgrammeInformation());
            }
            else if (value.menu_label.Contains("Announcement"))
            {
                await Navigation.PushAsync(new EL_ClassAnnoucements());
            }
            else if (value.menu_label.Contains("Lists"))
            {
                // The action sheet returns "Cancel" or null when dismissed; in that case the previous
                // "AdmissionCampus" value is kept, and AdmissionsList still opens with it.
                string result = await DisplayActionSheet("Select Campus", "Cancel", "", "Main Campus", "Kampala Campus", "Females Campus","Arua Campus");
                if(result != "Cancel" && result != null)
                {
                    Preferences.Set("AdmissionCampus", result);
                }
                
                // AdmissionsList is opened even after a cancelled choice.
                await Navigation.PushAsync(new AdmissionsList());
            }
            else if (value.menu_label.Contains("Entry"))
            {
                // The file name is appended directly to the base link, so the base link must
                // supply any separating slash.
                Uri uri = new Uri(MobileConfig.AdmissionsLink + "admission_req.pdf");
                await OpenBrowserAsync(uri);
            }
        }

        /// <summary>
        /// Passes the address to Launcher.OpenAsync, which asks the platform to open it in an
        /// outside app such as the browser.
        /// </summary>
        public async Task OpenBrowserAsync(Uri uri)
        {
            await Launcher.OpenAsync(uri);
        }
    }
}
