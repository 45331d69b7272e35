namespace Xilium.CefGlue
{
    /// <summary>
    /// Implement this interface to receive string values asynchronously.
    /// </summary>
    public abstract class CefStringVisitor
    {
        internal void SetValue(string value)
        {
            Visit(value);
        }

        /// <summary>
        /// Method that will be executed.
        /// </summary>
        protected abstract void Visit(string value);
    }
}
