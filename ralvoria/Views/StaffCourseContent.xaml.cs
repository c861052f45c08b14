/*
 * Lists a staff member's courses for a chosen academic year and semester. The constructor fills
 * both pickers and loads the list, and RefreshData shows a loading dialog while RefreshAllocations
 * fetches JSON from the campus web address. A non-empty result is cached in Preferences, and that
 * cache is then filtered by the pickers. Search filters the same cache by name, and tapping a
 * course opens its content list.
 */
using ralvoria.Libraries;
using ralvoria.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StaffCourseContent : ContentPage
    {
        
HttpClient _client = new HttpClient();

public StaffCourseContent()
{
InitializeComponent();
try
{
    // An academic year starts in July, so before July the current year belongs to the previous
    // one. For example, in March 2025 year becomes 2024, the first item is "2024/2025" and four
    // earlier years follow.
    int year = DateTime.Today.Year;
    if (DateTime.Today.Month < 7)
    {
year--;
}
for (int i = 0; i < 5; i++)
{
txt_year.Items.Add(string.Format("{0}/{1}", year - i, ((year - i) + 1).ToString()));
}

txt_year.SelectedIndex = 0;
var data = new List<string>();
data.Add("Semester 1");
data.Add("Semester 2");
data.Add("Semester 3");

txt_semester.ItemsSource = data;
// Selected once the items are there; set earlier, the index would fall back to -1.
txt_semester.SelectedIndex = 0;
txt_semester.Title = "Semester";
txt_year.Title = "Academic Year";

RefreshData();
}
catch (Exception)
{
}
}


void txt_semester_SelectedIndexChanged(object sender, EventArgs e)
{
try
{
RefreshData();
}
catch (Exception)
{
lv_courses.ItemsSource = null;
}
}

protected async Task RefreshAllocations()
{
try
{
// Substring(9, 1) takes the tenth character of "Semester 1", which is its digit, so the server
// gets "1". The semester items must keep that exact form.
string url = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + string.Format("DataFinder.aspx?dataFormat=mycontentcourses&empcode={0}&acad={1}&sem={2}&role={3}", Preferences.Get("userno", "-"), txt_year.SelectedItem.ToString(), txt_semester.SelectedItem.ToString().Substring(9, 1), Application.Current.Properties["role"]);
string response = await _client.GetStringAsync(url);
Application.Current.Properties["content_courses"] = response;

var allocation = JsonConvert.DeserializeObject<List<CourseAllocationModel>>(response);
if (allocation.Count > 0)
{
Preferences.Set("content_courses", response);
}
else
{
lv_courses.ItemsSource = null;
}
}
catch (Exception)
{
lv_courses.ItemsSource = null;
}
// The cache is read even when the request failed or returned nothing, so the list falls back to
// the last saved courses, filtered to the selected year and semester.
var list = JsonConvert.DeserializeObject<List<CourseAllocationModel>>(Preferences.Get("content_courses", "[]"));
list = list.Where(c => c.sem == int.Parse(txt_semester.SelectedItem.ToString().Substring(9, 1)) && c.acad_year == txt_year.SelectedItem.ToString()).ToList();
lv_courses.ItemsSource = list;
}

private async void RefreshData()
{
try
{
using (UserDialogs.Instance.Loading("Loading...", null, null, true, null))
{
await RefreshAllocations();
}
}
catch (Exception)
{
lv_courses.ItemsSource = null;
}
finally
{
// Stops any pull-to-refresh spinner, whether loading succeeded or not.
lv_courses.IsRefreshing = false;
}
}


void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
{
Search();
}

void Search()
{
try
{
var list = JsonConvert.DeserializeObject<List<CourseAllocationModel>>(Preferences.Get("content_courses", "[]"));

string searchText = txtSearch.Text;
var theSearch = list;
// Only the search text is upper-cased, so a course matches only if its stored name contains the
// upper-case text. A null search text throws, which clears the list and shows the alert.
theSearch = theSearch.Where(c => c.course_name.Contains(searchText.ToUpper()) && c.sem == int.Parse(txt_semester.SelectedItem.ToString().Substring(9, 1)) && c.acad_year == txt_year.SelectedItem.ToString()).ToList();
lv_courses.ItemsSource = theSearch;
}
catch (Exception)
{
lv_courses.ItemsSource = null;
DisplayAlert("Error ", "Error! Try again", "OK");
}
}

void lv_courses_ItemTapped(object sender, ItemTappedEventArgs e)
{
CourseAllocationModel model = (CourseAllocationModel)e.Item;

Navigation.PushAsync(new CourseContentList(model.lecturerID, model.acad_year, model.course_id, model.course_name));
}
}
}
