using System.Collections.Generic;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Supports the creation and modification of menus.
    /// </summary>
    public sealed class CefMenuModel
    {
        internal List<MenuItem> items = new List<MenuItem>();

        /// <summary>
        /// Add an item to the menu. The command id goes with the item as its represented object.
        /// </summary>
        public bool AddItem(int commandId, string label)
        {
            items.Add(new MenuItem { label = label, representedObject = new Foundation.NSNumber(commandId) });
            return true;
        }
    }

    internal class MenuItem
    {
        internal string label;
        internal Foundation.NSObject representedObject;
    }
}
