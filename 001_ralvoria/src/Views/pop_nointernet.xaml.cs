using System;

using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)] 
    public partial class pop_nointernet 
    {
        public pop_nointernet()
        {
            // Marks the popup as shown while it exists; the value is overwritten with "-" when the
            // picture is tapped.
            Xamarin.Essentials.Preferences.Set("internet", "xxx");
            InitializeComponent();
        }

        async void cmdClose_Tapped(object sender, EventArgs e)
        {
            // Clear the mark before popping, so it's already reset once the popup has closed.
            Xamarin.Essentials.Preferences.Set("internet", "-");
            await Navigation.PopPopupAsync();
        }
    }
}
