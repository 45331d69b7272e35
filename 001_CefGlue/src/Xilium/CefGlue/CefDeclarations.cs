/*
 * Declares data-less classes and structs used only as parameter and return types, plus
 * CefRectangle, an immutable integer rectangle whose four get-only properties are fixed once by
 * its constructor.
 */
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

    public struct CefRectangle
    {
        /// <summary>
        /// Values are stored as given with no checks, so a negative width or height is kept, and
        /// default(CefRectangle) has all four at zero.
        /// </summary>
        public CefRectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; }

        public int Y { get; }

        public int Width { get; }

        public int Height { get; }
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
