/*
 * A page that shows the given url in its web view under the given title.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebsiteViewer : ContentPage
    {
        public WebsiteViewer(string url, string title)
        {
            InitializeComponent();
            Title = title;
            browser.Source = url;
        }
    }
}
