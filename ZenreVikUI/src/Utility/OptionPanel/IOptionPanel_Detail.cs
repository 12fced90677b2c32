using System;

namespace ZenreVik.UI.Utility.OptionPanel
{
    /// <summary>A content shown in the OptionPanel, which shows its Title above it.</summary>
    public interface IOptionPanel_Detail
    {
        string Title { get; }
        /// <summary>Reloads the content from the element now being edited.</summary>
        void UpdateContent();
        event EventHandler TitleChanged;
        void CultureChanged();
    }
}
