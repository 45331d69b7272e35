/*
 * Defines the enum values that handlers and value types exchange; several hold only a zero member,
 * which is also their default.
 */
using System;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Return value types.
    /// </summary>
    public enum CefReturnValue
    {
        Cancel = 0,
        Continue = 1,
        ContinueAsync = 2,
    }

    public enum CefUrlRequestStatus
    {
        Unknown = 0,
        /// <summary>
        /// Implicit numbering continues from Unknown: Success is 1, IOPending 2, Canceled 3, Failed
        /// 4.
        /// </summary>
        Success,
        IOPending,
        Canceled,
        Failed,
    }

    /// <summary>
    /// Reload (8) is a plain code in the low bits while ForwardBackFlag is a high bit, so a reload
    /// reached by back or forward is Reload | ForwardBackFlag = 0x01000008.
    /// </summary>
    [Flags]
    public enum CefTransitionType : uint
    {
        Link = 0,
        Explicit = 1,
        FormSubmit = 7,
        Reload = 8,
        ForwardBackFlag = 0x01000000,
    }

    public enum CefNavigationType
    {
        LinkClicked = 0,
        FormSubmitted,
        BackForward,
        Reload,
        FormResubmitted,
        Other,
    }

    public enum CefProcessId
    {
        Browser = 0,
        Renderer = 1,
    }

    public enum CefValueType
    {
        Invalid = 0,
        Null,
        Bool,
        Int,
        Double,
        String,
        Binary,
        Dictionary,
        List,
    }

    public enum CefErrorCode
    {
        None = 0,
    }

    [Flags]
    public enum CefContextMenuTypeFlags
    {
        None = 0,
        /// <summary>
        /// Each member is its own bit, so a link inside editable text is Link | Editable = 4 | 32 =
        /// 36.
        /// </summary>
        Page = 1 << 0,
        Frame = 1 << 1,
        Link = 1 << 2,
        Media = 1 << 3,
        Selection = 1 << 4,
        Editable = 1 << 5,
    }

    public enum CefContextMenuMediaType
    {
        None = 0,
        Image,
    }

    [Flags]
    public enum CefContextMenuMediaStateFlags
    {
        None = 0,
    }

    [Flags]
    public enum CefContextMenuEditStateFlags
    {
        None = 0,
        CanUndo = 1 << 0,
        CanRedo = 1 << 1,
        CanCut = 1 << 2,
        CanCopy = 1 << 3,
        CanPaste = 1 << 4,
        CanDelete = 1 << 5,
        CanSelectAll = 1 << 6,
    }

    public enum CefFileDialogMode
    {
        Open = 0,
    }

    public enum CefPaintElementType
    {
        View = 0,
    }

    public enum CefMouseButtonType
    {
        Left = 0,
    }

    [Flags]
    public enum CefDragOperationsMask : uint
    {
        None = 0,
    }

    public enum CefWindowOpenDisposition
    {
        /// <summary>
        /// The one named value is 4, so default(CefWindowOpenDisposition) is an unnamed 0.
        /// </summary>
        NewForegroundTab = 4,
    }
}
