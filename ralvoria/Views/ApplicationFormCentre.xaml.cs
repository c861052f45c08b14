/*
 * Builds a tabbed page for an applicant that places the Android tab bar at the bottom, then
 * creates the Bio Data, Results, Docs and Courses pages, each with a tab icon and title, and adds
 * them as the tabs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationFormCentre : TabbedPage
    {
        public ApplicationFormCentre()
        {
            InitializeComponent();
            
            // This platform-specific setting affects only Android, and other platforms ignore it.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.TabbedPage.SetToolbarPlacement(
               this.On<Xamarin.Forms.PlatformConfiguration.Android>(),
               Xamarin.Forms.PlatformConfiguration.AndroidSpecific.ToolbarPlacement.Bottom);


            var personal= new ApplicationForm()
            {
                IconImageSource = "app_profile.png",
                Title = "Bio Data"
                
            };
            var results  = new ApplicantResults()
            {
                IconImageSource="tab_result.png",
                Title = "Results"
                
            };
            var docs = new ApplicDocuments()
            {
                IconImageSource="tab_doc.png",
                Title = "Docs"
                
            };
            ContentPage courses = new ApplicantSubmission()
            {
                IconImageSource="tab_courses.png",
                Title = "Courses"
            };
            // Tabs show in the order they are added, so Bio Data is first and Courses is last.
            Children.Add(personal);
            Children.Add(results);
            Children.Add(docs);
            Children.Add(courses);
        }
    }
}
