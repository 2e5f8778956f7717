/*
 * Routes the game's debug logging, assertions and automation messages. A static log level starts
 * at LogError, and the static constructor raises it to LogVerbose in debug builds; every
 * assignment through LogLevel is passed on to LoggerUtilities. The logging methods and assert
 * carry Conditional attributes, so calls to them are compiled away unless DEBUG or UNITY_EDITOR is
 * defined. internal_log walks the stack to append the caller's Type::Method name, writes through
 * LoggerUtilities and then raises OnLogEvent with the same text. log_automation finds a static
 * Automation.log method by reflection once and reuses it.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Diagnostics;

public class DebugManager
{
    #region debug statement stuffs

    /// <summary>
    /// Only the LogLevel setter assigns this field, so LoggerUtilities always receives the same
    /// value.
    /// </summary>
    private static LogLevel s_log_level = LogLevel.LogError;
    public static LogLevel LogLevel
    {
        get { return s_log_level; }
        set
        {
            s_log_level = value;
            LoggerUtilities.set_log_level(s_log_level);
        }
    }

    /// <summary>
    /// Wraps the private s_on_log_event delegate, so subscribers get exactly the text internal_log
    /// wrote, including the appended caller name.
    /// </summary>
    public static event Action<LogLevel, string> OnLogEvent
    {
        add { s_on_log_event += value; }
        remove { s_on_log_event -= value; }
    }

    /// <summary>
    /// Runs once, before the class is first used. Assigning through the property rather than the
    /// field also hands the verbose level to LoggerUtilities.
    /// </summary>
    static DebugManager()
    {
        if (UnityEngine.Debug.isDebugBuild)
        {
            LogLevel = LogLevel.LogVerbose;
        }
    }
    
    /// <summary>
    /// Because of the two Conditional attributes, calls to this method are removed unless DEBUG or
    /// UNITY_EDITOR is defined where the call is compiled.
    /// </summary>
    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public static void log(LogLevel level, object message, UnityEngine.Object context = null)
    {
    }

    /// <summary>
    /// With stack_unwinds at 2, get_method_base reads frame 4. Frame 0 is get_method_base, 1 is
    /// get_qualified_function_name, 2 is this method and 3 is its caller, so the appended name
    /// belongs to the caller's caller.
    /// </summary>
    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    private static void internal_log(LogLevel level, object message, UnityEngine.Object context = null, int stack_unwinds = 2)
    {
        string outputMessage = message.ToString();
        outputMessage += "\n" + get_qualified_function_name(stack_unwinds);
        LoggerUtilities.log_msg(level, outputMessage, context);

        // Null means nobody has subscribed to OnLogEvent.
        if (s_on_log_event != null)
        {
            s_on_log_event(level, outputMessage);
        }
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEBUG")]
    public static void log_verbose(object message, UnityEngine.Object context = null)
    {
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public static void log_debug(object message, UnityEngine.Object context = null)
    {
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEBUG")]
    public static void log_warning(object message, UnityEngine.Object context = null)
    {
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public static void log_error(object message, UnityEngine.Object context = null)
    {
    }
    
    /// <summary>
    /// The type is looked up by the simple name Automation only on the first call. After that
    /// attempt, whether it succeeded or not, the lookup is never retried, and a failed lookup makes
    /// every later call a no-op. The method is invoked statically with the message and a null
    /// second argument, so it must take two parameters. Any exception from the lookup or the call
    /// is caught and dropped.
    /// </summary>
    public static void log_automation(string message)
    {
        try
        {
            if (!s_automation_log_method_load_attempted)
            {
                s_automation_log_method_load_attempted = true;
                Type automationType = Type.GetType("Automation");
                if (automationType == null)
                    return;
                s_automation_log_method = automationType.GetMethod("log", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                if (s_automation_log_method == null)
                    return;    
            }
            if (s_automation_log_method != null)
                s_automation_log_method.Invoke(null, new object[] { message, null });
        }
        catch (Exception e)
        {
            
        }
    }
    
    private static Action<LogLevel, string> s_on_log_event;
    
    #region asserts
    
    /// <summary>
    /// A null error_message, or one whose ToString is empty, is replaced by a default text before
    /// DeviceUtilities.fatal_assert receives it.
    /// </summary>
    [Conditional("UNITY_EDITOR")] 
    [Conditional("DEBUG")]
    public static void assert(bool test_value, object error_message = null, UnityEngine.Object context_object = null)
    {
        if (!test_value)
        {
            string message = null;
            if (error_message != null)
            {
                message = error_message.ToString();
            }
            
            if (string.IsNullOrEmpty(message))
            {
                message = "Debug Assertion Failed!";
            }
            
            DeviceUtilities.fatal_assert(message);
        }
    }
    #endregion asserts
	#endregion debug statement stuffs

#region stack_trace

#region function_name

    private static string get_function_name(int num_stack_rewinds = 0)
    {
        string function_name = string.Empty;
        MethodBase method = get_method_base(num_stack_rewinds);
        if (method != null)
        {
            function_name = method.Name;
        }

        return function_name;
    }

    private static string get_qualified_function_name(int num_stack_rewinds = 0)
    {
        string qualified_function_name = string.Empty;
        MethodBase method = get_method_base(num_stack_rewinds);
        if (method != null)
        {
            qualified_function_name = method.DeclaringType.Name + "::" + method.Name;
        }

        return qualified_function_name;
    }

    /// <summary>
    /// The base index of 2 skips this method and its direct caller, one of the two name helpers.
    /// With num_stack_rewinds at 0 it therefore names whoever called that helper. An index past the
    /// end of the stack gives a null frame, and the helpers then return an empty string.
    /// </summary>
    private static MethodBase get_method_base(int num_stack_rewinds)
    {
        StackTrace st = new StackTrace();
        StackFrame sf = st.GetFrame(2 + num_stack_rewinds);
        if(sf != null)
        {
            return sf.GetMethod();
        }

        return null;
    }
#endregion function_name

#endregion stack_trace

#region automation
    /// <summary>
    /// Set on the first log_automation call, so the reflection lookup runs at most once.
    /// </summary>
    private static bool s_automation_log_method_load_attempted;
    private static MethodInfo s_automation_log_method;
#endregion automation
}
