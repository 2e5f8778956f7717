/// <summary>
/// Progress of one achievement; it is complete once the current amount reaches the target.
/// </summary>
public abstract class AchievementBase
{
	public string Identifier { get; protected set; }
	public string DisplayName { get; protected set; }
	public string Description { get; protected set; }
	public float CurrentAmount { get; protected set; }
	public float TargetAmount { get; protected set; }
	public bool IsHidden { get; protected set; }
	public bool HasClaimed { get; protected set; }
	public string AdditionalData { get; protected set; }

	public bool HasCompleted
	{
		get { return CurrentAmount >= TargetAmount; }
	}
}
