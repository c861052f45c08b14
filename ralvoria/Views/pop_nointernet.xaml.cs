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
            // popup closes, however it is closed.
            Xamarin.Essentials.Preferences.Set("internet", "xxx");
            InitializeComponent();
        }

        async void cmdClose_Tapped(object sender, EventArgs e)
        {
            // Clear the mark before popping, so it's already reset once the popup has closed.
            Xamarin.Essentials.Preferences.Set("internet", "-");
            await Navigation.PopPopupAsync();
        }

        protected override void OnDisappearing()
        {
            // Closed with the back button or a tap on the background too: clear the mark.
            Xamarin.Essentials.Preferences.Set("internet", "-");
            base.OnDisappearing();
        }
    }
}
