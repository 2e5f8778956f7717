/*
 * Holds a heal effect's per-level range and its per-level heal amounts split into all, tower and
 * troop.
 */
using System.Collections;
using UnityEngine;

public class CardEffectHeal : CardEffectBase
{
	private const string KEY_ALL = "all";
	private const string KEY_HEAL_AMOUNT = "heal_amount";
	/// <summary>
	/// The range is stored under target_range, not under range as in the damage effect.
	/// </summary>
	private const string KEY_RANGE = "target_range";
	private const string KEY_TOWER = "tower";
	private const string KEY_TROOP = "troop";

	public CardEffectHeal(IDictionary data) : base(data)
	{
		if (DictHelper.contains_all_keys(data, (KEY_HEAL_AMOUNT)) == false) return;

		HealRange = ListHelper.to_array_int(data[KEY_RANGE] as IList);

		IDictionary healAmount = data[KEY_HEAL_AMOUNT] as IDictionary;

		// A heal_amount value that is not a map leaves the amount arrays null but HealRange
		// already set.
		if (healAmount == null) return;

		HealAmountAll = ListHelper.to_array_int(healAmount[KEY_ALL] as IList);
		HealAmountTower = ListHelper.to_array_int(healAmount[KEY_TOWER] as IList);
		HealAmountTroop = ListHelper.to_array_int(healAmount[KEY_TROOP] as IList);
	}

	public int[] HealAmountAll { get; private set; }
	public int[] HealAmountTower { get; private set; }
	public int[] HealAmountTroop { get; private set; }
	public int[] HealRange { get; private set; }
}
