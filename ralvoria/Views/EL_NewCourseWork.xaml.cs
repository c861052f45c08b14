/*
 * Creates or edits a coursework task. The constructor fills the title and deadline from saved
 * preferences. The button click asks for confirmation, then sends the task to the campus staff API
 * as new or as an edit, depending on the saved "cwid". A successful send stores and shows the
 * reply, and turns the button into a red "Close" that pops the page on the next click. Leaving the
 * page resets "cwid" and "cw_text", so the next visit starts as a new task.
 */
using Acr.UserDialogs;
using ralvoria.Libraries;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
	public partial class EL_NewCourseWork : ContentPage
	{
        /// <summary>
        /// One client is reused by every Submit call on this page.
        /// </summary>
        private HttpClient _client = new HttpClient();
        public EL_NewCourseWork()
		{
            InitializeComponent();
            EL_Headers header = new EL_Headers();
            // A null header text falls back to empty.
            lbl_headerText.Text = header.class_header ?? "";
            txtTitle.Text = Xamarin.Essentials.Preferences.Get("cw_text", "");
            // "cw_date" is month first (MM-dd-yyyy, as EL_CourseWork stores it), read the same on any
            // phone culture; with none saved, today's date in that form.
            txtDeadline.Date = DateTime.Parse(Xamarin.Essentials.Preferences.Get("cw_date", DateTime.Today.ToString("MM-dd-yyyy")), System.Globalization.CultureInfo.InvariantCulture);
        }

        async void cmdAddNew_Clicked(object sender, EventArgs e)
        {
            // The same button submits until a send succeeds; after that its text is "Close" and a
            // click only leaves the page.
            if (cmdAddNew.Text != "Close")
            {
                if (await DisplayAlert("Coursework Submission", "Do you want to submit this task?", "Yes", "No"))
                {

                    try
                    {
                        using (UserDialogs.Instance.Loading("Uploading Coursework task..."))
                        {
                            // "0", which is also the default when nothing is saved, means a new
                            // task; any other id means an edit.
                            if (Xamarin.Essentials.Preferences.Get("cwid", "0").ToString() == "0")
                            {
                                await Submit("NewCourseWork");
                            }
                            else
                            {
                                await Submit("EditCourseWork");
                                // Cleared only once the edit is saved (the button then reads
                                // "Close"), so a retry after a failed save is still this edit.
                                if (cmdAddNew.Text == "Close")
                                {
                                    Xamarin.Essentials.Preferences.Set("cwid", "0");
                                    Xamarin.Essentials.Preferences.Set("cw_text", "");
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {

                        // Submit catches its own errors, so this runs only when something outside
                        // it throws, such as the loading dialog; the retry goes without the dialog
                        // and is labelled as new.
                        await Submit("NewCourseWork");
                    }

                }
            }
            else
            {
                await Navigation.PopAsync();
            }
        }

        private async Task Submit(string op)
        {
            // Without internet nothing is sent and the button keeps its text.
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    string LinkURL = MobileConfig.GetWebAddress(Xamarin.Essentials.Preferences.Get("campus", "-"));
                    // Placeholders are out of order: {3} is the operation and {4} the task id,
                    // read from "cwid" at send time; "0" marks a new task. The deadline goes as
                    // "MM-dd-yyyy", as for tests.
                    LinkURL = LinkURL + string.Format("staff_api.aspx?data={3}&cid={0}&question={1}&deadline={2}&id={4}", Xamarin.Essentials.Preferences.Get("cid", "0"), Uri.EscapeDataString(txtTitle.Text ?? ""), txtDeadline.Date.ToString("MM-dd-yyyy"), op, Xamarin.Essentials.Preferences.Get("cwid", "0"));
                    string response = await _client.GetStringAsync(LinkURL);
                    // The raw response text is saved as is and also shown as is in the alert.
                    Xamarin.Essentials.Preferences.Set("course_work_json", response);
                    await DisplayAlert("NORNETOR Mobile", response, "OK");
                    // Reached only when the request succeeded, so "Close" marks a saved task.
                    cmdAddNew.Text = "Close";
                    cmdAddNew.BackgroundColor = Color.Red;
                }
                catch (Exception ex)
                {
                    // On failure the button keeps its text so the user can submit again.
                    await DisplayAlert("NORNETOR Mobile", "Error!" + ex.Message, "OK");
                }
            }
            else
            {
                // The no-internet popup shows only while "internet" is unset (default "-"); any
                // stored value suppresses it.
                if (Xamarin.Essentials.Preferences.Get("internet", "-") == "-")
                    await Navigation.PushPopupAsync(new pop_nointernet());
            }
        }

        protected override void OnDisappearing()
        {
            // Runs whenever the page disappears, whether after a send or not, so a pending edit id
            // does not carry into the next time this page is opened.
            Xamarin.Essentials.Preferences.Set("cwid", "0");
            Xamarin.Essentials.Preferences.Set("cw_text", "");

            base.OnDisappearing();
        }
    }
}
