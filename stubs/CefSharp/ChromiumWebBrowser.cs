/*
 * Stand-in for CefSharp.Wpf.ChromiumWebBrowser, the WPF control of the embedded Chromium browser
 * (a renderer, not rebuilt here). It keeps the handlers it is given, loads nothing and shows an
 * empty area.
 */
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl, IWebBrowser
    {
        public IKeyboardHandler KeyboardHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }

        public void Load(string url)
        {
        }
    }
}
