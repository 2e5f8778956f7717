/*
 * Holds one captured log entry; Count starts at 1 and ErrorManager raises it when the same message
 * text arrives again.
 */
using UnityEngine;

public static partial class ErrorManager
{
	public class Error
    {
        public LogType LogType { get; private set; }
        public string Message { get; private set; }
        public bool IsDevLog { get; private set; }
        public bool IsWhitelisted { get; private set; }
        public int Count { get; set; }

        public Error(LogType log_type, string message, bool is_dev_log)
        {
            Count = 1;
			LogType = log_type;
            Message = message;
            IsDevLog = is_dev_log;
            // Whitelist status is computed once, from the message text.
            IsWhitelisted = ExceptionWhitelist.is_whitelisted(message);
        }
    }
}
