using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

public static partial class ErrorManager
{
    /// <summary>
    /// Initial capacity of the error collections.
    /// </summary>
    private const int MAX_ERRORS = 10;

    /// <summary>
    /// Errors waiting to be shown; the front one is what peek returns and dismiss moves to the
    /// viewed list.
    /// </summary>
    private static Queue<Error> s_errors = new Queue<Error>(MAX_ERRORS);

    private const string BEST_HTTP_CALL_STACK = "BestHTTP";
    private const string DEBUG_MANAGER_CALL_STACK = "DebugManager:log";

	public static bool IsSetup { get; private set; }

    /// <summary>
    /// Sorry that there is BOTH an errors_viewed and errors;
    /// two different methods are needing different things from error
    /// manager
    /// </summary>
    private static List<Error> s_errors_viewed = new List<Error>(MAX_ERRORS);

    public static bool HasErrors { get { return s_errors.Count > 0; } }
    public static int NumErrors { get { return s_errors.Count; } }
    public static List<Error> ErrorsViewed { get { return s_errors_viewed; } }

    /// <summary>
    /// NOTE: You may want to enable setup() in editor mode if you are troubleshooting network errors!
    /// </summary>
    [Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
    public static void setup()
    {
        // Only allow it to be set up once. Prevents double logging of errors.
        if (IsSetup)
        {
            return;
        }

        // Listens to the game's own logger; handle_log listens to the engine's log, so each source
        // is subscribed once.
        DebugManager.OnLogEvent += on_debug_log_listener;

        Application.logMessageReceived += handle_log;

        IsSetup = true;
    }

    public static LogType transpose_enum(LogLevel log_level)
    {
        switch (log_level)
        {
            case LogLevel.ERROR: return LogType.Error;
            case LogLevel.WARNING: return LogType.Warning;
            default: return LogType.Log;
        }
    }

    public static Error peek()
    {
        if (s_errors.Count > 0)
        {
            return s_errors.Peek();
        }
        return null;
    }

    /// <summary>
    /// Moves the front error of the queue to the viewed errors.
    /// </summary>
    public static void dismiss()
    {
        if (s_errors.Count > 0)
        {
            ErrorsViewed.Add(s_errors.Dequeue());
        }
    }

    private static void enqueue(LogType log_type, string message, bool is_dev_log = false)
	{
        // A message already seen only raises its count and is never queued again, even if it
        // reappears after being dismissed.
        for (int i = 0; i < s_errors_viewed.Count; i++)
        {
            if (message == s_errors_viewed[i].Message)
            {
                s_errors_viewed[i].Count++;
                return;
            }
        }

        Error error = new Error(log_type, message,is_dev_log);
        // Whitelisted messages skip the queue and go straight to the viewed list.
        if (error.IsWhitelisted)
        {
            ErrorsViewed.Add(error);
            return;
        }

        if (Bootstrapper.IsSandbox)
        {
            // In the sandbox, warnings and messages from the game's logger are kept out of the
            // queue; only engine errors are shown.
            bool is_show = is_dev_log || log_type == LogType.Warning;
            if (is_show)
            {
                ErrorsViewed.Add(error);
                return;
            }
        }

        s_errors.Enqueue(error);
	}

    private static void on_debug_log_listener(LogLevel log_level, string message)
    {
        if (Main.IsRunningUnitTests)
        {
            return;
        }

        // Only errors and warnings from the game's logger are collected.
        if (log_level != LogLevel.ERROR && log_level != LogLevel.WARNING)
        {
            return;
        }

        // Substring match: engine entries carry the trimmed trace after the message, so a later
        // copy of the same text is dropped.
        foreach (Error error in s_errors)
        {
            if (error.Message.Contains(message))
            {
                return;
            }
        }

        enqueue(transpose_enum(log_level), message, true);
    }

    /// <summary>
    /// This is what happens when every exception that happens
    /// </summary>
    private static void handle_log(string message, string stack_trace, LogType log_type)
	{
        if (Main.IsRunningUnitTests)
        {
            return;
        }

        // Don't log normal debug messages
        if (log_type == LogType.Log)
        {
            return;
        }

        // Clean up the message after receiving it
        int i = 0;
        StringBuilder sb = new StringBuilder(stack_trace.Length);
        string[] lines = stack_trace.Split('\n');
        // Starts at 1 so the first line is never treated as a logger frame. The trace is cut to
        // begin after the first "DebugManager:log" frame, dropping the logging calls themselves;
        // if none is found, it is kept from the top.
        for (int j = 1; j < lines.Length; j++)
        {
            if (lines[j].StartsWith(DEBUG_MANAGER_CALL_STACK))
            {
                i = j + 1;
                break;
            }
        }

        // Stops after the first BestHTTP frame, keeping it; a blank line goes before each kept
        // frame.
        for (; i < lines.Length; i++)
        {
            sb.AppendLine(string.Empty);
            sb.AppendLine(lines[i]);

            // Only stop at BestHTTP because that's where we want to look first for errors
            if (lines[i].StartsWith(BEST_HTTP_CALL_STACK))
            {
                break;
            }
        }

        // The trace becomes part of the message, so the same text from different call sites counts
        // as separate errors.
        message += "\n\n" + sb.ToString();

        foreach (Error error in s_errors)
        {
            if (error.Message.Contains(message))
            {
                return;
            }
        }

		enqueue(log_type, message, is_dev_log:false);
	}
}
