/*
 * Reads a taunt ability's per-level range array from the range key.
 */
using System.Collections;

public class CardAbilityTaunt : CardAbilityBase
{
	const string KEY_RANGE = "range";
	
	public int[] TauntRange { get; private set; }
	
	public CardAbilityTaunt(IDictionary data) : base(data)
	{
		TauntRange = ListHelper.to_array_int(data[KEY_RANGE] as IList);
	}
}
