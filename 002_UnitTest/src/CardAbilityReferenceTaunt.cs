/*
 * Exposes a taunt ability's range for one card level by reading index Level - 1 of the ability's
 * range array, and publishes it under [TAUNT_RANGE] in the display table.
 */
using System.Collections.Generic;

public class CardAbilityReferenceTaunt : CardAbilityReferenceBase
{
	const string DISPLAY_VALUE_KEY_TAUNT_RANGE = "[TAUNT_RANGE]";
	
	CardAbilityTaunt m_ability_taunt;
	
	
	public CardAbilityReferenceTaunt(int level, CardAbilityBase ability) : base(level)
	{
		
	}
	
	public CardAbilityTaunt AbilityTaunt
	{
		get { return m_ability_taunt ?? (m_ability_taunt = CardAbilityBase as CardAbilityTaunt); }
	}
	
	public int TauntRange
	{
		get { return AbilityTaunt.TauntRange.get_clamped_entry(Level - 1); }
	}
	
	public override Dictionary<string, string> get_display_values_table()
	{
		var dict = base.get_display_values_table();
		
		// Written unconditionally, unlike the guarded splash values.
		dict[DISPLAY_VALUE_KEY_TAUNT_RANGE] = TauntRange.ToString();
		
		return dict;
	}
}
