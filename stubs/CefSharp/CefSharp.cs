/*
 * Stand-in for the CefSharp embedded Chromium browser (a renderer, not rebuilt here): the
 * interfaces, enums and handler hooks the program's handlers implement or call. Nothing renders;
 * a page loaded into the browser stays empty.
 */
using System.Collections.Specialized;

namespace CefSharp
{
    public enum KeyType
    {
        KeyUp
    }

    [System.Flags]
    public enum CefEventFlags
    {
        ControlDown = 1 << 2
    }

    public enum CefReturnValue
    {
        Cancel = 0,
        Continue
    }

    public enum CefMenuCommand
    {
    }

    /// <summary>The browser control as the handlers see it.</summary>
    public interface IWebBrowser
    {
        void Load(string url);
    }

    /// <summary>One browser instance inside the control.</summary>
    public interface IBrowser
    {
        void ShowDevTools();
        void Reload(bool ignoreCache);
    }

    public interface IFrame
    {
    }

    public interface IRequest
    {
        string Url { get; set; }
        NameValueCollection Headers { get; set; }
    }

    public interface IRequestCallback
    {
    }

    public interface IContextMenuParams
    {
    }

    public interface IMenuModel
    {
        bool Clear();
    }

    public interface IRunContextMenuCallback
    {
    }

    public interface IKeyboardHandler
    {
        bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);
        bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey);
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public interface IRequestHandler
    {
    }

    public interface IResourceRequestHandler
    {
    }
}
