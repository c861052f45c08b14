/*
 * Shows the student's passouts for a chosen academic year and semester. Every refresh path calls
 * RefreshPassouts and then DisplayPassouts: on page appearing, on pull-to-refresh, on a semester
 * change and after a delete. RefreshPassouts downloads the server's JSON into the "mypassouts"
 * preference. DisplayPassouts reads that stored JSON back and filters it by the two pickers.
 * Because the list is read from the preference and not from the response, the last saved data is
 * still shown when offline.
 */
using Acr.UserDialogs;
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StudentPassouts : ContentPage
    {
        /// <summary>
        /// One client is reused for every request the page makes.
        /// </summary>
        HttpClient _client = new HttpClient();

        public StudentPassouts()
        {
            InitializeComponent();

            try
            {
                int currentyear = DateTime.Today.Year;
                // Academic years are treated as starting in July: in March 2024 currentyear
                // becomes 2023, giving "2023/2024", while in September 2024 it stays 2024, giving
                // "2024/2025".
                if (DateTime.Today.Month < 7)
                    currentyear -= 1;
                // Adds the five most recent years, newest first, so index 0 is the current year.
                for (int i = 0; i < 5; i++)
                {
                    txt_acadyear.Items.Add($"{(currentyear-i)}/{(currentyear-i + 1)}");
                }

                txt_acadyear.SelectedIndex = 0;

                // Picker items have the form "Semester N"; later code uses Substring(9, 1) to take
                // the single character after "Semester ".
                txt_semester.SelectedItem = "Semester " + MobileConfig.DefaultSemester("Semester", Preferences.Get("campus", "-"));


            }
            catch (Exception )
            {
               
            }


        }
        private async void lv_passouts_Refreshing(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshPassouts();
            }
            DisplayPassouts(); lv_passouts.IsRefreshing = false;
        }

        protected async Task RefreshPassouts()
        {
            //check conncectivity
            if (Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)//internet access
            {
                try
                {
                    // For "Semester 2", Substring(9, 1) yields "2", which is sent as the sem
                    // parameter.
                    string api = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + $"DataFinder.aspx?dataFormat=studentpassouts&regno={Preferences.Get("userno", "-")}&acad={txt_acadyear.SelectedItem.ToString()}&sem={txt_semester.SelectedItem.ToString().Substring(9, 1)}";
                    var output = await _client.GetStringAsync(api);


                    // The cache is overwritten with whatever the server returned, even an empty
                    // list, so DisplayPassouts only ever sees the latest response.
                    Preferences.Set("mypassouts", output);

                    // An exact "[]" body is how an empty result is recognised.
                    if (output == "[]")
                        await DisplayAlert("Error! ", "No Passouts Found", "OK");

                }
                catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
                {
                    // Only network failures and timeouts are reported; any other exception is
                    // ignored and the cache keeps its earlier value.
                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                }
                catch (Exception)
                {

                }
            }
            else
            {
                // The cache is left untouched here, so the caller's DisplayPassouts shows the last
                // saved list.
                await DisplayAlert("NORNETOR Mobile ", "No Connection. Saved Data will be used", "OK");
            }

        }
        protected override async void OnAppearing()
        {
            //check conncectivity
            await RefreshPassouts();


            DisplayPassouts();
           base.OnAppearing();
        }

        private void DisplayPassouts()
        {
            try
            {
                // With nothing cached, the default "[]" yields an empty list; the filter compares
                // acadyear as text and semester as a number.
                List<PassoutModel> passouts = new List<PassoutModel>(JsonConvert.DeserializeObject<List<PassoutModel>>(Preferences.Get("mypassouts", "[]")));
                //display these passouts
                passouts = passouts
                    .Where(c => c.acadyear == txt_acadyear.SelectedItem.ToString() && c.semester == int.Parse(txt_semester.SelectedItem.ToString().Substring(9, 1)))
                    .ToList();

                // If parsing or filtering throws, the previous ItemsSource stays on screen.
                lv_passouts.ItemsSource = passouts;
            }
            catch (Exception)
            {
            }
        }
        private async void lv_passouts_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            PassoutModel passout = (PassoutModel)e.Item;
            var confirmed = await DisplayAlert("Warning", "Do you want to Delete Passout?", "Yes", "No");

            if (confirmed)
            { 
               await DeletePassout(passout._id);
            }
        }

        private async void txt_semester_SelectedIndexChanged(object sender, EventArgs e)
        {
            await RefreshPassouts();

            DisplayPassouts();
        }

        private async void NewPassout(object sender, EventArgs e)
        {
            // The new-passout page receives the year text and the one-digit semester taken from
            // the pickers.
            await Navigation.PushAsync(new NewPassout(txt_acadyear.SelectedItem.ToString(), txt_semester.SelectedItem.ToString().Substring(9, 1)));
        }

        protected async Task DeletePassout(int _id )
        {
            //check conncectivity
            if (Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)//internet access
            {
                try
                {
                    string api = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + $"DataFinder.aspx?dataFormat=DeletePassout&_id={_id}";

                    var output = await _client.GetStringAsync(api); 
                    // The server's reply text is shown to the user as-is.
                    await DisplayAlert("NORNETOR Mobile", output, "OK");
                }
                catch (Exception ex)
                {

                    UserDialogs.Instance.Alert("Error! " + ex.Message);
                
                }
                // This reload runs whether or not the delete succeeded, so the list reflects the
                // server's current state.
                await RefreshPassouts();

                DisplayPassouts();
            }
            else if (Preferences.Get("internet", "-") == "-") // no connectivity
            {
               

                // The offline popup appears only while the "internet" preference is unset;
                // otherwise an offline delete does nothing.
                await Navigation.PushPopupAsync(new pop_nointernet());
            }
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {

        }
    }
}
