/*
 * Page for creating or editing a course announcement. The constructor fills the header and fields
 * from values already stored in Preferences. The button first confirms, then calls Submit with
 * NewAnnouncement or EditAnnouncement depending on the stored anid. Submit sends the fields as a
 * GET query to the staff API, shows the reply as a toast, and relabels the button "Close", so the
 * next click leaves the page. Preferences and the button's text are the state the handlers share.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_NewClassAnnoucement : ContentPage
    {
        /// <summary>
        /// One client per page instance, reused by every Submit call.
        /// </summary>
        HttpClient _client = new HttpClient();
        public EL_NewClassAnnoucement()
        {
            InitializeComponent();
            // The header has three lines: course name, course id in brackets, then program name,
            // with "-" for any missing value.
            lbl_headerText.Text = Preferences.Get("course_name", "-") + "\n[" + Preferences.Get("course_id", "-") +"]\n"+ Preferences.Get("prog_name", "-");
            txtTitle.Text = Preferences.Get("ann_title", "");
            txtText.Text = Preferences.Get("ann_text", "");
            txtAuthor.Text = Preferences.Get("ann_author", "");
            
            string display_status = "";
            // A stored stat of "0" shows as Displayed and any other value as Hidden; Submit maps
            // the picker back the other way.
            if (Preferences.Get("ann_stat", "0") == "0")
            {
                display_status = "Displayed";
            }
            else
            {
                display_status = "Hidden";
            }
            txt_DisplayStatus.SelectedItem = display_status;
        }
        private async void cmdAddNew_Clicked(object sender, EventArgs e)
        {
            // The button text doubles as state: it reads "Close" only after a successful reply,
            // and then the click just pops the page.
            if (cmdAddNew.Text != "Close")
            {
                //-------------------------------------------------------------------
                //                First lets confirm we have the data
                //-------------------------------------------------------------------
                var answer = await DisplayAlert("Announcement Submission", "Do you want to submit this announcement?", "Yes", "No");
                if (answer == true)
                {
                    //-------------------------------------------------------------------
                    //                        Call the function that connect to our web service
                    //-------------------------------------------------------------------
                    try
                    {
                        using (UserDialogs.Instance.Loading("Submitting Announcement...", null, null, true))
                        {
                            // An anid of "0" means no existing record, so a new one is created;
                            // any other id is sent as the record to edit.
                            if (Preferences.Get("anid", "0").ToString() == "0")
                            {
                                await Submit("NewAnnouncement");
                            }
                            else
                            {
                                await Submit("EditAnnouncement");
                                // This reset must come after Submit, because Submit reads anid
                                // into the request. Clearing it makes the next open of this page
                                // start a new announcement. It is done only once the service has
                                // replied (the button is "Close"), so a failed edit is retried as an edit.
                                if (cmdAddNew.Text == "Close")
                                {
                                    Preferences.Set("anid", "0");
                                    Preferences.Set("ann_text", "");
                                }
                            }
                            
                        }
                    }
                    catch (Exception)
                    {
                        // If anything in the loading block throws, the submission is run once more
                        // without the loading overlay, choosing the operation from anid as before.
                        await Submit(Preferences.Get("anid", "0").ToString() == "0" ? "NewAnnouncement" : "EditAnnouncement");
                    }
                    
                }
            }
            else
            {
                await Navigation.PopAsync();
            }



        }
        async Task Submit(string op)
        {

            // Only an Internet access level proceeds; otherwise the popup appears only when no
            // "internet" preference has been stored.
            if (Connectivity.NetworkAccess.ToString() == "Internet")
            {
                try
                {

                    var valueStat = "";
                    // A selection containing "Disp" (Displayed) sends stat 0; anything else sends
                    // 1.
                    if(txt_DisplayStatus.SelectedItem.ToString().Contains("Disp"))
                    {
                        valueStat = "0";
                    }
                    else
                    {
                        valueStat = "1";
                    }
                    // Title, text and author are escaped, with null treated as empty, so "A & B"
                    // becomes "A%20%26%20B"; cid, anid and userno are inserted as stored.
                    string clientaddress = ralvoria.Libraries.MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + "staff_api.aspx?" + string.Format("data={0}&cid={1}&ann_title={2}&ann_text={3}&id={4}&author={5}&username={6}&stat={7}", op, Preferences.Get("cid", "0"), Uri.EscapeDataString(txtTitle.Text ?? ""), Uri.EscapeDataString(txtText.Text ?? ""), Preferences.Get("anid", "0"), Uri.EscapeDataString(txtAuthor.Text ?? ""), Preferences.Get("userno", "-"), valueStat);
                    // A non-success HTTP status throws, which the catch below reports, so the
                    // button keeps its submit label.
                    var result = await _client.GetStringAsync(clientaddress);
                    UserDialogs.Instance.Toast(result);

                    // The edit reset in the click handler and the next click's navigation both
                    // depend on this label.
                    cmdAddNew.Text = "Close";
                    cmdAddNew.BackgroundColor = Color.Red;
                }
                catch (Exception ex)
                {
                    await DisplayAlert("NORNETOR Mobile", "Error!" + ex.Message, "OK");
                }
            }
            else
            {
                if (Preferences.Get("internet", "-") == "-")
                {
                    await Navigation.PushPopupAsync(new pop_nointernet());
                }
            }

        }
    }

}
