/*
 * Writes timestamped, level-filtered text lines to a single log file, kept in static state shared
 * by the whole process. Initialize must run first: it records the path and level, lists existing
 * files whose names start with the same base name, opens a new file, and prunes the oldest files
 * beyond the file count. Each Log call then takes _operationLocker, lets RollingFile switch files
 * once the date or size limit is reached, and appends one line. The writer lock and the
 * _logFileList lock are taken inside _operationLocker. Failures come back as SignLogReturnCode
 * values, with detail in LastErrorMessage where an exception was caught.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Linq;
using System.Threading;

namespace SignApp.Logger
{
  /********************************************************
  * SignLogger Code Error.
*********************************************************/
  public enum SignLogReturnCode
  {
    /// <summary>
    /// Success is zero and every failure code is negative, so callers can test for a result below
    /// zero.
    /// </summary>
    Success = 0,
    FileNotExist = -1,
    NotInitialized = -100,
    ParameterError = -200,
    IOError = -300,
    UnknownError = -999,
  }

  /********************************************************
  * SignLogger Level.
*********************************************************/
  public enum SignLogLevel
  {
    /// <summary>
    /// A message is written only when its level is at least LogLevel. For example, with LogLevel
    /// Info (3), Debug (2) is dropped. Off disables writing entirely.
    /// </summary>
    Off = 0,
    Trace = 1,
    Debug = 2,
    Info = 3,
    Warn = 4,
    Error = 5,
    Fatal = 6,
  }

  /********************************************************
  * SignLogger Type.
*********************************************************/
  public enum SignLogType
  {
    /// <summary>
    /// LogDailyRolling and LogFileSize delete the previous file when they roll, whereas
    /// LogFileSizeRolling keeps old files and prunes them down to _fileCount.
    /// </summary>
    LogDailyRolling = 0,
    LogFileSize = 1,
    LogFileSizeRolling = 2
  }

  /********************************************************
  * SignStaticLogger.
*********************************************************/
  public static class SignStaticLogger
  {
    /********************************************************
    * const Value.
    *********************************************************/
    private const ulong _maxLogLength = 10 * 1024;

    /********************************************************
    * static Member.
    *********************************************************/
    private static ulong _fileCount = 10;
    /// <summary>
    /// The default is 1,048,576 bytes; the size modes roll once a file reaches it. It and
    /// _fileCount (default 10) can be changed through SetParameter, but the 10,240-character line
    /// cap cannot.
    /// </summary>
    private static ulong _fileMaxSize = 1 * 1024 * 1024;
    /// <summary>
    /// This is set only by a successful Initialize whose level is not Off. While it is false, Log
    /// returns NotInitialized.
    /// </summary>
    private static bool _isInitialized = false;
    /// <summary>
    /// The Log overload without a method name reads this outside any lock.
    /// </summary>
    private static bool _recordMethodName = true;
    private static string _filePath = "";
    /// <summary>
    /// These three parts are split once from the full path, and SetNewFilePath rebuilds every new
    /// file name from them.
    /// </summary>
    private static string _logFolder = null;
    private static string _fileNameWithoutExtension = null;
    private static string _fileExtension = null;
    /// <summary>
    /// The writer is replaced or closed only while _fileWriterObjectLocker is held.
    /// </summary>
    private static StreamWriter _fileWriterObject = null;
    /// <summary>
    /// This serializes Initialize, UnInitialize, SetParameter and Log as whole operations.
    /// </summary>
    private static Object _operationLocker = new Object();
    private static Object _fileWriterObjectLocker = new Object();
    /// <summary>
    /// Holds the paths of this log's files; RemoveLog deletes the oldest of them.
    /// </summary>
    private static List<string> _logFileList = null;
    /// <summary>
    /// This starts at class load time and changes when a line is actually written or the file
    /// rolls. Daily rolling compares its date with today.
    /// </summary>
    private static DateTime _lastLogDate = DateTime.Now;

    /********************************************************
    * static Property.
    *********************************************************/
    public static SignLogLevel LogLevel { get; private set; }
    public static SignLogType LogType { get; private set; }
    public static string FilePath
    {
      get
      {
        // Never returns null, even before Initialize.
        return !string.IsNullOrEmpty(_filePath) ? _filePath : string.Empty;
      }
    }
    public static string LastErrorMessage { get; private set; }


    /********************************************************
    * static Constructor.
    *********************************************************/
    static SignStaticLogger()
    {
      // These defaults apply until Initialize replaces them.
      LogLevel = SignLogLevel.Debug;
      LogType = SignLogType.LogFileSize;
      _logFileList = new List<string>();
    }
    /********************************************************
    * static Function : Initialize.
    *********************************************************/
    /// <summary>
    /// 初始化SignLogger
    /// </summary>
    /// <param name="filePath">log文件路徑</param>
    /// <param name="logLevel">log等級</param>
    /// <param name="logType">log捲動模式</param>
    /// <param name="appendDateTime">是否於log檔名後加入日期時間參數</param>
    /// <param name="recordMethodName">是否記錄呼叫method</param>
    /// <returns>SignLogReturnCode</returns>
    public static SignLogReturnCode Initialize(string filePath, SignLogLevel logLevel = SignLogLevel.Debug, SignLogType logType = SignLogType.LogFileSize, bool appendDateTime = true, bool recordMethodName = true)
    {
      LastErrorMessage = "";

      // 檢查參數
      if (string.IsNullOrWhiteSpace(filePath))
      {
        LastErrorMessage = "Please specify log file path.";
        return SignLogReturnCode.ParameterError;
      }

      // 反初始化
      SignLogReturnCode ret = UnInitialize();
      // UnInitialize closes any open writer first, so Initialize can be called again to switch
      // files. If that close fails, nothing else changes.
      if (ret != SignLogReturnCode.Success)
      {
        LastErrorMessage = "Uninitialization failed.";
        return ret;
      }

      lock (_operationLocker)
      {
        // 設定log參數
        LogLevel = logLevel;
        LogType = logType;
        _fileWriterObject = null;
        // A relative path resolves against the current working directory; for example,
        // "logs\app.log" ends up in a logs folder under it.
        _filePath = Path.GetFullPath(filePath);
        _recordMethodName = recordMethodName;

        // 取得檔案資訊
        try
        {
          _logFolder = Path.GetDirectoryName(_filePath);
          _fileNameWithoutExtension = Path.GetFileNameWithoutExtension(_filePath);
          _fileExtension = Path.GetExtension(_filePath);
        }
        catch (Exception ex)
        {
          LastErrorMessage = ex.Message + "\r\nFailed getting file path.";
          return SignLogReturnCode.ParameterError;
        }

        // 紀錄log功能已關閉則不初始化
        if (LogLevel == SignLogLevel.Off)
        {
          // With Off, the call succeeds without opening a file or setting _isInitialized, so every
          // later Log call returns NotInitialized.
          return SignLogReturnCode.Success;
        }

        // 初始化
        lock (_logFileList)
        {
          // The list is rebuilt from disk on each initialization.
          _logFileList.Clear();
          // 建立資料夾
          try
          {
            if (!Directory.Exists(_logFolder))
            {
              Directory.CreateDirectory(_logFolder);
            }
          }
          catch (Exception ex)
          {
            LastErrorMessage = ex.Message + "\r\nFailed creating folder.";
            return SignLogReturnCode.IOError;
          }

          // 搜尋相同名稱的檔案
          try
          {
            if (!Directory.Exists(_logFolder))
            {
              Directory.CreateDirectory(_logFolder);
            }
            // For "app.log" the pattern is "app*.log". It matches app.log, the timestamped
            // app_*.log files, and any other file in the folder whose name begins with "app" and
            // has the same extension.
            foreach (string path in Directory.EnumerateFiles(_logFolder, _fileNameWithoutExtension + "*" + _fileExtension))
            {
              _logFileList.Add(path);
            }
          }
          catch (Exception ex)
          {
            LastErrorMessage = ex.Message + "\r\nFailed enumerating files.";
            return SignLogReturnCode.IOError;
          }
        }

        // 設定標記
        _isInitialized = true;
      }

      // 設定新log檔
      if ((ret = SetNewFilePath(appendDateTime)) != SignLogReturnCode.Success)
      {
        // The suffix is appended to whatever message SetNewFilePath stored.
        LastErrorMessage += "\r\nFailed setting new path.";
        return ret;
      }

      // 移除log
      RemoveLog();

      // The pruning above already counts the newly opened file: with _fileCount 10 and ten older
      // files, the oldest one is deleted. A pruning failure does not change this result.
      return SignLogReturnCode.Success;
    }
    /********************************************************
    * static Function : UnInitialize.
    *********************************************************/
    /// <summary>
    /// 反初始化SignLogger
    /// </summary>
    /// <returns></returns>
    public static SignLogReturnCode UnInitialize()
    {
      LastErrorMessage = "";

      lock (_operationLocker)
      {
        // 尚未初始化則成功返回
        if (!_isInitialized)
        {
          // When nothing is open there is nothing to close, and the call counts as success.
          return SignLogReturnCode.Success;
        }

        try
        {
          lock (_fileWriterObjectLocker)
          {
            //
            // 關閉log檔
            //
            if (_fileWriterObject != null)
            {
              // The buffer is flushed before closing.
              _fileWriterObject.Flush();
              _fileWriterObject.Close();
              _fileWriterObject = null;
            }
          }
        }
        catch (Exception ex)
        {
          LastErrorMessage = ex.Message;
          // On failure _isInitialized stays true, so the old state remains in effect.
          return SignLogReturnCode.IOError;
        }

        _isInitialized = false;

        return SignLogReturnCode.Success;
      }
    }
    /********************************************************
    * static Function : SetParameter.
    *********************************************************/
    /// <summary>
    /// 設定參數
    /// </summary>
    /// <param name="fileCount">log檔數量</param>
    /// <param name="fileMaxSize">log檔最大大小</param>
    /// <returns>SignLogReturnCode</returns>
    public static SignLogReturnCode SetParameter(ulong fileCount, ulong fileMaxSize)
    {
      LastErrorMessage = string.Empty;

      lock (_operationLocker)
      {
        // Neither value is validated. They take effect at the next roll or prune; for example,
        // SetParameter(5, 524288) rolls at 512 KiB and keeps five files in LogFileSizeRolling
        // mode.
        _fileCount = fileCount;
        _fileMaxSize = fileMaxSize;
      }

      return SignLogReturnCode.Success;
    }
    /********************************************************
    * static Function : Log.
    *********************************************************/
    /// <summary>
    ///  寫入log
    /// </summary>
    /// <param name="logLevel">log等級</param>
    /// <param name="functionName">呼叫method</param>
    /// <param name="message">訊息</param>
    /// <returns>SignLogReturnCode</returns>
    public static SignLogReturnCode Log(SignLogLevel logLevel, string functionName, string message)
    {
      LastErrorMessage = string.Empty;

      try
      {
        lock (_operationLocker)
        {
          if (!_isInitialized)
          {
            return SignLogReturnCode.NotInitialized;
          }

          // Rolling runs before the level check, so even a message that will be filtered out can
          // trigger a rollover. If the current file has vanished from disk, nothing is written and
          // FileNotExist is returned.
          SignLogReturnCode ret = RollingFile();
          if (ret != SignLogReturnCode.Success)
          {
            return ret;
          }

          lock (_fileWriterObjectLocker)
          {
            if (_fileWriterObject == null)
            {
              return SignLogReturnCode.FileNotExist;
            }

            if (LogLevel == SignLogLevel.Off ||
                logLevel < LogLevel)
            {
              return SignLogReturnCode.Success;
            }

            message = message ?? string.Empty;
            // A line looks like "<timestamp>\t[001A]\t<Info>\t[Ns.Type.Method()]\tmessage". The
            // thread id is formatted as four hex digits, so thread 26 becomes 001A.
            string logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff\t[") +
                            Thread.CurrentThread.ManagedThreadId.ToString("X4") +
                            "]\t<" + logLevel.ToString() + ">\t";
            logStr += (string.IsNullOrEmpty(functionName) ? message : "[" + functionName + "]\t" + message);
            // The 10,240-character cap includes the timestamp and level prefix, not just the
            // message.
            if (logStr.Length > (int)_maxLogLength)
            {
              logStr = logStr.Substring(0, (int)_maxLogLength);
            }
            _fileWriterObject.WriteLine(logStr);
            // Daily rolling compares this date with today.
            _lastLogDate = DateTime.Now;

            return SignLogReturnCode.Success;
          }
        }
      }
      catch
      {
        // Any exception ends up here as UnknownError, and LastErrorMessage stays empty.
        return SignLogReturnCode.UnknownError;
      }
    }
    /// <summary>
    ///  寫入log，以特定log等級進行
    /// </summary>
    /// <param name="logLevel">log等級</param>
    /// <param name="message">訊息</param>
    /// <returns>SignLogReturnCode</returns>
    public static SignLogReturnCode Log(SignLogLevel logLevel, string message)
    {
      string methodName = null;

      // 是否記錄呼叫method
      if (_recordMethodName)
      {
        methodName = "UnknownMethod";
        // Passing false skips file and line information, which this walk does not need.
        StackTrace trace = new StackTrace(false);
        StackFrame frame = null;
        MethodBase method = null;
        for (int i = 0; i < trace.FrameCount; i++)
        {
          frame = trace.GetFrame(i);
          method = frame.GetMethod();
          // The walk stops at the first frame whose declaring type is not named SignStaticLogger.
          // That skips this overload and wrappers such as LogInfo, so the user's method is
          // reported. The comparison uses the simple type name only.
          if (method.DeclaringType != null &&
              method.DeclaringType.Name.CompareTo(typeof(SignStaticLogger).Name) != 0)
          {
            break;
          }
          // Both values are cleared on each miss, so if every frame belongs to the logger, frame
          // ends null and "UnknownMethod" is kept.
          frame = null;
          method = null;
        }
        if (frame != null)
        {
          // This produces, for example, "Ns.Outer.Method()", with generic types spelled out by
          // GetFullName.
          methodName = ((method.DeclaringType != null ? GetFullName(method.DeclaringType) + "." : "") + method.Name + "()");
        }
      }

      return Log(logLevel, methodName, message);
    }
    /// <summary>
    ///  寫入log，以trace等級進行
    /// </summary>
    /// <param name="message">訊息</param>
    /// <returns>SignLogReturnCode</returns>
    public static SignLogReturnCode LogTrace(string message)
    {
      // Each wrapper adds one more frame of this class, and the stack walk in Log skips it.
      return Log(SignLogLevel.Trace, message);
    }
    /// <summary>
    ///  寫入log，以debug等級進行
    /// </summary>
    /// <param name="message">訊息</param>
    /// <returns>SignLogReturnCode</returns>
    public static SignLogReturnCode LogDebug(string message)
    {
      return Log(SignLogLevel.Debug, message);
    }
    /// <summary>
    ///  寫入log，以info等級進行
    /// </summary>
    /// <param name="message">訊息</param>
    /// <returns>SignLogReturnCode</returns>
    public static SignLogReturnCode LogInfo(string message)
    {
      return Log(SignLogLevel.Info, message);
    }
    /// <summary>
    ///  寫入log，以warn等級進行
    /// </summary>
    /// <param name="message">訊息</param>
    /// <returns>SignLogReturnCode</returns>
    public static SignLogReturnCode LogWarn(string message)
    {
      return Log(SignLogLevel.Warn, message);
    }
    /// <summary>
    ///  寫入log，以error等級進行
    /// </summary>
    /// <param name="message">訊息</param>
    /// <returns>SignLogReturnCode</returns>
    public static SignLogReturnCode LogError(string message)
    {
      return Log(SignLogLevel.Error, message);
    }
    /// <summary>
    ///  寫入log，以fatal等級進行
    /// </summary>
    /// <param name="message">訊息</param>
    /// <returns>SignLogReturnCode</returns>
    public static SignLogReturnCode LogFatal(string message)
    {
      return Log(SignLogLevel.Fatal, message);
    }
    /// <summary>
    ///  寫入Enter log訊息
    /// </summary>
    /// <param name="methodName">method名稱</param>
    /// <returns>SignLogReturnCode</returns>
    public static SignLogReturnCode TrackEnter(string methodName = null)
    {
      StackTrace stackTrace = new StackTrace(false);
      // 未指定則會自己找出是誰呼叫的
      if (methodName == null)
      {
        // Frame 0 is TrackEnter itself and frame 1 is its caller. Unlike Log, the name gets no
        // trailing "()".
        StackFrame frame = stackTrace.GetFrame(1);
        MethodBase method = (frame == null) ? null : frame.GetMethod();
        methodName = (method != null) ? ((method.DeclaringType != null ? GetFullName(method.DeclaringType) + "." : "") + method.Name) : "unknown method";
      }

      // These marker lines are written at Trace level, so with the default Debug level they are
      // filtered out.
      return Log(SignLogLevel.Trace, ">>>>>> ========= Enter [" + methodName + "] ========= >>>>>>");
    }
    /// <summary>
    ///  寫入Leave log訊息
    /// </summary>
    /// <param name="methodName">method名稱</param>
    /// <returns>SignLogReturnCode</returns>
    public static SignLogReturnCode TrackLeave(string methodName = null)
    {
      StackTrace stackTrace = new StackTrace(false);
      // 未指定則會自己找出是誰呼叫的
      if (methodName == null)
      {
        // Same caller lookup as TrackEnter: frame 1 is the method that called TrackLeave.
        StackFrame frame = stackTrace.GetFrame(1);
        MethodBase method = (frame == null) ? null : frame.GetMethod();
        methodName = (method != null) ? ((method.DeclaringType != null ? GetFullName(method.DeclaringType) + "." : "") + method.Name) : "unknown method";
      }

      return Log(SignLogLevel.Trace, "<<<<<< ========= Leave [" + methodName + "] ========= <<<<<<");
    }
    /********************************************************
    * static Function : Private, RemoveLog.
    *********************************************************/
    // 刪除log檔
    private static SignLogReturnCode RemoveLog()
    {
      LastErrorMessage = string.Empty;

      try
      {
        lock (_logFileList)
        {
          // Each pass scans every entry for the earliest UTC creation time and deletes that one
          // file. For example, twelve entries with _fileCount 10 take two passes.
          while (_logFileList.Count > (int)_fileCount)
          {
            string minCreationTimeFile = null;
            foreach (string path in _logFileList)
            {
              try
              {
                if (minCreationTimeFile == null || File.GetCreationTimeUtc(path) < File.GetCreationTimeUtc(minCreationTimeFile))
                {
                  minCreationTimeFile = path;
                }
              }
              catch (Exception ex)
              {
                LastErrorMessage = ex.Message;
                // Returning here leaves the list still above the limit; the next prune tries
                // again.
                return SignLogReturnCode.IOError;
              }
            }
            if (minCreationTimeFile != null)
            {
              try
              {
                File.Delete(minCreationTimeFile);
              }
              catch (Exception ex)
              {
                LastErrorMessage = ex.Message + "\r\nFailed deleting '" + minCreationTimeFile + "'.";
                return SignLogReturnCode.IOError;
              }

              // An entry leaves the list only after its file was deleted.
              _logFileList.Remove(minCreationTimeFile);
            }
          }
        }

        return SignLogReturnCode.Success;
      }
      catch (Exception ex)
      {
        LastErrorMessage = ex.Message;
        return SignLogReturnCode.UnknownError;
      }
    }
    /********************************************************
    * static Function : Private, RollingFile.
    *********************************************************/
    // RollingFile
    private static SignLogReturnCode RollingFile()
    {
      LastErrorMessage = string.Empty;

      try
      {
        // A file deleted from outside stops logging with FileNotExist until the next Initialize.
        if (string.IsNullOrEmpty(_filePath) || !File.Exists(_filePath))
        {
          return SignLogReturnCode.FileNotExist;
        }

        // AutoFlush on the writer keeps this on-disk length current after each written line.
        long fileSize = new FileInfo(_filePath).Length;

        // 捲動log檔
        if ((LogType == SignLogType.LogDailyRolling && _lastLogDate.Date != DateTime.Now.Date) ||
            (LogType == SignLogType.LogFileSize && fileSize >= (long)_fileMaxSize))
        {
          // This branch handles a date change in daily mode, or the size limit in LogFileSize
          // mode. It opens a new file and then deletes the old one, so only the newest file's
          // content remains.
          string oldPath = _filePath;
          // Passing true forces a timestamp suffix, so the new name differs from the old path that
          // is about to be deleted.
          SignLogReturnCode ret = SetNewFilePath(true);
          if (ret != SignLogReturnCode.Success)
          {
            return ret;
          }
          _lastLogDate = DateTime.Now;
          lock (_logFileList)
          {
            _logFileList.Remove(oldPath);
          }
          try
          {
            // The old writer was already closed by SetNewFilePath, so the file is not held open by
            // this logger here.
            File.Delete(oldPath);
          }
          catch (Exception ex)
          {
            LastErrorMessage = ex.Message;
            return SignLogReturnCode.IOError;
          }
        }
        // 是否超過指定大小
        else if ((LogType == SignLogType.LogDailyRolling && _lastLogDate.Date != DateTime.Now.Date) ||
                 (LogType == SignLogType.LogFileSizeRolling && fileSize >= (long)_fileMaxSize))
        {
          // 移除log
          SignLogReturnCode ret = SetNewFilePath(true);
          if (ret != SignLogReturnCode.Success)
          {
            return ret;
          }
          // In LogFileSizeRolling the full file is kept, and only files beyond _fileCount, oldest
          // first, are deleted.
          ret = RemoveLog();
          if (ret != SignLogReturnCode.Success)
          {
            return ret;
          }
        }

        return SignLogReturnCode.Success;
      }
      catch (Exception ex)
      {
        LastErrorMessage = ex.Message;
        return SignLogReturnCode.UnknownError;
      }
    }
    /********************************************************
    * static Function : Private, SetNewFilePath.
    *********************************************************/
    // 設定新log檔
    private static SignLogReturnCode SetNewFilePath(bool appendDateTime = true)
    {
      LastErrorMessage = string.Empty;

      lock (_fileWriterObjectLocker)
      {
        // 先關閉目前log檔
        if (_fileWriterObject != null)
        {
          // 關閉log檔
          try
          {
            // Errors while closing the old writer are ignored so that switching to the new file
            // can still go ahead.
            _fileWriterObject.Flush();
            _fileWriterObject.Close();
          }
          catch { }
          _fileWriterObject = null;
        }

        try
        {
          // 設定新log檔
          _filePath = Path.Combine(_logFolder, _fileNameWithoutExtension +
                                                  (appendDateTime ? "_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff") : "") +
                                                   _fileExtension);
          // The writer opens in append mode, so reopening an existing name, as when appendDateTime
          // is false, continues that file.
          _fileWriterObject = new StreamWriter(_filePath, true);
          // With AutoFlush, each line reaches disk immediately and RollingFile's size check sees
          // it.
          _fileWriterObject.AutoFlush = true;
        }
        catch (Exception ex)
        {
          // The writer stays null after this failure, so later Log calls write nothing.
          LastErrorMessage = ex.Message;
          return SignLogReturnCode.IOError;
        }

        // 加入清單
        lock (_logFileList)
        {
          // The new file becomes a candidate for RemoveLog.
          _logFileList.Add(_filePath);
        }
      }

      return SignLogReturnCode.Success;
    }
    /********************************************************
    * static Function : Private, GetFullName.
    *********************************************************/
    private static string GetFullName(Type type)
    {
      try
      {
        string fullName = "";

        if (type.IsGenericType)
        {
          // For example, Dictionary`2 with arguments String and Int32 becomes
          // "System.Collections.Generic.Dictionary<System.String,System.Int32>".
          Type[] additionalGenericParameters = type.GetGenericArguments();
          fullName = GetSpecifiedName(type.Name, ref additionalGenericParameters);
          if (type.DeclaringType != null)
          {
            // GetGenericArguments also includes the enclosing type's arguments. The nested type
            // takes them from the end, and the remainder go to the declaring type; for example,
            // Outer<int>.Inner<string> becomes "Outer<System.Int32>.Inner<System.String>".
            fullName = (type.DeclaringType.ContainsGenericParameters ? GetSpecifiedName(type.DeclaringType.Name, ref additionalGenericParameters) : type.DeclaringType.Name) + "." + fullName;
          }
        }
        else
        {
          fullName = type.Name;
          if (type.DeclaringType != null)
          {
            // A nested non-generic type becomes "Outer.Inner" rather than using the runtime's "+"
            // separator.
            fullName = type.DeclaringType.Name + "." + fullName;
          }
        }
        // 若有namespace則也加入
        if (!string.IsNullOrEmpty(type.Namespace))
        {
          fullName = type.Namespace + "." + fullName;
        }
        // 傳回最終全名
        return fullName;
      }
      catch // 若因某些問題導致上面的作法失敗，就直接回傳fullname
      {
        // If building the readable name throws, the runtime's own FullName is returned instead.
        return type.FullName;
      }
    }
    private static string GetSpecifiedName(string name, ref Type[] additionalGenericParameters)
    {
      int num = 0;
      // The pattern splits off the backtick arity; for example, "List`1" gives "List" and 1. Names
      // without a backtick are returned unchanged.
      Match match = Regex.Match(name, "^(.*)`([0-9]+)$", RegexOptions.Compiled);
      if (match.Success)
      {
        num = Convert.ToInt32(match.Groups[2].Value);
        // The last num arguments are taken, each formatted recursively through GetFullName, and
        // joined inside angle brackets.
        string result = match.Groups[1].Value + "<" + string.Join(",", Enumerable.ToArray(Enumerable.Select(Enumerable.Take(Enumerable.Skip(additionalGenericParameters, additionalGenericParameters.Length - num), num), (Type item) => GetFullName(item)))) + ">";
        // The consumed arguments are trimmed from the end of the array passed by ref, so the
        // caller's next use sees only the remaining, outer ones.
        additionalGenericParameters = Enumerable.ToArray(Enumerable.Take(additionalGenericParameters, additionalGenericParameters.Length - num));
        return result;
      }
      return name;
    }
  }
}
