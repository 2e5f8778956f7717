/// <summary>
/// Prompts a tutorial battle shows for the expected action.
/// </summary>
public enum TutorialPromptType
{
	Invalid = -1,
	Select = 0,
	Spawn,
	Cast,
	Move,
	Attack,
	Use,
}
