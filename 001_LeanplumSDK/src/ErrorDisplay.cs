/*
 * Shows log errors, and optionally warnings, as a coloured banner across the bottom of the screen
 * in debug builds, and on devices also appends them to a log file. Instance finds or instantiates
 * the prefab and keeps it across scene loads. initialize must be called next: it hooks Unity's log
 * callback and, outside the editor, DebugManager.OnLogEvent. Both sources funnel into
 * debug_display_error, which filters whitelisted text, writes the file, decides whether the new
 * message replaces the one on screen and starts the delay before a tap may dismiss it. OnGUI draws
 * the banner as a full-width button.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;

public class ErrorDisplay : MonoBehaviour
{
    #region CONST

    public const string ASSET_FILE_NAME = "DebugManagerErrorDisplay";
    public const string ASSET_DIRECTORY_PATH = "Assets/Resources/";
    public const string ASSET_FILE_PATH = ASSET_DIRECTORY_PATH + ASSET_FILE_NAME + ".prefab";

    public const string LOG_FILE_NAME = "GCErrorDisplay_Log.txt";

    private const string DISMISSABLE_DELAY_COROUTINE_NAME = "ErrorDisplayDismissable";

    private const float BANNER_HEIGHT = 80;
    private const float BANNER_WIDTH = 512;
    /// <summary>
    /// initialize scales the font by the longer screen side. For example, 1920 × 0.019 = 36.48,
    /// which is floored to a font size of 36.
    /// </summary>
    private const float FONT_SIZE_PER_PIXEL = 0.019f;

    #endregion CONST

    #region Singleton

    private static ErrorDisplay s_instance = null;

    /// <summary>
    /// A scene object named after the prefab is reused before anything is loaded from Resources.
    /// Whichever object is used must carry an ErrorDisplay component.
    /// </summary>
    public static ErrorDisplay Instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject obj = GameObject.Find(ASSET_FILE_NAME);
                if (obj == null)
                {
                    UnityEngine.Object prefab = Resources.Load(ASSET_FILE_NAME);
                    obj = Instantiate(prefab) as GameObject;
                    obj.name = ASSET_FILE_NAME;
                }
                
                s_instance = obj.GetComponent<ErrorDisplay>();

                DontDestroyOnLoad(obj);
            }

            return s_instance;
        }
    }
    #endregion Singleton

    #region Variables
	
    [SerializeField] private Color m_text_color = Color.white;
    /// <summary>
    /// A negative delay means the banner never becomes dismissable by tapping. With the default of
    /// -1, an error stays on screen until a later message passes the level check and replaces it.
    /// </summary>
    [SerializeField] private float m_error_dismissable_delay = -1;
    [SerializeField] private Color m_error_background_color = new Color(1.0f, 0, 0, 0.78f);

    [SerializeField] private float m_warning_dismissable_delay = 1.0f;
    [SerializeField] private Color m_warning_background_color = new Color(1.0f, 0.686f, 0, 0.78f);

    /// <summary>
    /// Messages containing any of these substrings are neither written to the file nor shown.
    /// </summary>
    [SerializeField] private string[] m_whitelist;
    [SerializeField] private bool m_show_warnings = false;
    [SerializeField] private bool m_output_to_file = true;
    [SerializeField] private bool m_pause_editor_on_warning = false;
    /// <summary>
    /// Level of the banner currently on screen. LogNone means nothing is showing, so a message of
    /// any level may take over.
    /// </summary>
    private LogLevel m_error_log_level = LogLevel.LogNone;

    // state variables
    private string m_current_text = string.Empty;

    #endregion Variables

    #region Public Methods

    /// <summary>
    /// Each call adds the handlers again and writes another header, so calling it twice shows and
    /// writes every message twice.
    /// </summary>
    public void initialize()
    {
        // don't enable if this is not a debug build
        if (!Debug.isDebugBuild)
        {
            return;
        }

        m_gui_style.wordWrap = true;
        m_gui_style.fontSize = Mathf.FloorToInt(Math.Max(Screen.height, Screen.width) * FONT_SIZE_PER_PIXEL);
        m_gui_style.alignment = TextAnchor.LowerLeft;
        m_gui_style.normal.textColor = m_text_color;

        Application.logMessageReceived += handle_log;
        // In the editor only Unity's own log callback is used, and file output is forced off.
        if (!Application.isEditor)
        {
            DebugManager.OnLogEvent += on_debug_log_listener;
        }
        else
        {
            m_output_to_file = false;
        }

        if (m_output_to_file)
        {
            string path_name = get_save_file_directory();

            if (!Directory.Exists(path_name))
            {
                Directory.CreateDirectory(path_name);
            }

            // Each session's entries begin with a separator block holding the current date and
            // time.
            string header = "//===========================================================================\n" + DateTime.Now.ToShortDateString() + "_" + DateTime.Now.ToShortTimeString() + "\n//===========================================================================\n";

            try
            {
                File.AppendAllText(path_name + "/" + get_save_file_name(), header);
            }
            catch (Exception e)
            {
            }
        }
    }

    private void on_debug_log_listener(LogLevel log_level, string message)
    {
        // Verbose and debug messages never reach the banner. Warnings reach it only when
        // m_show_warnings is set.
        if (log_level == LogLevel.LogVerbose || log_level == LogLevel.LogDebug)
        {
            return;
        }

        if (log_level == LogLevel.LogWarning && !m_show_warnings)
        {
            return;
        }

        debug_display_error(log_level, message);
    }

    private void handle_log(string message, string stack_trace, LogType log_type)
    {
        // Plain LogType.Log messages are dropped. For the rest, the stack trace is appended below
        // a blank line.
        if (log_type == LogType.Log)
        {
            return;
        }

        if (log_type == LogType.Warning && !m_show_warnings)
        {
            return;
        }

        debug_display_error(log_type, message + "\n\n" + stack_trace);
    }

    private void debug_display_error(LogType log_type, string error_message)
    {
        LogLevel log_level = LogLevel.LogError;
        // Error, Exception and Assert map to LogError, and Warning maps to LogWarning. Any other
        // type keeps the LogError default.
        switch (log_type)
        {
            case LogType.Error:
            case LogType.Exception:
            case LogType.Assert:
                log_level = LogLevel.LogError;
                break;
            case LogType.Warning:
                log_level = LogLevel.LogWarning;
                break;
            case LogType.Log:
                log_level = LogLevel.LogVerbose;
                break;
            default:
                break;
        }
        debug_display_error(log_level, error_message);
    }
    
    private void debug_display_error(LogLevel log_level, string error_message)
    {
        // Nothing is shown or written outside play mode, and LogNone is never displayed.
        if (!Application.isPlaying || log_level == LogLevel.LogNone)
        {
            return;
        }

        if (is_whitelisted(error_message))
        {
            return;
        }
        if (m_output_to_file)
        {
            string error_divider = "\n\n//========================================\n\n";

            try
            {
                // Each message is followed by a divider. A failed write is caught and ignored, so
                // logging continues.
                File.AppendAllText(get_save_file_directory() + "/" + get_save_file_name(), error_message + error_divider);
            }
            catch (Exception e)
            {
            }
        }

        // A banner already on screen is kept when the new level compares lower than its own. The
        // message has still been written to the file above.
        if (m_error_log_level != LogLevel.LogNone && log_level < m_error_log_level)
        {
            return;
        }

        m_error_log_level = log_level;
		
		// setting state variables
        m_current_text = error_message;
        // Every new banner starts out non-dismissable. With the default settings the coroutine
        // enables dismissal after 1 second for warnings, and never for errors because their delay
        // is negative.
        m_display_dismissable = false;

        StartCoroutine(dismissable_delay_coroutine(m_error_log_level == LogLevel.LogError ? m_error_dismissable_delay : m_warning_dismissable_delay));


        if (Application.isEditor)
        {
            // In the editor, play mode pauses on every error, but on a warning only when
            // m_pause_editor_on_warning is set.
            if (m_error_log_level != LogLevel.LogWarning || m_pause_editor_on_warning)
			{
                Debug.Break();
			}
        }
    }

    public bool is_whitelisted(string message)
    {
        // Case-sensitive substring test over the array in order; the first match returns true.
        foreach (string whitelist_string in m_whitelist)
        {
            if (message.Contains(whitelist_string))
            {
                return true;
            }
        }
        
        return false;
    }

    #endregion Public Methods

    #region IMGUI Callbackes

    private void OnGUI()
    {
        if (string.IsNullOrEmpty(m_current_text))
        {
            return;
        }

        if (m_gui_style == null)
        {
            return;
        }

        // The background follows the banner's level: LogError gets the error colour, and every
        // other level gets the warning colour.
        m_gui_style.normal.background = m_error_log_level == LogLevel.LogError ? get_error_background() : get_warning_background();

        // The height is measured with word wrap at full screen width. y_pos then places the
        // banner's bottom edge on the bottom of the screen.
        float msg_height = m_gui_style.CalcHeight(new GUIContent(m_current_text), Screen.width);
        float y_pos = Screen.height - msg_height;

        if (GUI.Button(new Rect(0,  y_pos,  Screen.width, msg_height), m_current_text, m_gui_style))
        {
            dismiss_tapped();
		}
    }

    #endregion IMGUI Callbacks

    #region Texture Creation

    private Texture2D get_warning_background()
    {
        if (m_warning_background == null)
        {
            m_warning_background = make_colored_texture(m_warning_background_color);
        }

        return m_warning_background;
    }

    private Texture2D get_error_background()
    {
        if (m_error_background == null)
        {
            m_error_background = make_colored_texture(m_error_background_color);
        }

        return m_error_background;
    }

    private Texture2D m_warning_background;
    private Texture2D m_error_background;
    
    /// <summary>
    /// Builds a 2×2 texture of one solid colour. The getters above create each texture on first use
    /// and cache it.
    /// </summary>
    private Texture2D make_colored_texture(Color color)
    {
        Color[] pixels = new Color[4];
        for (int i = 0; i < pixels.Length; ++i)
        {
            pixels[i] = color;
        }

        Texture2D tex = new Texture2D(2, 2);
        tex.SetPixels(pixels);
        tex.Apply();
        return tex;
    }

    #endregion Texture Creation

    #region State Transition

    private GUIStyle m_gui_style = new GUIStyle();

    private bool m_display_dismissable = false;

    /// <summary>
    /// Taps are ignored until the delay coroutine marks the banner dismissable. Clearing also
    /// resets the level to LogNone, so the next message of any level is shown.
    /// </summary>
    private void dismiss_tapped()
    {
        if (!m_display_dismissable)
        {
            return;
        }

        m_current_text = string.Empty;
        m_error_log_level = LogLevel.LogNone;
    }

    private IEnumerator dismissable_delay_coroutine(float seconds)
    {
        // A negative delay exits at once without setting the flag.
        if (seconds < 0)
        {
            yield break;
        }

        yield return new WaitForSeconds(seconds);

        m_display_dismissable = true;
    }

    #endregion State Transition

    #region Log File location

    /// <summary>
    /// The log file lives in the directory DeviceUtilities reports as external storage; initialize
    /// creates that directory if it is missing.
    /// </summary>
    public static string get_save_file_directory()
    {
        return DeviceUtilities.get_external_storage_path();
    }

    public static string get_save_file_name()
    {
        return LOG_FILE_NAME;
    }

    #endregion Log File Location
}
