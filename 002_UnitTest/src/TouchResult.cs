/// <summary>
/// Results of a touch that InputManager reports.
/// </summary>
public enum TouchResult
{

}
