/*
 * Shows a signed-in applicant's details, read from stored preferences, with a one-column menu that
 * leads to the application form and payments pages. The constructor fills the labels, falling back
 * to "-" for any missing key, works out the status from the "formlock" flag, and builds the menu.
 * Tapping a menu item picks a page by matching words in its label. Logout clears the stored
 * applicant keys and returns to the root page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using DLToolkit.Forms.Controls;
using Acr.UserDialogs;
using ralvoria.Model;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicantHome : ContentPage
    {
        public ApplicantHome()
        {
            InitializeComponent();
            this.txt_applic_name.Text = "WELCOME " + Preferences.Get("applic_name", "-").ToUpper();
            this.txt_applic_no.Text = Preferences.Get("applic_no", "-");
            this.txt_applic_phone.Text = Preferences.Get("applic_phone", "-");
            this.txt_applic_email.Text = Preferences.Get("applic_email", "-");
            string status = "Pending";
            // Status is "Submitted" only when formlock is exactly "1". Any other value, including
            // the "0" default, shows "Pending".
            if (Preferences.Get("formlock", "0") == "1")
            {
                status = "Submitted";
            }
            else
            {
                status = "Pending";
            }
            this.txt_applic_status.Text = status;
            subFeatures.FlowItemsSource = new List<MenuItemModel>()
            {
                 new MenuItemModel("ic_elearning.png", "My Application Form", "View | Fill Application Form"),
                 new MenuItemModel("ic_salary.png", "My Payments", "View | make payments on phone"),
                 new MenuItemModel("ic_passout.png", "Admission Letters", "Download Admission Letter")
            };
            subFeatures.FlowUseAbsoluteLayoutInternally = true;
            // A single column puts each menu entry on its own full-width row.
            subFeatures.FlowColumnCount = 1;
            subFeatures.FlowRowBackgroundColor = Color.Transparent;
            subFeatures.FlowColumnExpand = DLToolkit.Forms.Controls.FlowColumnExpand.Proportional;
        }

        private void cmdLogout_Clicked(object sender, EventArgs e)
        {
            // Clears the applicant keys before returning to the root page.
            Preferences.Set("applic_no", null);
            Preferences.Set("applic_name", null);
            Preferences.Set("applic_phone", null);
            Preferences.Set("applic_email", null);
            Preferences.Set("applic_status", null);
            
            Navigation.PopToRootAsync();
        }

        private void cmdAppHome_Clicked(object sender, EventArgs e)
        {
            Navigation.PopToRootAsync();
        }

        private void subFeatures_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            MenuItemModel info = (MenuItemModel)e.Item;
            // Matching is by case-sensitive substring, and "Form" is tested first. A label
            // containing both words opens the form centre, and a label containing neither opens
            // nothing.
            if (info.menu_label.Contains("Form"))
            {
                // PushAsync is not awaited, so the loading dialog is disposed as soon as the call
                // returns and may close before the new page appears.
                using (var progress = UserDialogs.Instance.Loading("Loading...", null, null, true))
                {
                    Navigation.PushAsync(new ApplicationFormCentre());
                }
            }
            else if (info.menu_label.Contains("Payment"))
            {
                Navigation.PushAsync(new ApplicPayments());
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
