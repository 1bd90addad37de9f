/*
 * Test-only stand-in for WPF's System.Windows.Visibility (PresentationCore), so that BoxUser's
 * DevListMode loads under Mono.
 */
namespace System.Windows
{
    public enum Visibility
    {
        Visible = 0,
        Hidden = 1,
        Collapsed = 2
    }
}
