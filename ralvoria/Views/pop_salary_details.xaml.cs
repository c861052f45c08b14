/*
 * Shows the allowance or deduction lines of one payroll month and year in a popup list.
 * OnAppearing first fetches the JSON under a loading dialog and caches it in Preferences, then
 * DisplaySalaryInfo reads that cache back and fills the list. When the "campus" preference is
 * "Main Campus" and the year is 2024, a separate payroll API is used and its reply is read into a
 * wrapper type with a data member. Any other campus or year uses that campus's DataFinder page,
 * whose reply is read as a plain array.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ralvoria.Model;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using ralvoria.Libraries;
using Rg.Plugins.Popup.Extensions;

namespace ralvoria.Views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class pop_salary_details : Rg.Plugins.Popup.Pages.PopupPage
    {
        string _Category;
        string _month;
        string _year;
        HttpClient _client = new HttpClient();

        public pop_salary_details(string Category, string month, string year)
        {
            InitializeComponent();
            _Category = Category;
            _month = month;
            _year = year;

            // Only the category is upper-cased. For example, "Allowances", "March", "2024" gives
            // "ALLOWANCES DETAILS FOR" and then "March 2024" on a second line.
            lbl_header.Text = string.Format("{0} DETAILS FOR\n{1} {2}", Category.ToUpper(), month, year);
        }
        protected async Task RefreshSalaryDetails()
        {
            try
            {
                string pURL = "";
                // A year that is not a number makes int.Parse throw here, so the error alert is
                // shown and nothing is cached.
                if (Preferences.Get("campus", "-") == "Main Campus" && int.Parse(_year) == 2024)
                {
                    if (_Category == "Allowances")
                        pURL = MobileConfig.Version4api +  "External/PayrollAllowances?year="+ _year + "&month="+ _month + "&empCode=" + Preferences.Get("userno", "-");
                    else
                        pURL = MobileConfig.Version4api + "External/PayrollDeductions?year=" + _year + "&month=" + _month + "&empCode=" + Preferences.Get("userno", "-");
                }
                else
                {
                    // The format arguments are in a different order from the query: {0} is the
                    // user number, {1} the category, {2} the year and {3} the month.
                    pURL = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("DataFinder.aspx?dataFormat=salarydetails&category={1}&years={2}&months={3}&empcode={0}", Preferences.Get("userno", "-"), _Category, _year, _month);
                }
                var myContent = await _client.GetStringAsync(pURL);
                // The response is passed to DisplaySalaryInfo through the "SalaryDetails"
                // preference of this category, month and year. If the request fails, this line is
                // skipped and the error shown, so the list shows what the last successful load of
                // the same details saved.
                Preferences.Set("SalaryDetails" + _Category + _month + _year, myContent);
                return;
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert("Error! " + ex.Message, null, null);
                return;
            }
        }

        private void DisplaySalaryInfo()
        {
            try
            {
                // These checks must match the branch chosen in RefreshSalaryDetails, because the
                // cached JSON has a different shape on each path.
                if (Preferences.Get("campus", "-") == "Main Campus" && int.Parse(_year) == 2024 && _Category.ToUpper() == "DEDUCTIONS")
                {
                    PayrollDeductionData jsonArray = JsonConvert.DeserializeObject<PayrollDeductionData>(Preferences.Get("SalaryDetails" + _Category + _month + _year, "[]"));
                    lv_salary_summary.ItemsSource = jsonArray.data;
                }
                else if (Preferences.Get("campus", "-") == "Main Campus" && int.Parse(_year) == 2024 && _Category.ToUpper() == "ALLOWANCES")
                {
                    PayrollAllowanceData jsonArray = JsonConvert.DeserializeObject<PayrollAllowanceData>(Preferences.Get("SalaryDetails" + _Category + _month + _year, "[]"));
                    lv_salary_summary.ItemsSource = jsonArray.data;
                }
                else
                {
                    // If nothing has been cached yet, the "[]" default gives an empty list.
                    List<SalaryDetailsModel> jsonArray = new List<SalaryDetailsModel>(JsonConvert.DeserializeObject<List<SalaryDetailsModel>>(Preferences.Get("SalaryDetails" + _Category + _month + _year, "[]")));
                    lv_salary_summary.ItemsSource = jsonArray;
                }

            }
            catch (Exception ex)
            {
                // Any parse or deserialization error is dropped silently, and the list keeps
                // whatever it showed before.
                return;
            }
        }

        protected override async void OnAppearing()
        {
            // Disposing the loading dialog closes it once the fetch ends, before the list is
            // filled.
            using (UserDialogs.Instance.Loading("Loading..."))
            {
                await RefreshSalaryDetails();
            };
            DisplaySalaryInfo();
            base.OnAppearing();
        }

        private async void cmdClose_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }
    }
}
