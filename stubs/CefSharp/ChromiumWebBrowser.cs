/*
 * Stand-in for CefSharp.Wpf.ChromiumWebBrowser, the WPF control of the embedded Chromium browser
 * (a renderer, not rebuilt here). It keeps the address and the handlers it is given and shows an
 * empty area.
 */
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl, IWebBrowser
    {
        public static readonly DependencyProperty AddressProperty =
            DependencyProperty.Register("Address", typeof(string), typeof(ChromiumWebBrowser), new PropertyMetadata(null));

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public IKeyboardHandler KeyboardHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }

        public void Load(string url)
        {
            Address = url;
        }

        public void Reload()
        {
        }
    }
}
