/*
 * Builds a two-tab page for one campus from a StudentResults page and a CourseWorkResults page,
 * each given its own tab icon.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StudentResultCentre : Xamarin.Forms.TabbedPage
    {
        public StudentResultCentre(string campus)
        {
            InitializeComponent();

            // Moves Android's tab bar from the top to the bottom; other platforms ignore this.
            On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);

            var cum_results = new StudentResults(campus);
            cum_results.IconImageSource = "tab_courses.png";

            var course_results = new CourseWorkResults(campus);
            course_results.IconImageSource = "tab_doc.png";

            // Tabs show in the order added, so cum_results comes first.
            Children.Add(cum_results);
            Children.Add(course_results);
        }
    }
}
