// Stand-in for the Xamarin.Forms.PancakeView package: a ContentView with rounded corners and a drop shadow (drawing only, so just the properties).
namespace Xamarin.Forms.PancakeView
{
    public class PancakeView : ContentView
    {
        public CornerRadius CornerRadius { get; set; }
        public DropShadow Shadow { get; set; }
    }

    public class DropShadow
    {
        public Color Color { get; set; }
        public Point Offset { get; set; }
    }
}
