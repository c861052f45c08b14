/*
 * Shows a page whose title and header label come from the given header, with the info text below.
 */
namespace ralvoria.Views
{
  using global::System;
  using global::Xamarin.Forms.Xaml;

  [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
  public partial class AboutInfo : global::Xamarin.Forms.ContentPage
  {
    public AboutInfo (string header, string info)
    {
           
            // Must run first, because it creates the labels that the next lines fill.
            InitializeComponent();
            this.Title = header;
            // The label shows the header in upper case while the page title keeps its original
            // case.
            lbl_header.Text = header.ToUpper();
            lbl_info.Text = info;
        }
  }
}
