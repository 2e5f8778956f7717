/// <summary>
/// Debug log levels, least severe first; a level setting lets through that level and the
/// more severe ones. The upper-case and short spellings name the same levels.
/// </summary>
public enum LogLevel
{
	LogVerbose = 0,
	LogDebug,
	LogWarning,
	LogError,
	LogNone,

	kLogLevelAll = LogVerbose,
	Warning = LogWarning,
	WARNING = LogWarning,
	Error = LogError,
	ERROR = LogError,
}
