namespace Xilium.CefGlue
{
    /// <summary>
    /// What a CefCallback forwards to.
    /// </summary>
    internal interface ICefCallback
    {
        void Continue();

        void Cancel();
    }
}
