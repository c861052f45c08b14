/*
 * Shows the user's course allocations in a list and opens a results page for the tapped course.
 * OnAppearing and pull-to-refresh both run RefreshAllocations under a loading dialog. When online,
 * it downloads the allocations as JSON and stores them in the allocation_json preference. Whether
 * online or not, it then reads that stored JSON back, filters it and binds it to the list. The
 * stored JSON is the offline copy, so the last successful download is still shown without a
 * connection.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using ralvoria.Model;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using ralvoria.Libraries;

namespace ralvoria.Views
{
    public partial class TeachingAllocation : ContentPage
    {
        /// <summary>
        /// One client instance is shared by every refresh of this page.
        /// </summary>
        HttpClient _client = new HttpClient();
        public TeachingAllocation()
        {
            InitializeComponent();

            EL_Headers head = new EL_Headers();

            // The header label takes its text from EL_Headers.class_header.
            lbl_header.Text = head.class_header;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                //start pg
                using (UserDialogs.Instance.Loading("Loading...")) { await RefreshAllocations(); }
            }
            catch (Exception ex)
            {
                // Any exception escaping the refresh, such as int.Parse failing on a non-numeric
                // stored semester, leaves the list empty.
                lv_allocations.ItemsSource = null;
            }
        }

        private void lv_allocations_Refreshing(object sender, EventArgs e)
        {
            try
            {
                // RefreshData is async void, so this returns before the fetch finishes, and its
                // errors are caught inside RefreshData, not here.
                RefreshData();

                lv_allocations.IsRefreshing = false;
            }
            catch (Exception ex)
            {
                lv_allocations.ItemsSource = null;
            }
        }

        /// <summary>
        /// Ends by filtering the cached list against the stored preferences: with sem "2", acad
        /// "2023" and userno "E10", only items with sem 2, acad_year "2023" and lecturerID "E10"
        /// remain. If nothing is stored, the defaults "0", "0" and "-" apply.
        /// </summary>
        protected async Task RefreshAllocations()
        {
            //fetch allocations

            //check connection *if online
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                //try
                try
                {
                    // Campus base address plus a DataFinder query; any missing preference is sent
                    // as its default "-" or "0".
                    string webApi = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) +
                                    String.Format("DataFinder.aspx?dataFormat=mycourses&empcode={0}&acad={1}&sem={2}&csid={3}", Preferences.Get("userno", "-"), Preferences.Get("acad", "0"), Preferences.Get("sem", "0"), Preferences.Get("course_id", "0"));

                    var content = await _client.GetStringAsync(webApi);
                    // If the response body is the JSON null, the List constructor throws
                    // ArgumentNullException, which the catch below handles.
                    List<CourseAllocationModel> resultsList = new List<CourseAllocationModel>(JsonConvert.DeserializeObject<List<CourseAllocationModel>>(content));

                    //check
                    if (resultsList.Count > 0)
                    {
                        // Only a non-empty download replaces the cache, so an empty response keeps
                        // the last good copy.
                        Preferences.Set("allocation_json", content);
                    }
                    else
                    {
                        // Rebound at the end of the method from the cached JSON.
                        lv_allocations.ItemsSource = null;
                    }
                }
                catch (Exception ex)
                {
                    // As in the empty case, the list is rebound from the cache after this.
                    lv_allocations.ItemsSource = null;
                }
            }
            else
            {
                //nointernt popup
                if (Preferences.Get("internet", "-") == "-")
                {
                    // The popup appears only while the "internet" preference is unset.
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }

            //fetch offline allocations
            List<CourseAllocationModel> allocations = new List<CourseAllocationModel>(JsonConvert.DeserializeObject<List<CourseAllocationModel>>(Preferences.Get("allocation_json", "[]")));

            //filter by semester, year
            allocations = allocations.Where(c => c.sem == int.Parse(Preferences.Get("sem", "0")) && c.acad_year == Preferences.Get("acad", "0").ToString() && c.lecturerID == Preferences.Get("userno", "-")).ToList();
            
            //populate staff allocations
            lv_allocations.ItemsSource = allocations;
        }

        /// <summary>
        /// Runs the same loading-wrapped refresh as OnAppearing, for pull-to-refresh.
        /// </summary>
        private async void RefreshData()
        {
            try
            {
                //start pg
                using (UserDialogs.Instance.Loading("Loading...")) { await RefreshAllocations(); }
            }
            catch (Exception ex)
            {
                lv_allocations.ItemsSource = null;
            }
        }

        /// <summary>
        /// The cast throws if the tapped item is not a CourseAllocationModel, and the catch shows
        /// the message. PushAsync is not awaited.
        /// </summary>
        private void lv_allocations_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            //navigate to students list

            try
            {
                //convert item tapped to course allocation model
                CourseAllocationModel allocation = (CourseAllocationModel)e.Item;

                //navigate to enter results
                Navigation.PushAsync(new ralvoria.Views.StaffResultsCentre(allocation.course_id, allocation.course_name, allocation.sem.ToString(), allocation.cyear.ToString(), allocation.acad_year, allocation.progname,allocation.lect_session, allocation.prog_id));
            }
            catch (Exception ex)
            {
                DisplayAlert("Error ", "Error! [" + ex.Message + "]", "OK");
            }
        }

        private void cmdResults_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Does the same as lv_allocations_ItemTapped, passing the same allocation fields to
        /// StaffResultsCentre.
        /// </summary>
        private void lv_allocations_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            //navigate to students list

            try
            {
                //convert item tapped to course allocation model
                CourseAllocationModel allocation = (CourseAllocationModel)e.Item;

                //navigate to enter results
                Navigation.PushAsync(new ralvoria.Views.StaffResultsCentre(allocation.course_id, allocation.course_name, allocation.sem.ToString(), allocation.cyear.ToString(), allocation.acad_year, allocation.progname, allocation.lect_session, allocation.prog_id));
            }
            catch (Exception ex)
            {
                DisplayAlert("Error ", "Error! [" + ex.Message + "]", "OK");
            }
        }
    }
}
