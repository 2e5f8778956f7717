/*
 * Builds an achievement from the server's fields by copying each constructor argument into the
 * matching AchievementBase property; nothing is checked. HasCompleted then follows from the two
 * amounts.
 */
namespace CoreTech
{
	/// <summary>
	/// An achievement's state as the achievements server reports it.
	/// </summary>
	public class Achievement : AchievementBase
	{
		public Achievement(string identifier, float target_amount, float current_amount, string display_name,
		                   string description, bool is_hidden, bool has_claimed, string additional_data)
		{
			Identifier = identifier;
			TargetAmount = target_amount;
			CurrentAmount = current_amount;
			DisplayName = display_name;
			Description = description;
			IsHidden = is_hidden;
			HasClaimed = has_claimed;
			AdditionalData = additional_data;
		}
	}
}
