/*
 * Wraps a card definition together with a level and exposes the definition's data, lazily built
 * description text, and the board positions where the card can be played right now. Descriptions
 * are made by replacing each key of a display-value table in the definition's text. That table
 * comes from the virtual build_display_value_table, which subclasses extend. The table and the
 * descriptions are each built once and then kept. Play locations come from apply_data, but during
 * a battle with a forced move the forced target takes their place. Equality and hashing go by
 * BaseID and Level, not by reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DisplayTableType = System.Collections.Generic.Dictionary<string, string>;

public abstract class CardReferenceBase : IDamageSource
{
	private const string KEY_VALID_DEPLOY_POSITIONS = "valid_deploy_positions";
	private const string KEY_VALID_TARGET_POSITIONS = "valid_target_positions";

	protected DisplayTableType m_display_values_table;
	protected string m_description_primary;
	protected string m_description_secondary;
	/// <summary>
	/// Filled only by apply_data, and ignored whenever a forced move is pending.
	/// </summary>
	protected List<IntVector2> m_valid_card_play_locations = new List<IntVector2>();

	public CardReferenceBase(CardReferenceData data)
	{
		// Looks up the definition by the data's BaseID through the card manager; data built from
		// an incomplete dictionary carries a null BaseID here.
		CardDefinition = Main.CardManager.get_definition_external(data.BaseID);
		Level = data.CardLevel;
	}

	public CardReferenceBase(CardDefinitionExteneralBase definition, int level)
	{
		CardDefinition = definition;
		Level = level;
	}

	public CardDefinitionExteneralBase CardDefinition
	{
		get;
		private set;
	}

	public int Level
	{
		get;
		private set;
	}

	public CardAssetInfo AssetInfo
	{
		get
		{
			return CardDefinition.AssetInfo;
		}
	}

	public string BaseID
	{
		get
		{
			return CardDefinition.BaseID;
		}
	}

	public CardType CardType
	{
		get
		{
			return CardDefinition.CardType;
		}
	}

	public string DescriptionPrimary
	{
		get
		{
			// A null definition text builds to null, which leaves the cache empty, so this build
			// runs again on every read.
			if (m_description_primary == null)
			{
				m_description_primary = build_description(CardDefinition.DescriptionPrimary);
			}

			return m_description_primary;
		}
	}

	public virtual string DescriptionSecondary
	{
		get
		{
			if (m_description_secondary == null)
			{
				m_description_secondary = build_description(CardDefinition.DescriptionSecondary);
			}

			return m_description_secondary;

		}
	}

	private DisplayTableType DisplayValuesTable
	{
		get
		{
			if (m_display_values_table == null)
			{
				m_display_values_table = build_display_value_table();
			}

			return m_display_values_table;
		}
	}

	public string DisplayName
	{
		get
		{
			return CardDefinition.DisplayName;
		}
	}

	public string DisplayNameWithLevel
	{
		get
		{
			return Localization.Format("LABEL_CARD_INFO_NAME", Level, DisplayName);
		}
	}

	public string FlavorText
	{
		get
		{
			return CardDefinition.FlavorText;
		}
	}

	/// <summary>
	/// Gives the forced move's target only when a forced move exists, it is a card play, and it
	/// names this card; in every other case it gives null.
	/// </summary>
	private IntVector2 ForcedPlayLocation
	{
		get
		{
			if (!HasForcedLocation)
			{
				return null;
			}

			if (Main.BattleManager.Battle.ForcedMove.MoveType != ForcedMoveType.CardPlay)
			{
				return null;
			}

			if (Main.BattleManager.Battle.ForcedMove.Card != this)
			{
				return null;
			}

			return Main.BattleManager.Battle.ForcedMove.Target;
		}
	}

	private bool HasForcedLocation
	{
		get
		{
			return Main.BattleManager != null
				&& Main.BattleManager.IsInBattle
				&& Main.BattleManager.Battle.ForcedMove != null;
		}
	}

	public bool HasValidCardPlayLocations
	{
		get
		{
			// While any forced move is pending the stored list is ignored, so a forced move of
			// another type, or for another card, leaves this card with no valid location.
			if (HasForcedLocation)
			{
				return ForcedPlayLocation != (IntVector2)null;
			}

			return m_valid_card_play_locations.Count > 0;
		}
	}

	public bool IsMaxLevel
	{
		get
		{
			return Level == CardDefinition.MaxLevel;
		}
	}

	public int ManaCost
	{
		get
		{
			return CardDefinition.ManaCost;
		}
	}

	public int MaxLevel
	{
		get
		{
			return CardDefinition.MaxLevel;
		}
	}

	public IEnumerable<IntVector2> ValidCardPlayLocations
	{
		get
		{
			// This is an iterator, so the forced-move check runs when enumeration starts, not when
			// the property is read.
			if (HasForcedLocation)
			{
				IntVector2 forced_play_location = ForcedPlayLocation;

				if (forced_play_location != (IntVector2)null)
				{
					yield return ForcedPlayLocation;
				}

				yield break;
			}

			for (int i = 0; i < m_valid_card_play_locations.Count; i++)
			{
				yield return m_valid_card_play_locations[i];
			}
		}
	}

	public CardRarity Rarity
	{
		get
		{
			return CardDefinition.Rarity;
		}
	}

	public bool ShowInInventory
	{
		get
		{
			return CardDefinition.ShowInInventory;
		}
	}

	public override bool Equals(object obj)
	{
		CardReferenceBase card_to_compare = obj as CardReferenceBase;

		if (card_to_compare == (CardReferenceBase)null)
		{
			return false;
		}

		// Uses the overloaded ==, so two distinct objects with the same BaseID and Level are
		// equal.
		return this == card_to_compare;
	}

	public override int GetHashCode()
	{
		// Joins BaseID and level, so BaseID X at level 3 hashes the string X3; this keeps equal
		// cards on equal hashes.
		return (BaseID + Level.ToString()).GetHashCode();
	}

	public override string ToString()
	{
		// For example, BaseID X at level 3 prints X_L3.
		return string.Format("{0}_L{1}", BaseID, Level);
	}

	public void apply_data(IDictionary data)
	{
		// Clearing comes first, so a null dictionary leaves the card with no stored play
		// locations.
		m_valid_card_play_locations.Clear();

		if (data == null)
		{
			return;
		}

		IList valid_deploy_positions = (data[KEY_VALID_DEPLOY_POSITIONS] as IList);

		if (valid_deploy_positions != null && valid_deploy_positions.Count > 0)
		{
			m_valid_card_play_locations.AddRange(IntVector2.create_list(valid_deploy_positions));
		}

		// Target positions are appended after deploy positions in the same list, so either key
		// alone, or both together, can fill it.
		valid_deploy_positions = (data[KEY_VALID_TARGET_POSITIONS] as IList);

		if (valid_deploy_positions != null && valid_deploy_positions.Count > 0)
		{
			m_valid_card_play_locations.AddRange(IntVector2.create_list(valid_deploy_positions));
		}
	}

	private string build_description(string source)
	{
		if (string.IsNullOrEmpty(source))
		{
			return source;
		}

		StringBuilder description = new StringBuilder(source);

		// Substitute in display values
		foreach (KeyValuePair<string, string> pair in DisplayValuesTable)
		{
			// Each key is replaced at every place it occurs, in the table's enumeration order.
			description.Replace(pair.Key, pair.Value);
		}

		return description.ToString();
	}

	protected virtual DisplayTableType build_display_value_table()
	{
		// The base table is empty; each override calls this first and then adds its own entries.
		DisplayTableType display_values_table = new DisplayTableType();

		return display_values_table;
	}

	public bool is_valid_target(IntVector2 board_position)
	{
		// Linq Contains checks the same forced-or-stored set that ValidCardPlayLocations yields.
		return ValidCardPlayLocations.Contains(board_position);
	}

	public static bool operator ==(CardReferenceBase a, CardReferenceBase b)
	{
		// The same reference, including two nulls, is equal, and exactly one null is not; the
		// object casts keep the null checks from calling this operator again.
		if (object.ReferenceEquals(a, b))
		{
			return true;
		}

		if ((object)a == null || (object)b == null)
		{
			return false;
		}

		return string.Equals(a.BaseID, b.BaseID)
			&& a.Level == b.Level;
	}

	public static bool operator !=(CardReferenceBase a, CardReferenceBase b)
	{
		return !(a == b);
	}
}
