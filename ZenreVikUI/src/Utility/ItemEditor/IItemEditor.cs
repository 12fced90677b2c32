using System;

namespace ZenreVik.UI.Utility.ItemEditor
{
    /// <summary>What an item editor asks its page to do.</summary>
    public enum ItemEditorEvent
    {
        DoubleClick,
        Save,
        Cancel,
        AddVideoin,
        SelectFile,
        SelectWidget
    }

    /// <summary>An editor of a zone item (image, video, ticker) that reports its buttons to the page.</summary>
    public interface IItemEditor
    {
        event EventHandler<ItemEditorEventArgs> EditorEvent;
    }

    /// <summary>
    /// An editor that holds the rest of the window locked until it is saved or cancelled
    /// (ViewManager.ModalControl).
    /// </summary>
    public interface IModalControl
    {
        /// <summary>Draws the user's eye to the editor when a locked part is clicked.</summary>
        void Hint();
        /// <summary>Takes the keyboard focus back after it moved elsewhere.</summary>
        void ResetUICapture();
        bool CancelEnble { get; }
        event EventHandler CancelEnableChanged;
    }
}
