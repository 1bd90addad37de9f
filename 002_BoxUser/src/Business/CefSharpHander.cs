/*
 * Hooks two behaviours into a CefSharp browser: a keyboard handler that opens developer tools on
 * F12 and reloads on F5, and a request handler chain that adds an authentication header to
 * selected requests. CustomRequestHandler hands each resource request to a new
 * CustomResourceRequestHandler. Its OnBeforeResourceLoad compares the URL with
 * IotCardWebApi.HostAddress and copies the shared static IotCardWebApi.token into a header. The
 * header therefore carries whatever token the last IotCardWebApi.Navigate call generated before it
 * loaded a page.
 */
namespace BoxUser.Business
{
    using System;
    using CefSharp;
    using CefSharp.Handler;

    public class CEFKeyBoardHander : CefSharp.IKeyboardHandler
    {
        public bool OnKeyEvent(CefSharp.IWebBrowser browserControl, CefSharp.IBrowser browser, CefSharp.KeyType type, int windowsKeyCode, int nativeKeyCode, CefSharp.CefEventFlags modifiers, bool isSystemKey)
        {
            // Only key-up events act, and only for codes that name a member of
            // System.Windows.Forms.Keys.
            if (type == KeyType.KeyUp && Enum.IsDefined(typeof(System.Windows.Forms.Keys), windowsKeyCode))
            {
                switch (windowsKeyCode)
                {
                    case (int)System.Windows.Forms.Keys.F12:
                        browser.ShowDevTools();
                        break;
                    case (int)System.Windows.Forms.Keys.F5:
                        // Ctrl+F5 passes true, reloading without the cache; plain F5 lets cached
                        // content be used.
                        if ((modifiers & CefEventFlags.ControlDown) == CefEventFlags.ControlDown)
                        {
                            browser.Reload(true);
                        }
                        else
                        {
                            browser.Reload(false);
                        }
                        break;
                }
            }
            // Returning false leaves the key unhandled, so the page still receives it after the
            // action.
            return false;
        }

        public bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            // False means the event is neither consumed nor marked as a shortcut, so all keys
            // reach OnKeyEvent and the page.
            return false;
        }
    }

    internal class CustomRequestHandler : RequestHandler
    {
        protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            return new CustomResourceRequestHandler();
        }
    }

    internal class CustomResourceRequestHandler : ResourceRequestHandler
    {
        protected override CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            Uri uri;
            // Relative or malformed URLs are cancelled before any header work.
            if (!Uri.TryCreate(request.Url, UriKind.Absolute, out uri))
            {
                return CefReturnValue.Cancel;
            }

            System.Collections.Specialized.NameValueCollection headers = request.Headers;
            string urlHead = IotCardWebApi.HostAddress.ToLower() + "/c/public/auth/";
            if (request.Url.StartsWith(urlHead))
            {
                headers["iottoken"] = IotCardWebApi.token;
                // The changed collection is written back through the setter so the request uses
                // it.
                request.Headers = headers;
            }
            return CefReturnValue.Continue;
        }
    }
}
