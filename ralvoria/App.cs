using ralvoria.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace ralvoria
{
    /// <summary>
    /// The application: it starts on the login page.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            MainPage = new NavigationPage(new Login());
        }
    }
}
