/*
 * Pairs a parsed effect with a card level, so subclasses can read that level's entry from
 * per-level arrays. create walks a list of effects and builds the matching reference subclass for
 * each effect's type. It then assigns the effect to CardEffectBase, because the subclass
 * constructors do not store it. The two virtual methods return empty results that overriding
 * classes extend.
 */
using System;
using System.Collections.Generic;


public class CardEffectReferenceBase
{
	/// <summary>
	/// Subclasses index their arrays with Level - 1, so level 1 reads the first entry.
	/// </summary>
	public CardEffectReferenceBase(int level)
	{
		Level = level;
	}

	//--------------------------------------------------------------------------------

	public CardEffectBase CardEffectBase { get; private set; }
	public int Level { get; private set; }

	//--------------------------------------------------------------------------------

	private static readonly Dictionary<CardEffectType, Func<int, CardEffectBase, CardEffectReferenceBase>> CREATE_EFFECTS
		= new Dictionary<CardEffectType, Func<int, CardEffectBase, CardEffectReferenceBase>> {
			{ CardEffectType.ApplyEffect, (level, effect) => new CardEffectReferenceApplyEffect(level, effect) },
			{ CardEffectType.Damage, (level, effect) => new CardEffectReferenceDamage(level, effect) },
			{ CardEffectType.Flag, (level, effect) => new CardEffectReferenceFlag(level, effect) },
			{ CardEffectType.Freeze, (level, effect) => new CardEffectReferenceFreeze(level, effect) },
			{ CardEffectType.Haste, (level, effect) => new CardEffectReferenceHaste(level, effect) },
			{ CardEffectType.Heal, (level, effect) => new CardEffectReferenceHeal(level, effect) },
			{ CardEffectType.Hoard, (level, effect) => new CardEffectReferenceHoard(level, effect) },
			{ CardEffectType.Knockback, (level, effect) => new CardEffectReferenceKnockback(level, effect) },
			{ CardEffectType.ModifyProperty, (level, effect) => new CardEffectReferenceModifyProperty(level, effect) },
			{ CardEffectType.Spawn, (level, effect) => new CardEffectReferenceSpawn(level, effect) },
			{ CardEffectType.SerialEffect, (level, effect) => new CardEffectReferenceSerial(level, effect) },
			{ CardEffectType.Splash, (level, effect) => new CardEffectReferenceSplash(level, effect) },
			{ CardEffectType.Wildfire, (level, effect) => new CardEffectReferenceWildfire(level, effect) },
		};

	/// <summary>
	/// Effects whose type has no entry in CREATE_EFFECTS are skipped, so the result can be shorter
	/// than the input. An empty list gives an empty list.
	/// </summary>
	public static List<CardEffectReferenceBase> create(int level, List<CardEffectBase> effects)
	{
		List<CardEffectReferenceBase> references = new List<CardEffectReferenceBase>();

		foreach (var effect in effects)
		{
			Func<int, CardEffectBase, CardEffectReferenceBase> create_constructor;
			if (CREATE_EFFECTS.TryGetValue(effect.EffectType, out create_constructor) == false)
			{
				continue;
			}

			CardEffectReferenceBase reference = create_constructor(level, effect);
			if (reference == null) continue;

			// The effect is assigned here, after construction, because the constructors ignore
			// their effect argument. References built outside create have no effect attached.
			reference.CardEffectBase = effect;
			references.Add(reference);
		}

		return references;
	}

	//--------------------------------------------------------------------------------

	public virtual Dictionary<string, string> get_display_values_table()
	{
		// A new dictionary on each call, so overrides can add entries without affecting other
		// callers.
		var values = new Dictionary<string, string>();

		return values;
	}

	/// <summary>
	/// Base result is an empty list; overrides append their rows to it.
	/// </summary>
	public virtual List<CardUpgradeData> get_upgrade_data(CardEffectReferenceBase ability_original, CardEffectReferenceBase ability_upgraded)
	{
		return new List<CardUpgradeData>();
	}
}
