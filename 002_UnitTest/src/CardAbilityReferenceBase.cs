/*
 * Pairs a parsed ability with a card level so that per-level values can be read. create walks a
 * list of abilities and picks a constructor delegate from CREATE_ABILITIES by each ability's
 * AbilityType. It then attaches the ability to the new reference after construction. Subclass
 * constructors receive the ability but the base stores only the level, so CardAbilityBase is null
 * until create assigns it. A reference built directly, outside create, therefore throws on Phase
 * or on any subclass accessor that reads the wrapped ability. The virtual methods return empty
 * collections that subclasses extend.
 */
using System.Collections.Generic;
using System;

public class CardAbilityReferenceBase
{
	// Constants =============================================================

	private static readonly Dictionary<CardAbilityType, Func<int, CardAbilityBase, CardAbilityReferenceBase> > CREATE_ABILITIES = new Dictionary<CardAbilityType, Func<int, CardAbilityBase, CardAbilityReferenceBase>>()
	{
		{ CardAbilityType.Battlecry, (int level, CardAbilityBase ability) => { return new CardAbilityReferenceBattleCry(level, ability); } },
		{ CardAbilityType.CriticalStrike, (int level, CardAbilityBase ability) => { return new CardAbilityReferenceCriticalStrike(level, ability); } },
		{ CardAbilityType.Damage, (int level, CardAbilityBase ability) => { return new CardAbilityReferenceDamage(level, ability); } },
		{ CardAbilityType.Deathrattle, (int level, CardAbilityBase ability) => { return new CardAbilityReferenceDeathRattle(level, ability); } },
		{ CardAbilityType.Emerge, (int level, CardAbilityBase ability) => { return new CardAbilityReferenceEmerge(level, ability); } },
		{ CardAbilityType.Enrage, (int level, CardAbilityBase ability) => { return new CardAbilityReferenceEnrage(level, ability); } },
		{ CardAbilityType.Flying, (int level, CardAbilityBase ability) => { return new CardAbilityReferenceFlying(level, ability); } },
		{ CardAbilityType.Freeze, (int level, CardAbilityBase ability) => { return new CardAbilityReferenceFreeze(level, ability); } },
		{ CardAbilityType.Hoard, (int level, CardAbilityBase ability) => { return new CardAbilityReferenceHoard(level, ability); } },
		{ CardAbilityType.Inspire, (int level, CardAbilityBase ability) => { return new CardAbilityReferenceInspire(level, ability); } },
		{ CardAbilityType.ManaGain, (int level, CardAbilityBase ability) => { return new CardAbilityReferenceManaGain(level, ability); } },
		{ CardAbilityType.ModifyProperty, (int level, CardAbilityBase ability) => { return new CardAbilityReferenceModifyProperty(level, ability); } },
		{ CardAbilityType.Splash, (int level, CardAbilityBase ability) => { return new CardAbilityReferenceSplash(level, ability); } },
		{ CardAbilityType.Taunt, (int level, CardAbilityBase ability) => { return new CardAbilityReferenceTaunt(level, ability); } },
		{ CardAbilityType.SerialEffect, (int level, CardAbilityBase ability) => { return new CardAbilityReferenceSerialEffect(level, ability); } },
		{ CardAbilityType.Siege, (int level, CardAbilityBase ability) => { return new CardAbilityReferenceSiege(level, ability); } },
		{ CardAbilityType.Spawn, (int level, CardAbilityBase ability) => { return new CardAbilityReferenceSpawn(level, ability); } },
	};

	// Properties ============================================================

	public CardAbilityBase CardAbilityBase { get; private set; }
	/// <summary>
	/// Level passed in by the caller; subclasses read arrays at Level - 1.
	/// </summary>
	public int Level { get; private set; }
	/// <summary>
	/// Delegates to the wrapped ability, so it is valid only after create has set CardAbilityBase.
	/// </summary>
	public PhaseType Phase { get { return this.CardAbilityBase.Phase; } }

	// Public static functions ===============================================

	public static List<CardAbilityReferenceBase> create(int level, List<CardAbilityBase> abilities)
	{
		// The result can be shorter than the input list, because skipped abilities add nothing.
		List<CardAbilityReferenceBase> ability_refs = new List<CardAbilityReferenceBase>();

		// A null list throws here, and a null entry throws on ability.AbilityType below.
		foreach (CardAbilityBase ability in abilities)
		{
			Func<int, CardAbilityBase, CardAbilityReferenceBase> create_ability_func;
			// Abilities whose type has no reference factory are silently skipped.
			if (!CREATE_ABILITIES.TryGetValue(ability.AbilityType, out create_ability_func))
				continue;

			CardAbilityReferenceBase ref_ability = create_ability_func(level, ability);
			// A factory returning null is also skipped, so the output never contains null.
			if (ref_ability == null)
				continue;

			// Must happen before the reference is returned, since Phase and the subclasses' lazy
			// casts all read this property.
			ref_ability.CardAbilityBase = ability;
			ability_refs.Add( ref_ability );
		}
		return ability_refs;
	}

	// Constructor & destructor ==============================================

	public CardAbilityReferenceBase(int level)
	{
		// Only the level is stored here; the ability is attached later by create.
		Level = level;
	}

	// Public functions ======================================================

	public virtual Dictionary<string, string> get_display_values_table()
	{
		// Returns a new empty table on each call, so overrides can add keys without affecting
		// other references.
		Dictionary<string, string> display_values = new Dictionary<string, string>();
		return display_values;
	}

	/// <summary>
	/// The base version ignores both arguments and reports no upgrade changes.
	/// </summary>
	public virtual List<CardUpgradeData> get_upgrade_data(CardAbilityReferenceBase ability_original, CardAbilityReferenceBase ability_upgraded)
	{
		List<CardUpgradeData> upgrade_data_list = new List<CardUpgradeData>();
		return upgrade_data_list;
	}
} // CardAbilityReferenceBase
