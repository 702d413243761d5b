/*
 * Event data for a dictionary warning: the item concerned, what changed and why, all fixed at
 * construction. Win32Dictionary raises it with the item's Guid as Item.
 */
using System;

namespace Clarion.Dct
{
    public class DictionaryWarningEventArgs : EventArgs
    {
        private object dictItem;
        private string what;
        private string why;

        public DictionaryWarningEventArgs(object itemChanged, string changed, string reason) : base()
        {
            dictItem = itemChanged;
            what = changed;
            why = reason;
        }
        public object Item { get { return dictItem; } }
        public string Changed { get { return what; } }
        public string Reason { get { return why; } }
    }
}
