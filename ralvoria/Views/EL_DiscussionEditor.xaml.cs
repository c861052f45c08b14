/*
 * Lets the user edit a discussion topic and send it to a campus staff API. The draft text and
 * topic id are kept in Preferences under "ds_text" and "dsid". Submitting sends them as a GET
 * query and shows the reply as a toast. The button's text records whether the send is done: once
 * it reads "Close", a tap pops the page. The stored draft is cleared after a completed attempt,
 * and again whenever the page disappears.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EL_DiscussionEditor : ContentPage
    {
        HttpClient _client = new HttpClient();
        public EL_DiscussionEditor()
        {
            InitializeComponent();
            
            Libraries.EL_Headers header = new Libraries.EL_Headers();
            // A null header becomes an empty label rather than null.
            lbl_headerText.Text = header.class_header ?? "";

            txtTopic.Text = Preferences.Get("ds_text", "");
        }

        private async void cmdAddNew_Clicked(object sender, EventArgs e)
        {
            // The button caption is the page's only state flag, set to "Close" inside Submit.
            if (cmdAddNew.Text != "Close")
            {                
                if (await DisplayAlert("Discussion Topic Submission", "Do you want to submit this topic?", "Yes", "No"))
                {
                    try
                    {
                        // The loading dialog is disposed when Submit ends, including when it
                        // throws.
                        using (UserDialogs.Instance.Loading("Submitting discussion info...", null, null, true))
                        {
                            await Submit();
                        }

                        // Cleared only once Submit has sent the topic (the button turned "Close"); with
                        // no internet the id is kept, so submitting again still edits the same topic.
                        if (cmdAddNew.Text == "Close")
                        {
                            Preferences.Set("dsid", "0");
                            Preferences.Set("ds_text", "");
                        }
                    }
                    catch (Exception)
                    {                        
                    }
                }
            }
            else
            {
                await Navigation.PopAsync();
            }
        }

        private async Task Submit()
        { 
            //No Internet Access
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // The popup appears only while "internet" is unset and still has its default "-".
                if (Preferences.Get("internet", "-") == "-")
                {
                    //no internet popup
                    await Navigation.PushPopupAsync(new Views.pop_nointernet());
                }
            }
            else
            {
                try
                {
                    // The text is percent-escaped, so "a b" is sent as "a%20b", and null is sent
                    // as an empty value.
                    string url = Libraries.MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) + String.Format("staff_api.aspx?data=DiscussionEditor&cid={0}&text={1}&id={2}", Preferences.Get("cid", "0"), Uri.EscapeDataString(txtTopic.Text ?? ""), Preferences.Get("dsid", "0"));
                    string response = await _client.GetStringAsync(url);
                    UserDialogs.Instance.Toast(response);
                    cmdAddNew.Text = "Close";
                    cmdAddNew.BackgroundColor = Color.Red;
                }
                catch(Exception excp)
                {
                    await DisplayAlert("NORNETOR Mobile", "Error!" + excp.Message, "OK");
                    // A failed request also sets "Close", so the caller then clears the stored id
                    // and text just as after a success.
                    cmdAddNew.Text = "Close";
                }               
            }
        }

        /// <summary>
        /// Clearing here means a page created later starts with empty text and id "0".
        /// </summary>
        protected override void OnDisappearing()
        {
            Preferences.Set("dsid", "0");
            Preferences.Set("ds_text", "");
            base.OnDisappearing();
        }
    }
}
