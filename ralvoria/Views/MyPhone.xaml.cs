/*
 * Fills the page's labels once, at construction, with device details and battery charge read
 * through Xamarin.Essentials.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace ralvoria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyPhone : ContentPage
    {
        public MyPhone()
        {
            // Must run first, because it creates the label fields from the XAML that the lines
            // below set.
            InitializeComponent();

            lblDeviceName.Text = "Device Name :: " + DeviceInfo.Name;
            lblDeviceType.Text = "DeviceType :: " + DeviceInfo.DeviceType.ToString();
            lblModel.Text = "Model :: " + DeviceInfo.Model;
            lblManufacturer.Text = "Manufacturer :: " + DeviceInfo.Manufacturer;
            lblPlatform.Text = "Platform :: " + DeviceInfo.Platform.ToString();
            lblVersion.Text = "Version :: " + DeviceInfo.Version;
            // ChargeLevel is a 0-to-1 fraction, so 0.75 shows as "75%".
            lblBattery.Text = "Battery :: " + (Battery.ChargeLevel * 100).ToString() + "%";
        }
    }
}
