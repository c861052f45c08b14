/*
 * Shows the attachments of one coursework item. They are fetched from a campus-specific staff API
 * and cached as JSON in Preferences, and the list is always rebuilt from that cache. Appearing,
 * pull-to-refresh and the status and stream handlers all call RefreshAttachments. It checks
 * connectivity, downloads the list for the stored "cwid", saves it under "cw_attachment_json" and
 * binds it through DisplayAttachments. Tapping an item asks for confirmation, then opens the
 * document outside the app. Non-students can push a page to add an attachment.
 */
using ralvoria.Libraries;
using ralvoria.Model;
using Xamarin.Forms;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using System.Net.Http;
using Xamarin.Forms.Xaml;

using System.Net;
using Newtonsoft.Json;

namespace ralvoria.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EL_CourseworkAttachment : ContentPage
	{
        
        /// <summary>
        /// One client is reused for every refresh made while this page exists.
        /// </summary>
        HttpClient _client = new HttpClient();
		public EL_CourseworkAttachment ()
		{
			InitializeComponent ();

            _ = new EL_Headers();
            // Only an exact "Student" role hides the add button; with no stored role the default
            // "-" leaves it visible.
            if (Preferences.Get("role", "-") == "Student") {
                cmdAddNew.IsVisible = false;
            }
        }

        public async Task OpenBrowserAsync(Uri uri)
        {
            await Launcher.OpenAsync(uri);
        }


        protected async Task RefreshAttachments()
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        // Campus web address plus the query; with no stored coursework id the
                        // request asks for id "0".
                        string urlString = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("staff_api.aspx?data=CWAttachments&id={0}", Preferences.Get("cwid", "0"));

                        var result = await _client.GetStringAsync(urlString);
                        // The server sends "[]" for no attachments; that is cached too, so another
                        // coursework's list does not stay on screen.
                        if (result != "[]")
                        {
                            Preferences.Set("cw_attachment_json", result);
                            DisplayAttachments();

                        }
                        else
                        {
                            Preferences.Set("cw_attachment_json", result);
                            UserDialogs.Instance.Alert("No Results Found");
                        }

                        DisplayAttachments();
                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.Alert("General Error: " + ex.Message);
                    }
                }
                else
                {
                    UserDialogs.Instance.Alert("No Internet Connection");
                }

            }
            catch (Exception Ex)
            {
                UserDialogs.Instance.Alert("Error! " + Ex.Message);
            }

            // Runs even after an alert, so the list falls back to whatever JSON an earlier refresh
            // cached, or to an empty list if none was stored.
            DisplayAttachments();

        }

        protected override async void OnAppearing()
        {
            // Both error paths inside RefreshAttachments show alerts instead of throwing, so the
            // loading dialog is disposed once the await returns.
            using (var loading = UserDialogs.Instance.Loading("Loading...")) {
                await RefreshAttachments();
            };

            base.OnAppearing();
        }


        private void DisplayAttachments()
        {
            try
            {
                // On a parse failure the previous ItemsSource stays bound; a missing key parses
                // the default "[]" into an empty list.
                lv_CourseWorkAttachments.ItemsSource = JsonConvert.DeserializeObject<List<EL_TestAttachmentModel>>(Preferences.Get("cw_attachment_json", "[]"));
            }
            catch (Exception) { }
        }

        private async void lv_CourseWorkAttachments_Refreshing(object sender, EventArgs e)
        {

            await RefreshAttachments();
            // The list view's spinner stays on until this is cleared after the refresh finishes.
            lv_CourseWorkAttachments.IsRefreshing = false;
        }

		private async void onChangeStatus(object sender, EventArgs e)
        {
            await RefreshAttachments();
		}


		private async void onChangeStream(object sender, EventArgs e)
		{
			await RefreshAttachments();			
		}

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            Search();
        }

        private void Search() 
        {
            try
            {
                

                lv_CourseWorkAttachments.ItemsSource = JsonConvert.DeserializeObject<List<EL_TestAttachmentModel>>(Preferences.Get("cw_attachment_json", "[]"));
            }
            catch (Exception ) { }
        }

        private async void lv_CourseWorkAttachments_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (await DisplayAlert("Coursework Attachment", "View Document?","Yes", "No"))
            {
                EL_TestAttachmentModel attachment = (EL_TestAttachmentModel)e.Item;

                // The document name is appended directly to the campus coursework link, so any
                // separator must come from the configured base link.
                var uri = new Uri(MobileConfig.GetCourseWorkLink(Preferences.Get("campus", "-"))+ attachment.docname);
                await OpenBrowserAsync(uri);
            }
        }

        private void cmdClose_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void cmdNewItem_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new EL_NewAttachment());
        }
    }
}
