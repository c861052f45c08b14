/*
 * Builds a two-tab page from a student's details. RegisterCourseUnits gets all four constructor
 * values, and RegisterRetakes gets every value except cyear. On Android the tab bar sits at the
 * bottom.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StudentManageCoursesUnitsTab : Xamarin.Forms.TabbedPage
    {
        public StudentManageCoursesUnitsTab(string reg, string acad, string sem,int cyear)
        {
            InitializeComponent();

            On<Xamarin.Forms.PlatformConfiguration.Android>().SetToolbarPlacement(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.ToolbarPlacement.Bottom);
            var tab1 = new RegisterCourseUnits(reg,acad,sem,cyear)
            {
                IconImageSource = "tab_courses.png"
            };
            var tab2 = new RegisterRetakes(reg,acad,sem)
            {
                IconImageSource = "tab_result.png"
            };

            // The first child added is the tab shown when the page opens.
            Children.Add(tab1);
            Children.Add(tab2);
        }

    }
}
