/*
 * Content page whose code only loads its XAML layout and adds no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StaffResultsCentreTab1 : ContentPage
    {
        public StaffResultsCentreTab1()
        {
            InitializeComponent();
            
        }
    }
}
