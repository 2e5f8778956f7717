/*
 * Turns one ability entry of a dictionary into a typed ability object. create reads the "type"
 * value and maps it to a CardAbilityType through ABILITY_TYPES. It then takes the matching
 * constructor delegate from CREATE_ABILITIES and calls it. The subclass constructor chains to the
 * base constructor, which reads the phase before any subclass field is read. AbilityType is
 * assigned only after the constructor returns. An unmapped type, or a type without a factory
 * entry, makes create return null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class CardAbilityBase
{
	// Constants =============================================================

	private const string KEY_PHASE = "phase";
	private const string KEY_TYPE = "type";
	/// <summary>
	/// Maps each type string found in data to its enum value; a new ability needs an entry here and
	/// one in CREATE_ABILITIES, or create returns null for it.
	/// </summary>
	private static readonly Dictionary<string, CardAbilityType> ABILITY_TYPES = new Dictionary<string, CardAbilityType>()
	{
		{ "battlecry", CardAbilityType.Battlecry },
		{ "criticalStrike", CardAbilityType.CriticalStrike },
		{ "damage", CardAbilityType.Damage },
		{ "deathrattle", CardAbilityType.Deathrattle },
		{ "emerge", CardAbilityType.Emerge },
		{ "enrage", CardAbilityType.Enrage },
		{ "flying", CardAbilityType.Flying },
		{ "freeze", CardAbilityType.Freeze },
		{ "hoard", CardAbilityType.Hoard },
		{ "inspire", CardAbilityType.Inspire },
		{ "manaGain", CardAbilityType.ManaGain },
		{ "modifyProperty", CardAbilityType.ModifyProperty },
		{ "splash", CardAbilityType.Splash },
		{ "taunt", CardAbilityType.Taunt },
		{ "serialEffect", CardAbilityType.SerialEffect },
		{ "siege", CardAbilityType.Siege },
		{ "spawn", CardAbilityType.Spawn },
	};
	/// <summary>
	/// One constructor delegate per enum value; create looks the parsed type up here, so a value
	/// missing from this table (such as None) yields null.
	/// </summary>
	private static readonly Dictionary<CardAbilityType, Func<IDictionary, CardAbilityBase>> CREATE_ABILITIES = new Dictionary<CardAbilityType, Func<IDictionary, CardAbilityBase>>()
	{
		{ CardAbilityType.Battlecry, (IDictionary data) => { return new CardAbilityBattleCry(data); } },
		{ CardAbilityType.CriticalStrike, (IDictionary data) => { return new CardAbilityCriticalStrike(data); } },
		{ CardAbilityType.Damage, (IDictionary data) => { return new CardAbilityDamage(data); } },
		{ CardAbilityType.Deathrattle, (IDictionary data) => { return new CardAbilityDeathRattle(data); } },
		{ CardAbilityType.Emerge, (IDictionary data) => { return new CardAbilityEmerge(data); } },
		{ CardAbilityType.Enrage, (IDictionary data) => { return new CardAbilityEnrage(data); } },
		{ CardAbilityType.Flying, (IDictionary data) => { return new CardAbilityFlying(data); } },
		{ CardAbilityType.Freeze, (IDictionary data) => { return new CardAbilityFreeze(data); } },
		{ CardAbilityType.Hoard, (IDictionary data) => { return new CardAbilityHoard(data); } },
		{ CardAbilityType.Inspire, (IDictionary data) => { return new CardAbilityInspire(data); } },
		{ CardAbilityType.ManaGain, (IDictionary data) => { return new CardAbilityManaGain(data); } },
		{ CardAbilityType.ModifyProperty, (IDictionary data) => { return new CardAbilityModifyProperty(data); } },
		{ CardAbilityType.Splash, (IDictionary data) => { return new CardAbilitySplash(data); } },
		{ CardAbilityType.Taunt, (IDictionary data) => { return new CardAbilityTaunt(data); } },
		{ CardAbilityType.SerialEffect, (IDictionary data) => { return new CardAbilitySerialEffect(data); } },
		{ CardAbilityType.Siege, (IDictionary data) => { return new CardAbilitySiege(data); } },
		{ CardAbilityType.Spawn, (IDictionary data) => { return new CardAbilitySpawn(data); } },
	};

	// Properties ============================================================

	public CardAbilityType AbilityType { get; private set; }
	/// <summary>
	/// Read once from the "phase" key by the base constructor; there is no later setter outside
	/// this class.
	/// </summary>
	public PhaseType Phase { get; private set; }

	// Public static functions ===============================================

	public static CardAbilityBase create(IDictionary data)
	{
		// None is only the starting value; it is overwritten when try_get_enum succeeds.
		CardAbilityType ability_type = CardAbilityType.None;
		// When try_get_enum reports failure, no ability is built and the caller gets null rather
		// than an exception.
		if (!DictHelper.try_get_enum<CardAbilityType>(data, KEY_TYPE, ABILITY_TYPES, out ability_type, false))
			return null;

		Func<IDictionary, CardAbilityBase> create_ability;
		if (!CREATE_ABILITIES.TryGetValue(ability_type, out create_ability))
			return null;

		// The delegate runs the subclass constructor, which first runs the base constructor below,
		// so Phase is already set when subclass parsing starts.
		CardAbilityBase ability_base = create_ability(data);
		// Set after construction, so any subclass constructor that read AbilityType would still
		// see the default value.
		ability_base.AbilityType = ability_type;
		return ability_base;
	}

	// Constructor & destructor ==============================================

	public CardAbilityBase(IDictionary data)
	{
		// The IDictionary indexer gives null for a missing key and "as string" gives null for a
		// non-string value, so get_phase_type may receive null.
		Phase = CardManager.get_phase_type(data[KEY_PHASE] as string);
	}
} // CardAbilityBase
