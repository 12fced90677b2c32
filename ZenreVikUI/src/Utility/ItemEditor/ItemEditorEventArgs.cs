/*
 * Event arguments that tell handlers which item-editor event occurred.
 */
using System;

namespace ZenreVik.UI.Utility.ItemEditor
{
    public class ItemEditorEventArgs :EventArgs
    {
        public ItemEditorEvent EventType{get;set;}
    }
}
