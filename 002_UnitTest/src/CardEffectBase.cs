/*
 * Turns an effect definition dictionary into a typed effect object. create maps the type string to
 * a CardEffectType through EFFECT_TYPES. It then picks a constructor from CREATE_EFFECTS and
 * stamps the resolved type onto the new object. If either lookup fails, the result is null. The
 * enum and both tables must stay in step for a type to be creatable.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public enum CardEffectType
{
	ApplyEffect,
	Damage,
	Flag,
	Freeze,
	Haste,
	Heal,
	Hoard,
	Knockback,
	ModifyProperty,
	Spawn,
	SerialEffect,
	Splash,
	Wildfire
}


public class CardEffectBase
{
	/// <summary>
	/// Ignores data; each subclass parses its own keys.
	/// </summary>
	public CardEffectBase(IDictionary data)
	{
	}

	//--------------------------------------------------------------------------------

	public CardEffectType EffectType { get; private set; }

	//--------------------------------------------------------------------------------

	public const string KEY_TYPE = "type";
	/// <summary>
	/// The keys are the exact type strings expected under "type", e.g. "applyEffect" maps to
	/// ApplyEffect. "serialEffect" maps to SerialEffect, which CREATE_EFFECTS builds as
	/// CardEffectSerial.
	/// </summary>
	private static readonly Dictionary<string, CardEffectType> EFFECT_TYPES = new Dictionary<string, CardEffectType>() {
        { "applyEffect", CardEffectType.ApplyEffect },
        { "damage", CardEffectType.Damage },
        { "flag", CardEffectType.Flag },
        { "freeze", CardEffectType.Freeze },
        { "haste", CardEffectType.Haste },
        { "heal", CardEffectType.Heal },
        { "hoard", CardEffectType.Hoard },
        { "knockback", CardEffectType.Knockback },
        { "modifyProperty", CardEffectType.ModifyProperty },
        { "spawn", CardEffectType.Spawn },
        { "serialEffect", CardEffectType.SerialEffect },
        { "splash", CardEffectType.Splash },
        { "wildfire", CardEffectType.Wildfire },
    };

	private static readonly Dictionary<CardEffectType, Func<IDictionary, CardEffectBase>> CREATE_EFFECTS
		= new Dictionary<CardEffectType, Func<IDictionary, CardEffectBase>> {
            { CardEffectType.ApplyEffect, (data) => new CardEffectApplyEffect(data) },
            { CardEffectType.Damage, (data) => new CardEffectDamage(data) },
            { CardEffectType.Flag, (data) => new CardEffectFlag(data) },
            { CardEffectType.Freeze, (data) => new CardEffectFreeze(data) },
            { CardEffectType.Haste, (data) => new CardEffectHaste(data) },
            { CardEffectType.Heal, (data) => new CardEffectHeal(data) },
            { CardEffectType.Hoard, (data) => new CardEffectHoard(data) },
            { CardEffectType.Knockback, (data) => new CardEffectKnockback(data) },
            { CardEffectType.ModifyProperty, (data) => new CardEffectModifyProperty(data) },
            { CardEffectType.Spawn, (data) => new CardEffectSpawn(data) },
            { CardEffectType.SerialEffect, (data) => new CardEffectSerial(data) },
            { CardEffectType.Splash, (data) => new CardEffectSplash(data) },
            { CardEffectType.Wildfire, (data) => new CardEffectWildfire(data) },
        };

	public static CardEffectBase create(IDictionary data)
	{
		CardEffectType type;
		// The ignore_case argument is false here, while the modify action lookup passes true.
		if (DictHelper.try_get_enum<CardEffectType>(data, KEY_TYPE, EFFECT_TYPES, out type, /* ignore_case */ false) == false)
		{
			return null;
		}

		Func<IDictionary, CardEffectBase> create_constructor;
		if (CREATE_EFFECTS.TryGetValue(type, out create_constructor) == false)
		{
			return null;
		}

		CardEffectBase effect = create_constructor(data);
		// This is set after the subclass constructor runs, so inside every constructor EffectType
		// still holds ApplyEffect, the first enum member. For example, "damage" builds a
		// CardEffectDamage and only then sets EffectType to Damage.
		effect.EffectType = type;

		return effect;
	}


}
