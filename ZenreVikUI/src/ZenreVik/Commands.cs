/*
 * Exposes a fixed set of static ICommand properties for WPF bindings, each backed by a
 * RelayCommand that is created on first access and then cached per CommandType. Both execution and
 * the can-execute check are forwarded to MainWindow.Instance with the command type and the
 * parameter, so the main window decides what each command does and when it is enabled.
 * MainWindow.Instance is read only when a command runs or is queried, not when the command is
 * created.
 */
using ZenreVik.Utility;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace ZenreVik
{
    public static class Commands
    {
        /// <summary>
        /// Cache keyed by CommandType, so every read of the same property returns the same
        /// RelayCommand instance.
        /// </summary>
        private static Dictionary<CommandType, RelayCommand> _commands = new Dictionary<CommandType, RelayCommand>();

        public static ICommand ChangeLang
        {
            get { return _getCommand(CommandType.ChangeLang); }
        }

        public static ICommand Discard
        {
            get { return _getCommand(CommandType.Discrad); }
        }

        public static ICommand Export
        {
            get { return _getCommand(CommandType.Export); }
        }

        public static ICommand GoToPage
        {
            get { return _getCommand(CommandType.GoToPage); }
        }

        public static ICommand GoToPrevPage
        {
            get { return _getCommand(CommandType.GoToPrevPage); }
        }
        public static ICommand GoToNextPage
        {
            get { return _getCommand(CommandType.GoToNextPage); }
        }

        public static ICommand SetConfig
        {
            get { return _getCommand(CommandType.SetConfig); }
        }

        public static ICommand ShowHideProgressBar
        {
            get { return _getCommand(CommandType.ShowHideProgressBar); }
        }

        public static ICommand RetryExport
        {
            get { return _getCommand(CommandType.RetryExport); }
        }
        public static ICommand ViewPlayerStatus
        {
            get { return _getCommand(CommandType.ViewPlayerStatus); }
        }

        public static ICommand Syncronize
        {
            get { return _getCommand(CommandType.Syncronize); }
        }
        public static ICommand UploadServer
        {
            get { return _getCommand(CommandType.UploadServer); }
        }
        public static ICommand CancelSyncronize
        {
            get { return _getCommand(CommandType.CancelSyncronize); }
        }

        /// <summary>
        /// Creates the command for a type on its first request and returns the cached one
        /// afterwards; each lambda captures its own type value.
        /// </summary>
        private static RelayCommand _getCommand(CommandType type)
        {
            if (!_commands.ContainsKey(type))
            {
                _commands[type] = new RelayCommand(c => MainWindow.Instance.ExcuteCommand(type, c), c => MainWindow.Instance.CanExcute(type, c));
            }

            return _commands[type];
        }
    }
}
