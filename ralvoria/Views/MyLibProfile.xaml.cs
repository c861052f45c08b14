/*
 * Fetches the signed-in member's library profile as JSON from a campus-specific address, caches
 * the raw text in Preferences, then deserializes that cache into the list view. RefreshProfile
 * must finish before DisplayProfile, which reads only the cache, so a failed request still shows
 * the last saved profile.
 */
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyLibProfile : ContentPage
    {
        HttpClient _client = new HttpClient();

        public MyLibProfile()
        {
            InitializeComponent();
            // Missing preferences show as "-" in the header.
            lbl_header.Text = "LIB PROFILE FOR " + Preferences.Get("username", "-").ToUpper() + "\n[" + Preferences.Get("userno", "-").ToString() + "]";
        }

        protected override async void OnAppearing()
        {
            using (Acr.UserDialogs.UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshProfile();
            }
            DisplayProfile();

            base.OnAppearing();
        }

        private async void lv_opac_Refreshing(object sender, EventArgs e)
        {
            await RefreshProfile();
            DisplayProfile();
            lv_opac.IsRefreshing = false;
        }

        protected async Task RefreshProfile()
        {
            try
            {
                string _url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + String.Format("DataFinder.aspx?dataFormat=libprofile&mem_no={0}", Preferences.Get("userno", "-"));
                // Saving the raw response lets DisplayProfile and later visits reuse it without
                // refetching.
                Preferences.Set("mylibprofile", await _client.GetStringAsync(_url));
            }
            catch (Exception)
            {
                // DisplayProfile runs right afterwards and rebinds from the cache.
                lv_opac.ItemsSource = null;
            }
        }

        private void DisplayProfile()
        {
            // With no saved profile, the "[]" default yields an empty list.
            List<LibProfileModel> data = new List<LibProfileModel>(JsonConvert.DeserializeObject<List< LibProfileModel >> (Preferences.Get("mylibprofile", "[]")));
            
            lv_opac.ItemsSource = data;
        }
    }
}
