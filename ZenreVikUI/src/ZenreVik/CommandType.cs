namespace ZenreVik
{
    /// <summary>The user actions of the shared Commands, handed to the main window and the current page.</summary>
    public enum CommandType
    {
        ChangeLang,
        Discrad,
        Export,
        GoToPage,
        GoToPrevPage,
        GoToNextPage,
        SetConfig,
        ShowHideProgressBar,
        RetryExport,
        ViewPlayerStatus,
        Syncronize,
        UploadServer,
        CancelSyncronize
    }

    /// <summary>
    /// A command's parameter on its way through the page (IPage.Execute / CanExecute). A page that
    /// decides sets handled, and for CanExecute its answer in result; the main window decides otherwise.
    /// </summary>
    public struct CommandExcuteArgs
    {
        public object parameter;
        public bool handled;
        public bool result;

        public CommandExcuteArgs(object parameter)
        {
            this.parameter = parameter;
            handled = false;
            result = false;
        }
    }
}
