// Stand-in for the Xam.Plugin.HtmlLabel package (assembly HtmlLabel.Forms.Plugin): a Label whose Text is HTML.
using Xamarin.Forms;

namespace LabelHtml.Forms.Plugin.Abstractions
{
    public class HtmlLabel : Label { }
}
