/*
 * Lets the user build up a string of emoji from a grid and keeps it under the "curr_emoji"
 * preference. Each tap appends the tapped item's code to that stored string and shows the running
 * total on the close button. The cancel button empties the string and resets the labels, and the
 * close button pops the page off the navigation stack. The value lives in Xamarin.Essentials
 * preferences, so it persists beyond this page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ralvoria.Model;
using ralvoria.Libraries;
using Acr.UserDialogs;
using Xamarin.Essentials;



namespace ralvoria.Views {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class EmojiPopup : ContentPage {
        public EmojiPopup () {
            InitializeComponent();

            // The list is fixed here. Each entry pairs a label with the string form of an Emoji
            // built from a code point, and several entries share the label "emoji", so labels do
            // not identify items.
            lv_emojilist.FlowItemsSource = new List<EmojiModel>() {
                new EmojiModel( "clapping",new Emoji(0x1F44F).ToString()),
                new EmojiModel( "anger", new Emoji(0x1F625).ToString()),
                new EmojiModel( "walkaway", new Emoji(0x1F6B6).ToString()),
                new EmojiModel( "smiling", new Emoji( 0x1F606).ToString()),
                new EmojiModel( "grinning", new Emoji(0x1F600) .ToString()),
                new EmojiModel( "kaaba", new Emoji(0x1F54B).ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F60E) .ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F590).ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F446) .ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F647).ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F645).ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F64C).ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F64F).ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F6B4).ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F628).ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F621).ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F624).ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F632).ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F648).ToString()),
                new EmojiModel( "emoji", new Emoji(0x2705).ToString()),
                new EmojiModel( "emoji", new Emoji(0x270A).ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F34C).ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F34F).ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F3C6).ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F410).ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F614).ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F61C).ToString()),
                new EmojiModel( "emoji", new Emoji(0x1F60D).ToString())
            };

        }

        void cmdCloseEmoji_Clicked (object sender, EventArgs e) {
            // The stored string is left as it is, so the selection outlives the page.
            Navigation.PopAsync();
        }

        void lv_emojilist_FlowItemTapped(object sender, ItemTappedEventArgs e) {

            EmojiModel model = (EmojiModel)e.Item;
            // The stored value is read and then appended to, so tapping the same item twice adds
            // its code twice. With nothing stored, Get falls back to the empty string, so the
            // first tap stores just that code.
            Preferences.Set("curr_emoji", Preferences.Get("curr_emoji", "") + model.emoji_code);

            cmdCloseEmoji.Text = "USE " + Preferences.Get("curr_emoji", "");
        }

        void cmdCancelEmoji_Clicked(object sender, EventArgs e) {
            // Clearing stores an empty string rather than removing the key, and the button's
            // caption goes back to "CLOSE".
            Preferences.Set("curr_emoji", "");
            lbl_selected_emoji.Text = "";
            cmdCloseEmoji.Text = "CLOSE";
            UserDialogs.Instance.Toast("Emoji Cleared");
        }
    }
}
