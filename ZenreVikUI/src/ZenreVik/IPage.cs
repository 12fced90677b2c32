namespace ZenreVik.UI
{
    /// <summary>The pages of the main window; Previous names the page shown before.</summary>
    public enum enumPage
    {
        PAGE_MAIN,
        PAGE_PRESENTATION_EDITOR,
        PAGE_TEMPLATE_SELECT,
        PAGE_SCHEDULE,
        Previous
    }

    /// <summary>A page of the main window. It sees each command before the main window does.</summary>
    public interface IPage
    {
        void Refresh();

        /// <summary>False keeps the page shown instead of switching to page.</summary>
        bool ConfirmSwitch(enumPage page);

        void Execute(ref CommandExcuteArgs args, CommandType command);

        void CanExecute(ref CommandExcuteArgs args, CommandType command);
    }

    /// <summary>The toolbar shown above a page.</summary>
    public interface IToolbar
    {
        void CultureChanged();

        string Information { get; set; }
    }
}
