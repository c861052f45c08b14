/*
 * Shows one course's evaluation questions, lets the student score each from 1 to 5, and submits
 * the scores with a comment. The question list lives as JSON in the Preferences key
 * Eval_QuestionsListing, tagged with curr_csid. OnAppearing downloads it when it is empty or
 * tagged with another csid, and otherwise shows the cached copy. Each tap rewrites one item's
 * Score in that JSON and redraws the list and average, and Submit reads the same JSON back and
 * sends one GET request per item through PostResults.
 */
using DLToolkit.Forms.Controls;
using ralvoria.Libraries;
using ralvoria.Model;

using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;

using Newtonsoft.Json;


using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StaffEvaluationDetails : ContentPage
    {
        /// <summary>
        /// Evaluation record ID, sent as the ID parameter of every submission request.
        /// </summary>
        int _ID;
        /// <summary>
        /// One client serves both the question download and every submission request.
        /// </summary>
        private HttpClient _client = new HttpClient();
        /// <summary>
        /// Course-section id this page is for, compared with the cached curr_csid tag to decide
        /// whether the cache belongs to this page.
        /// </summary>
        string _csid = "";
       
        public StaffEvaluationDetails(string csid, int ID, string comment)
        {
            InitializeComponent();

            _csid = csid;
            _ID = ID;
            new EL_Headers();

            // The format swaps the order, so course_id comes first and the header reads "ID - NAME
            // EVALUATION DETAILS".
            lbl_header.Text = string.Format("{1} - {0} EVALUATION DETAILS", Preferences.Get("course_name", "-"), Preferences.Get("course_id", "-"));
            // The comment passed in fills the box, and Submit refuses an empty or "-" value.
            txt_comments.Text = comment;
        }
        protected async override void OnAppearing()
        {

            using (UserDialogs.Instance.Loading("Loading..."))
            {
                // A download happens only when there is no cached list or it is tagged with
                // another csid. Otherwise the cached scores, including any the student already
                // set, are shown without a request.
                if (Preferences.Get("Eval_QuestionsListing", "[]") == "[]" || Preferences.Get("curr_csid", "-")!=_csid)
                {
                    await RefreshQuestions();
                }
                else
                {
                    DisplayScores();
                }
            }

            base.OnAppearing();
        }

        private async void subEvaluationDetails_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                LecturerEvaluationScoreModel tappedItem = (LecturerEvaluationScoreModel)e.Item;
                var result = await UserDialogs.Instance.ActionSheetAsync("Evauation Score", "Cancel", null, null,
                    "5 - " + new Libraries.Emoji(0x1f970).ToString()+" Excellent", 
                    "4 - " + new Libraries.Emoji(0x1f60D).ToString()+"Very Good",
                    "3 - " + new Libraries.Emoji(0x1f44F).ToString()+"Good",
                    "2 - " + new Libraries.Emoji(0x1f642).ToString()+"Satisfactory", 
                    "1 - " + new Libraries.Emoji(0x1f60F).ToString()+"Unsatisfactory");


                // The first character of the chosen label is its score, so "4 - ... Very Good"
                // gives 4. A label that doesn't start with a digit, such as Cancel, makes
                // int.Parse throw, and the empty catch leaves the cache unchanged.
                int selected = int.Parse(result.ToString().Substring(0, 1));

                List<LecturerEvaluationScoreModel> savedItems =
                JsonConvert.DeserializeObject<List<LecturerEvaluationScoreModel>>(Preferences.Get("Eval_QuestionsListing", "[]"));

                // The tapped item belongs to an earlier deserialized list, so items are matched by
                // ID against this fresh copy, and only the first match is changed.
                foreach (var item in savedItems)
                {
                    if (item.ID == tappedItem.ID)
                    {
                        item.Score = selected;
                        UserDialogs.Instance.Alert("You Have Scored: " + result, null, null);
                        break;
                    }
                }

                // Saving back to the cache lets the score survive the page reappearing and reach
                // cmdSubmit, which reads only this JSON.
                string json = JsonConvert.SerializeObject(savedItems);
                Preferences.Set("Eval_QuestionsListing", json);

                // Redraws from the cache so the list and average include the new score.
                DisplayScores();
            }
            catch (Exception)
            {
            }
        }

        protected async Task RefreshQuestions()
        {
            // Another course's cached scores are dropped, so they are neither shown nor submitted
            // for this course when the download below fails or the phone is offline.
            if (Preferences.Get("curr_csid", "-") != _csid) Preferences.Set("Eval_QuestionsListing", "[]");
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // The cache is tagged with this csid before the download. If the request
                    // fails, the tag matches but the cache holds no other course's list, so the
                    // next OnAppearing (empty cache) downloads again.
                    Preferences.Set("curr_csid", this._csid);



                    string webaddress = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) +
                        string.Format("DataFinder.aspx?dataFormat=course_eval_details&reg={0}&acad={1}&sem={2}&csid={3}", Preferences.Get("userno", "-"), Preferences.Get("acad", "-"), Preferences.Get("sem", "-"), Preferences.Get("course_id", "-"));
                                        
                    // The raw response is stored without checks. It must be a JSON array of
                    // LecturerEvaluationScoreModel, or the deserialization below throws.
                    Preferences.Set("Eval_QuestionsListing", await _client.GetStringAsync(webaddress));

                    // Ends a pull-to-refresh spinner if one is running.
                    subEvaluationDetails.IsRefreshing = false;

                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Error! " + ex.Message, null, null);
                    subEvaluationDetails.ItemsSource = null;
                }
            }
            else if (Preferences.Get("internet", "-") == "-")
            {
                // The popup appears only while the internet preference holds its default "-".
                // Either way, the code below still shows whatever is cached.
                await Navigation.PushPopupAsync(new pop_nointernet());
            }

            // Same list and average logic as DisplayScores, run after the cache may have been
            // replaced.
            List<LecturerEvaluationScoreModel> items = new List<LecturerEvaluationScoreModel>(
                JsonConvert.DeserializeObject<List<LecturerEvaluationScoreModel>>(Preferences.Get("Eval_QuestionsListing", "[]")));


            subEvaluationDetails.FlowItemsSource = items;

            decimal averageScore = 0;

            decimal totalScore = 0;
            int totalNo=0;
            foreach (var item in items)
            {
                totalScore += item.Score;
                totalNo += 1;
            }

            // The guard keeps an empty list from dividing by zero: scores 5, 4 and 3 give 12/3 =
            // 4.00, and no items give 0.00.
            averageScore = totalNo > 0 ? totalScore/totalNo : 0;

            lbl_average_score.Text = "Your Average Score: " + averageScore.ToString("0.00");
        }

        /// <summary>
        /// Shows the cached list as it is, with no network call. It runs when the page reappears
        /// and after each tap.
        /// </summary>
        private void DisplayScores() 
        {
            List<LecturerEvaluationScoreModel> items = new List<LecturerEvaluationScoreModel>(
               JsonConvert.DeserializeObject<List<LecturerEvaluationScoreModel>>(Preferences.Get("Eval_QuestionsListing", "[]")));


            subEvaluationDetails.FlowItemsSource = items;

            decimal averageScore = 0;

            decimal totalScore = 0;
            int totalNo = 0;
            foreach (var item in items)
            {
                totalScore += item.Score;
                totalNo += 1;
            }

            averageScore = totalNo > 0 ? totalScore / totalNo : 0;

            lbl_average_score.Text = "Your Average Score: " + averageScore.ToString("0.00");
        }

        async void cmdSubmit_Clicked(object sender, EventArgs e)
        {
            // Only an empty string or "-" is rejected. The same comment is sent with every
            // question's request.
            if (txt_comments.Text == "" || txt_comments.Text == "-")
            {
                UserDialogs.Instance.Alert("Error! Please add a simple comment or complement for your lecturer");
                return;
            }

            using (UserDialogs.Instance.Loading("Submitting..."))
            {

                List<LecturerEvaluationScoreModel> items = new List<LecturerEvaluationScoreModel>(
                    JsonConvert.DeserializeObject<List<LecturerEvaluationScoreModel>>(Preferences.Get("Eval_QuestionsListing", "[]")));


                // One request is sent per question, one after another. A failure shows an alert
                // and ends the submission, so the success alert appears only if every post went
                // through.
                foreach (var item in items)
                {
                    if (!await PostResults(item.QnID, item.RegNo, item.course_id, item.Semester, item.Acad_year, item.Score)) return;

                }

                UserDialogs.Instance.Alert("Evaluation Results Submitted. Thanks for participating");

            }

        }

        /// <summary>
        /// Sends one question's score as a GET query. It returns false after showing the error and
        /// URL, so cmdSubmit can stop.
        /// </summary>
        private async Task<bool> PostResults(string QnID, string RegNo, string course_id, string Semester, string Acad_year, int Score)
        {
            string webaddress = "";
            try
            {
                // The comment is escaped because it is free text that may contain spaces, & or =,
                // which would otherwise split the query.
                webaddress = MobileConfig.GetWebAddress(Preferences.Get("campus", "-")) +
                            string.Format("DataFinder.aspx?dataFormat=EvaluationResults&ID={0}&comments={1}", this._ID, Uri.EscapeDataString(txt_comments.Text ?? ""));

                webaddress += string.Format("&QnID={0}&RegNo={1}&course_id={2}&Semester={3}&Acad_year={4}&Score={5}", QnID, RegNo, course_id, Semester, Acad_year, Score);

                // The response body is ignored. Any exception, including the one GetStringAsync
                // throws on a non-success status, counts as failure.
                await _client.GetStringAsync(webaddress);
                return true;
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert("Error! [" + ex.Message + "] at [" + webaddress + "]", null, null);
                return false;
            }
        }
    }
}
