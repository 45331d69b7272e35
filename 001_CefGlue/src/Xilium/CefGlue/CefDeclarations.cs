namespace Xilium.CefGlue
{
    // Types that only appear in the signatures of members that do nothing on macOS.

    public sealed class CefRequestContext
    {
    }

    public struct CefKeyEvent
    {
    }

    public struct CefMouseEvent
    {
    }

    public sealed class CefDragData
    {
    }

    public struct CefRange
    {
    }

    public struct CefPoint
    {
    }

    public abstract class CefRunFileDialogCallback
    {
    }

    public abstract class CefNavigationEntryVisitor
    {
    }

    public abstract class CefDomVisitor
    {
    }

    public abstract class CefRequestCallback
    {
    }

    public sealed class CefPopupFeatures
    {
    }
}
