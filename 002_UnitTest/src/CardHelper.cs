/*
 * Scene singleton that styles card UI widgets from lookup tables filled in the Unity inspector. A
 * card rarity picks a label tint and an optional top-to-bottom gradient, and an ability or stat
 * type picks a sprite name. Each setter finds the first table entry whose key matches and applies
 * it to every non-null widget passed in. Awake must have registered the instance before callers
 * reach it through the singleton.
 */
using UnityEngine;
using System;

public class CardHelper : MonoBehaviourSingleton<CardHelper>
{
	#region Variables

	/// <summary>
	/// Fallback used when no ability entry matches; its sprite name is left null, so unmatched
	/// widgets are given a null sprite name.
	/// </summary>
	private static readonly CardAbilitySpriteName DEFAULT_ABILITY_SPRITE_NAME_DATA = new CardAbilitySpriteName();
	/// <summary>
	/// Same fallback role for stat types, also with a null sprite name.
	/// </summary>
	private static readonly CardStatSpriteName DEFAULT_STAT_SPRITE_NAME_DATA = new CardStatSpriteName();

	#endregion

	#region Unity

	[SerializeField]
	private CardAbilitySpriteName[] m_ability_sprite_name_data;

	[SerializeField]
	private CardRarityColor[] m_rarity_color_data;

	[SerializeField]
	private CardStatSpriteName[] m_stat_sprite_name_data;

	#endregion

	#region Serialization

	[Serializable]
	private class CardAbilitySpriteName
	{
		public CardAbilityType m_ability_type;
		public string m_sprite_name;
	}

	[Serializable]
	private class CardRarityColor
	{
		public CardRarity m_card_rarity = CardRarity.Invalid;
		public Color m_text_color_tint = Color.white;
		public bool m_text_use_gradiant = false;
		public Color m_text_gradiant_top = Color.white;
		public Color m_text_gradiant_bottom = Color.white;
	}

	[Serializable]
	private class CardStatSpriteName
	{
		public CardStatType m_stat_type = CardStatType.Invalid;
		public string m_sprite_name;
	}

	#endregion

	#region Public Interface

	public void set_color(CardRarity rarity, params UILabel[] labels)
	{
		if (labels == null || labels.Length == 0)
        {
			return;
		}

		// Array.Find returns the first match, so with duplicate rarity rows only the earliest is
		// used; with no match the labels keep their current styling, unlike the sprite setters,
		// which fall back to a default.
		CardRarityColor data = Array.Find<CardRarityColor>(m_rarity_color_data, x => x.m_card_rarity == rarity);

		if (data == null)
        {
			return;
		}

		for (int i = 0; i < labels.Length; ++i)
        {
			UILabel label_obj = labels[i];
			if (label_obj == null)
            {
				continue;
			}

			label_obj.color = data.m_text_color_tint;
			label_obj.applyGradient = data.m_text_use_gradiant;
			label_obj.gradientTop = data.m_text_gradiant_top;
			label_obj.gradientBottom = data.m_text_gradiant_bottom;
		}
	}

	/// <summary>
	/// Unlike set_color, a missing entry does not skip the update: every non-null sprite receives
	/// the default entry's name, which is null.
	/// </summary>
	public void set_sprite_name(CardAbilityType ability_type, params UISprite[] sprites)
	{
		if (sprites == null || sprites.Length == 0)
        {
			return;
		}

		CardAbilitySpriteName data = Array.Find<CardAbilitySpriteName>(m_ability_sprite_name_data, x => x.m_ability_type == ability_type);

		if (data == null)
        {
			data = DEFAULT_ABILITY_SPRITE_NAME_DATA;
		}

		for (int i = 0; i < sprites.Length; ++i)
        {
			UISprite sprite_obj = sprites[i];
			if (sprite_obj == null)
            {
				continue;
			}

			sprite_obj.spriteName = data.m_sprite_name;
		}
	}

	/// <summary>
	/// Same lookup and fallback as the ability overload, keyed by stat type instead.
	/// </summary>
	public void set_sprite_name(CardStatType stat_type, params UISprite[] sprites)
	{
		if (sprites == null || sprites.Length == 0)
        {
			return;
		}

		CardStatSpriteName data = Array.Find<CardStatSpriteName>(m_stat_sprite_name_data, x => x.m_stat_type == stat_type);

		if (data == null)
        {
			data = DEFAULT_STAT_SPRITE_NAME_DATA;
		}

		for (int i = 0; i < sprites.Length; ++i)
        {
			UISprite sprite_obj = sprites[i];
			if (sprite_obj == null)
            {
				continue;
			}

			sprite_obj.spriteName = data.m_sprite_name;
		}
	}

	#endregion

	#region Monobehaviour

	private void Awake()
    {
		// Registers this scene object as the shared instance; set_color and set_sprite_name are
		// reached through it.
		MonoBehaviourSingleton<CardHelper>.Instance = this;
    }

	#endregion
}
