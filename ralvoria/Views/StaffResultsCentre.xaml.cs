/*
 * Builds a two-tab page for one course, with a coursework results tab and an exam results tab,
 * both built from the constructor's course and session values. The coursework tab also gets the
 * stored user number and campus.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StaffResultsCentre : Xamarin.Forms.TabbedPage
    {
        public StaffResultsCentre(string cs_code, string course_nm, string sem, string yr, string acad, string prog, string sess,string prog_id)
        {
            InitializeComponent();
            // Gives "-" when no campus has been saved, so the coursework tab never receives null.
            string campus = Xamarin.Essentials.Preferences.Get("campus", "-");
            // Moves the tab bar to the bottom on Android only.
            On<Xamarin.Forms.PlatformConfiguration.Android>().SetToolbarPlacement(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.ToolbarPlacement.Bottom);
            var tab1 = new StaffCourseworkResults(Xamarin.Essentials.Preferences.Get("userno", "-").ToString(), cs_code,course_nm,sem,yr,acad,prog,sess,campus,prog_id)
            {
                IconImageSource = "tab_courses.png"
            };
            var tab2 = new StaffExamResults(cs_code, course_nm, sem, yr, acad, prog_id, prog, sess)
            {
                IconImageSource = "tab_doc.png"
            };

            // Tabs show in the order added, so coursework opens first.
            Children.Add(tab1);
            Children.Add(tab2);
        }

    }
}
