/*
 * Builds card definitions from data dictionaries or from serialized resources.
 * CardDefinitionExteneralBase.apply_data checks the required keys, parses the common card fields
 * and can load a CardAssetInfo with a fallback. CardDefinitionSpell and CardDefinitionTower each
 * call the parent's apply_data first and then parse their own keys, so a tower needs every spell
 * key too. Every apply_data returns false on failure, but fields assigned before the failure stay
 * set. CardDefinitionInternal instead loads its asset lazily from a serialized ResourceID.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public abstract class CardDefinitionBase
{
	public const string CARD_ASSETS_PATH = "Cards/";

	protected CardAssetInfo m_asset_info;

	public string BaseID { get; protected set; }
	public bool ShowInInventory { get; protected set; }

	public virtual CardAssetInfo AssetInfo {
		get { return m_asset_info; }
		protected set { m_asset_info = value; }
	}
}

public abstract class CardDefinitionExteneralBase : CardDefinitionBase
{
	public const string KEY_CARD_RESOURCE_NAME = "card_resource_name";
	public const string KEY_CARD_TYPE = "card_type";
	public const string KEY_DESCRIPTION = "description";
	public const string KEY_DESCRIPTION_PRIMARY = "description_primary";
	public const string KEY_DESCRIPTION_SECONDARY = "description_secondary";
	public const string KEY_FLAVOR_TEXT = "flavor_text";
	public const string KEY_DISPLAY_NAME = "name";
	public const string KEY_MANA_COST = "mana_cost";
	public const string KEY_MAX_CARD_LEVELS = "max_card_levels";
	public const string KEY_SHOW_IN_INVENTORY = "show_card";
	public const string KEY_RARITY = "rarity";
	public const string FALLBACK_CARD_RESOURCE_NAME = "CardUnitBeastDireWolf00";

	/// <summary>
	/// Rarity and description_secondary are not in this list; a bad rarity value is caught later,
	/// inside the try block.
	/// </summary>
	readonly static string[] REQUIRED_KEYS = new string[] {
		KEY_DISPLAY_NAME,
		KEY_FLAVOR_TEXT,
		KEY_MANA_COST,
		KEY_MAX_CARD_LEVELS,
		KEY_SHOW_IN_INVENTORY,
		KEY_DESCRIPTION_PRIMARY
	};

	public abstract CardType CardType { get; }

	public string DescriptionPrimary { get; protected set; }
	public string DescriptionSecondary { get; protected set; }
	public string DisplayName { get; protected set; }
	public string FlavorText { get; protected set; }
	public int ManaCost { get; private set; }
	public CardRarity Rarity { get; private set; }
	public int MaxLevel { get; private set; }
	
	public virtual bool apply_data( string base_id, IDictionary data, bool skip_resource_ids )
	{
		if ( data == null )
		{
			return false;
		}

		if ( !data.contains_all_keys( REQUIRED_KEYS ) )
		{
			return false;
		}

		// These fields are assigned before the BaseID check, so an empty id still leaves them set
		// even though false is returned.
		BaseID = base_id;
		DisplayName = data[ KEY_DISPLAY_NAME ] as string;
		DescriptionPrimary = data[ KEY_DESCRIPTION_PRIMARY ] as string;
		DescriptionSecondary = data[ KEY_DESCRIPTION_SECONDARY ] as string;
		FlavorText = data[ KEY_FLAVOR_TEXT ] as string;
		ShowInInventory = Convert.ToBoolean( data[ KEY_SHOW_IN_INVENTORY ] );

		if ( string.IsNullOrEmpty( BaseID ) )
			return false;

		// Any conversion, parse or indexing exception in this block turns into a false return.
		try
		{
            // Mana cost may be a list or a scalar. For a list only the first entry is used, so [3,
            // 4, 5] gives 3.
            IList list = data[KEY_MANA_COST] as IList;
            if (list != null)
            {
                ManaCost = list.to_array_int()[0];
            }
            else
            {
                ManaCost = Convert.ToInt32(data[KEY_MANA_COST]);
            }
			// A rarity value that is not a string becomes null, which makes Enum.Parse throw;
			// matching ignores case.
			Rarity = (CardRarity)Enum.Parse( typeof( CardRarity ), data[ KEY_RARITY ] as string, true );

			MaxLevel = Convert.ToInt32( data[ KEY_MAX_CARD_LEVELS ] );
		}
		catch ( Exception )
		{ // for any number checks
			// error if the stuff can't be converted.
			return false;
		}

		// With skip_resource_ids true, AssetInfo is left as it was.
		if ( !skip_resource_ids )
		{
			AssetInfo = get_prefab_references( data );
		}

		return true;
	}

	/// <summary>
	/// Returns null when card_resource_name is absent or empty. Otherwise it loads
	/// Cards/&lt;name&gt;, and if that load returns null it loads the FALLBACK_CARD_RESOURCE_NAME
	/// asset instead, which may itself be null.
	/// </summary>
	CardAssetInfo get_prefab_references( IDictionary data )
	{
		if ( !data.Contains( KEY_CARD_RESOURCE_NAME ) )
			return null;
		string asset_path = data[ KEY_CARD_RESOURCE_NAME ] as string;
		if ( string.IsNullOrEmpty( asset_path ) )
			return null;

		string resource_path = CARD_ASSETS_PATH + asset_path;
		var resource_id = ResourceRecords.Instance.get_resource_id( resource_path );
		var asset_info = ResourceManager.load<CardAssetInfo>( resource_id );
		if ( asset_info == null )
		{
			// Fallback!
			resource_path = CARD_ASSETS_PATH + FALLBACK_CARD_RESOURCE_NAME;
			resource_id = ResourceRecords.Instance.get_resource_id( resource_path );
			asset_info = ResourceManager.load<CardAssetInfo>( resource_id );
		}
		return asset_info;
	}
}

[Serializable]
public class CardDefinitionInternal : CardDefinitionBase
{
	[SerializeField]
	ResourceID m_resource_id_asset_info;

	public override CardAssetInfo AssetInfo {
		get
		{
			// Loaded on first access and cached; a null load result is retried on the next access.
			if ( m_asset_info == null )
			{
				m_asset_info = ResourceManager.load<CardAssetInfo>( m_resource_id_asset_info );
			}
			return m_asset_info;
		}
		protected set { m_asset_info = value; }
	}
}

public class CardDefinitionSpell : CardDefinitionExteneralBase
{
	public const string KEY_TARGET_TYPE = "target_type";
	public const string KEY_TARGET_COUNT = "target_count";
	public const string KEY_EFFECTS = "effects";

	/// <summary>
	/// This list is separate from the base class's list of the same name; both are checked, the
	/// base list first.
	/// </summary>
	readonly static string[] REQUIRED_KEYS = new string[] {
		KEY_TARGET_TYPE,
		KEY_TARGET_COUNT
	};

	public List<CardEffectBase> Effects { get; protected set; }

	public TargetType TargetType { get; private set; }
	public int[] TargetCount { get; private set; }

	public override CardType CardType { get { return global::CardType.Spell; } }
	
	public CardDefinitionSpell() 
	{
		Effects = new List<CardEffectBase>();
	}

	public override bool apply_data( string id, System.Collections.IDictionary data, bool skip_resource_ids )
	{
		if ( !base.apply_data( id, data, skip_resource_ids ) || !data.contains_all_keys( REQUIRED_KEYS ) )
		{
			return false;
		}

		try
		{
			TargetType = CardManager.get_target_type( data[ KEY_TARGET_TYPE ] as string );
			// A target_count of [1, 2, 3] keeps all three entries in order.
			TargetCount = ( data[ KEY_TARGET_COUNT ] as IList ).to_array_int();

			if ( data.Contains( KEY_EFFECTS ) )
			{
				var effects = data[ KEY_EFFECTS ] as IList;
				// If effects is present but not a list, the foreach throws and the catch returns
				// false. Entries for which CardEffectBase.create returns null are skipped.
				foreach ( var deet in effects )
				{
					var effect = CardEffectBase.create( deet as IDictionary );
					if ( effect == null )
					{ // Null effect IE unknown or invalid effect.
						continue;
					}
					Effects.Add( effect );
				}
			}
		}
		catch ( Exception )
		{
			// error if the stuff can't be converted.
			return false;
		}

		return true;
	}
}

public class CardDefinitionTower : CardDefinitionSpell
{
	public const string KEY_TARGET_RANGE = "target_range";
	public const string KEY_TOWER_HEALTH = "tower_health";
	public int[] TargetRange { get; private set; }
	public int[] TowerHealth { get; private set; }

	public override CardType CardType { get { return global::CardType.Tower; } }

	public CardDefinitionTower() : base()
	{
		Effects = new List<CardEffectBase>();
	}

	public override bool apply_data( string id, System.Collections.IDictionary data, bool skip_resource_ids )
	{
		// Runs the spell parse first, so a tower must also carry target_type and target_count
		// besides its own keys.
		if ( !base.apply_data( id, data, skip_resource_ids ) )
		{
			return false;
		}

		if ( !data.contains_all_keys( KEY_TARGET_RANGE, KEY_TOWER_HEALTH ) )
		{
			return false;
		}

		// These conversions sit outside any try block, so exceptions here reach the caller instead
		// of returning false.
		TargetRange = ( data[ KEY_TARGET_RANGE ] as IList ).to_array_int();
		TowerHealth = ( data[ KEY_TOWER_HEALTH ] as IList ).to_array_int();

		return true;
	}
}
