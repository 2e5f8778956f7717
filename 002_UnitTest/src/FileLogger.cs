/*
 * Appends timestamped messages to a log file in DEBUG builds, only in the editor or on Android,
 * gated by a saved flag that defaults to enabled; clear_log deletes the same path.
 */
using System;
using System.IO;
using System.Diagnostics;
using UnityEngine;

public static class FileLogger
{
    private const string LOG_FILE_NAME = "VelrerioLog.log";
    private const string ANDROID_LOG_PATH = "/sdcard/VelrerioLog.log";
	private const string SAVE_KEY_IS_ENABLED = "FileLogger::IsEnabled";
    public static bool IsEnabled
    {
		get { return SaveSystem.get_bool(SAVE_KEY_IS_ENABLED, true); }
		set { SaveSystem.set_bool(SAVE_KEY_IS_ENABLED, value); }
    }

    private static string LogPath 
    {
        get
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return ANDROID_LOG_PATH;
            }
            else if (Application.isEditor)
            {
                // A relative path, so the file is created in the process working directory.
                return LOG_FILE_NAME;
            }
            else
            {
                return Application.persistentDataPath;
            }
        }
    }

    [Conditional("DEBUG")]
	public static void clear_log()
    {
        if (File.Exists(LogPath))
        {
            File.Delete(LogPath);
        }
	}

	[Conditional("DEBUG")]
	public static void log(string message)
	{
        if (!IsEnabled)
        {
            return;
        }

        // Only in editor mode and android mode
        if (!Application.isEditor && Application.platform != RuntimePlatform.Android)
        {
            return;
        }

        // Any I/O failure is swallowed so logging never throws to the caller.
        try
        {
            using (StreamWriter writer = new StreamWriter(LogPath, append: true))
            {
                // "G" is the current culture's general date with long time; each entry ends with a
                // blank line.
                message = string.Format("[{0}]  {1}\n\n", DateTime.Now.ToString("G"), message);
                writer.Write(message);
            }
        }
        catch (Exception)
        {
        }
    }

    
}
