// Stand-in for TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel (HtmlRenderer.WinForms package, not served).
// A renderer is not rebuilt: this is a plain scrollable control that holds the HTML in Text.
using System.Windows.Forms;

namespace TheArtOfDev.HtmlRenderer.WinForms
{
    public class HtmlPanel : ScrollableControl
    {
        public HtmlPanel()
        {
            AutoScroll = true;
        }
    }
}
