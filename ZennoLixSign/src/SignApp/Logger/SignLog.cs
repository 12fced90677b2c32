using System.Security.Permissions;

namespace SignApp.Logger
{
    #region Enums

    //! Log levels in ascending order
    public enum SignLogLevel
    {
        /// <summary>
        /// The order matters: a level lets through itself and every level below it in this list.
        /// </summary>
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
        /// <summary>
        /// Off is last so that it lies above every real level and filters them all out.
        /// </summary>
        Off
    }

    //! Log output type
    public enum SignLogType
    {
        LogDaily,  //! produce to two seperated files for yesterday and today
        LogFileSize,    //! produce a log file until its size beyone its specified limit
        LogDailyRolling, //! produce a log file that is rolling in N days
        LogFileSizeRolling  //! produce N log files that is rolling after one file size limit beyond

    }

    // Common return codes
    public enum SignLogReturnCode
    {
        Success,        // SUCCESS
        IOError,        //! Some IO functions' return value got wrong
        FileNotExist,   //! Specified configuration file doesn't exist
        NotInitialized, //! SignLog hadn't been initialized
        ParameterError, //! Wrong parameters get from function argument
        UnknownError    //! Unknown error occur
    }

    #endregion
}
