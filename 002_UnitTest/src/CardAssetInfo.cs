/*
 * Unity asset, creatable from the editor's Create menu, that holds a card's visual configuration.
 * This covers the portrait material, projectile, play and target effects, serial and target
 * timings, and tile-flash settings. The Has* properties turn null or invalid ResourceIDs into
 * simple yes/no checks.
 */
using UnityEngine;

[CreateAssetMenu( menuName = "Card", fileName = "New Card" )]
public class CardAssetInfo : ScriptableObject
{
	/// <summary>
	/// {0} takes a card name, so Foo gives Assets/Art/Materials/Cards/Foo.mat.
	/// </summary>
	public const string EDITOR_MATERIAL_PATH_FORMAT = "Assets/Art/Materials/Cards/{0}.mat";
	public const string PROJECILE_PREFIX = "WorldObjects/Projectiles/Projectile";

	[SerializeField]
	Material m_portrait;	
	
	[SerializeField]
	ResourceID m_projectile;

	[SerializeField]
	bool m_projectile_per_target;

	[SerializeField]
	ResourceID m_play_effect;

	[SerializeField]
	float m_serial_delay;

	[SerializeField]
	SerialType m_serial_type;

	[SerializeField]
	float m_target_delay;

	[SerializeField]
	ResourceID m_target_effect;

	[SerializeField]
	float m_tile_flash_delay = 0.0f;

	/// <summary>
	/// Invalid by default, meaning no tile flash; HasVisualEffect treats any other value as a
	/// visual effect.
	/// </summary>
	[SerializeField]
	VisualEffectTileFlashType m_tile_flash_type = VisualEffectTileFlashType.Invalid;

	public bool HasProjectile { get { return m_projectile != null && m_projectile.IsValid; } }
	public bool HasPlayEffect { get { return m_play_effect != null && m_play_effect.IsValid; } }
	public bool HasTargetEffect { get { return m_target_effect != null && m_target_effect.IsValid; } }
	/// <summary>
	/// Projectiles do not count here; only a play effect, a target effect or a tile flash type
	/// other than Invalid does.
	/// </summary>
	public bool HasVisualEffect { get { return HasPlayEffect || HasTargetEffect || m_tile_flash_type != VisualEffectTileFlashType.Invalid; } }

	public Material Portrait {
		get { return m_portrait; }
		set { m_portrait = value; }
	}

	public ResourceID Projectile {
		get { return m_projectile; }
		set { m_projectile = value; }
	}

	public bool ProjectilePerTarget {
		get { return m_projectile_per_target; }
		set { m_projectile_per_target = value; }
	}

	public ResourceID PlayEffect {
		get { return m_play_effect; }
		set { m_play_effect = value; }
	}

	/// <summary>
	/// The timing and flash values have no setters, so they come only from serialized asset data.
	/// </summary>
	public float SerialDelay { get { return m_serial_delay; } }

	public SerialType SerialType { get { return m_serial_type; } }

	public float TargetDelay { get { return m_target_delay; } }

	public ResourceID TargetEffect {
		get { return m_target_effect; }
		set { m_target_effect = value; }
	}

	public float TileFlashDelay { get { return m_tile_flash_delay; } }

	public VisualEffectTileFlashType TileFlashType { get { return m_tile_flash_type; } }
}
