using System;

/// <summary>
/// A named logger with one shared instance per subclass T, reached through static methods
/// (LoggerSingleton&lt;AppLogger&gt;.Info(...)). A subclass names itself in its constructor with
/// SetLoggerName; the name defaults to the class name. Messages go to UnityEngine.Debug as
/// "[name] text"; the text is string.Format(fmt, args) when arguments are given, else fmt as is.
/// </summary>
public class LoggerSingleton<T> where T : LoggerSingleton<T>, new()
{
    /// <summary>
    /// The numeric levels of Log(int, string): 10 and below is debug, 20 info, 30 warn,
    /// 40 and above error (the mapping NetonMgr.OnMessageLoged uses).
    /// </summary>
    public const int LEVEL_DEBUG = 10;
    public const int LEVEL_INFO = 20;
    public const int LEVEL_WARN = 30;
    public const int LEVEL_ERROR = 40;

    private static T mInstance;

    private string mLoggerName = typeof(T).Name;

    private static T Instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new T();
            }
            return mInstance;
        }
    }

    protected void SetLoggerName(string loggerName)
    {
        mLoggerName = loggerName;
    }

    public static void Debug(string fmt, params object[] args)
    {
        Instance.Write(LEVEL_DEBUG, fmt, args);
    }

    public static void Info(string fmt, params object[] args)
    {
        Instance.Write(LEVEL_INFO, fmt, args);
    }

    public static void Warn(string fmt, params object[] args)
    {
        Instance.Write(LEVEL_WARN, fmt, args);
    }

    public static void Error(string fmt, params object[] args)
    {
        Instance.Write(LEVEL_ERROR, fmt, args);
    }

    public static void Log(int level, string message)
    {
        Instance.Write(level, message, null);
    }

    private void Write(int level, string fmt, object[] args)
    {
        string text = fmt ?? "";
        if (args != null && args.Length > 0)
        {
            try
            {
                text = string.Format(text, args);
            }
            catch (FormatException)
            {
                text = text + " " + string.Join(", ", args);
            }
        }

        text = "[" + mLoggerName + "] " + text;
        if (level >= LEVEL_ERROR)
        {
            UnityEngine.Debug.LogError(text);
        }
        else if (level >= LEVEL_WARN)
        {
            UnityEngine.Debug.LogWarning(text);
        }
        else
        {
            UnityEngine.Debug.Log(text);
        }
    }
}
