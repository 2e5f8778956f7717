using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Battle event for playing a card. It resolves target tiles, optionally runs the tower's ability
/// first, and then spawns card visuals once.
/// </summary>
public class CardActionPlay : BattleEventBase
{
	public const string NAME = "card_play";

	const string KEY_CARD_ID = "card_id";
	const string KEY_CARD_LEVEL = "card_level";
	const string KEY_POSITIONS = "positions";
	const string SPAWN_VISUALS_COROUTINE = "spawn_visuals_coroutine";

	/// <summary>
	/// Our lifety state. We either do not have targets determined, and we won't
	/// until resolve() is called, or our targets have been determined.
	/// </summary>
	List<IntVector2> m_targets;

	public static event System.Action<CardActionPlay> on_card_action_complete_event;
	public static event System.Action<CardActionPlay> on_card_action_resolve_event;
	public static event System.Action<CardActionPlay> on_card_play_begin_event;
	
	/// <summary>
	/// Used for unit testing! Allow us to inject
	/// a different visual manager!
	/// </summary>
	public static ICardVisualManager CardVisualManager { get; set; }

	public CardReferenceBase CardReference { get; private set; }
	
	public DamageStats DamageStats { get; private set; }
	
	public bool HasSpawnedVisuals { get; private set; }
	
	public List<WorldObjectProjectile> LaunchedProjectiles { get; set; }

	public BattlePlayerType OwnerType { get; private set; }	
	
	/// <summary>
	/// Optional. Used only for tower cards!
	/// </summary>
	public UnitActionTowerAbility TowerAbilityAction { get; private set; }

	public override bool IsValid { get { return CardReference != null; } }

	/// <summary>
	/// Built from a serialized event. Any missing or invalid field returns early, leaving
	/// CardReference null so IsValid is false.
	/// </summary>
	public CardActionPlay( Battle battle, IDictionary event_dict ) : base( battle, event_dict )
	{
		var data = get_data_dictionary( event_dict );
		if ( data == null )
			return;

		if ( !data.contains_all_keys( KEY_CARD_ID, KEY_CARD_LEVEL, KEY_POSITIONS ) )
			return;

		string card_id = data[ KEY_CARD_ID ] as string;
		if ( string.IsNullOrEmpty( card_id ) )
			return;

		int card_level = System.Convert.ToInt32( data[ KEY_CARD_LEVEL ] );
		var card = battle.CardManager.get_card_reference( card_id, card_level );
		if ( card == null )
			return;

		// Only the first position becomes this event's Position; the rest are dropped here.
		var positions = IntVector2.create_list( data[ KEY_POSITIONS ] );
		if ( positions == null )
			return;

		Position = positions.first();
		CardReference = card;
		// The owner is whoever is active when the event is parsed.
		OwnerType = battle.PlayerActive.BattlePlayerType;
		setup_tower_ability_action( battle );
	}

	/// <summary>
	/// Direct construction. A null card or an Invalid owner leaves the action invalid.
	/// </summary>
	public CardActionPlay( Battle battle, CardReferenceBase card, IntVector2 target, BattlePlayerType owner_type ) : base( NAME )
	{
        if (card == null)
            return;
		if (owner_type == BattlePlayerType.Invalid)
			return;

		CardReference = card;
		OwnerType = owner_type;
		Position = target;
		setup_tower_ability_action( battle );
	}

	public override IEnumerable<IntVector2> get_effected_tiles()
	{
		// With no sub events the play affects only its own position.
		if ( PendingEvents.Count == 0 )
		{
			yield return Position;
		}
		for ( int i = 0; i < PendingEvents.Count; ++i )
		{
			if ( PendingEvents[ i ].Position != null )
			{
				yield return PendingEvents[ i ].Position;
			}
		}
	}

	public override void get_target_tiles( ref List<IntVector2> targets )
	{
		base.get_target_tiles( ref targets );
		// Sometimes there aren't sub events that say what our targets are.
		// In cases like that, our targets are our main position, so ensure
		// to add them.
		if ( targets.Count == 0 )
		{
			targets.Add( Position );
		}
	}

	public override void on_queued( int sequence_id )
	{
		base.on_queued( sequence_id );
		DamageStats = new DamageStats();
		calculate_damage_stats( DamageStats, CardReference );

		if ( TowerAbilityAction != null )
		{
			TowerAbilityAction.on_queued( -1 );
		}
	}

	/// <summary>
	/// The flash goes at board_position unless a spell has a splash effect. In that case it flashes
	/// once at Position, and only when no targets were resolved.
	/// </summary>
	public override void trigger_sub_events( IntVector2 board_position, bool trigger_splash )
	{
		base.trigger_sub_events( board_position, trigger_splash );

		// Remember! This never gets called if sub events are empty!

		if ( board_position == null )
			return;

		var asset_info = CardReference.AssetInfo;
		if ( asset_info.TileFlashType == VisualEffectTileFlashType.Invalid )
			return;

		// Nasty special case. If we're a spell and we've got a leading splash
		// effect ability, don't show this done
		CardEffectReferenceSplash splash_effect = null;
		var as_spell = CardReference as CardReferenceSpell;
		if ( as_spell != null )
		{
			splash_effect = as_spell.Effects.FirstOrDefault( x => x is CardEffectReferenceSplash ) as CardEffectReferenceSplash;
		}

		if ( splash_effect == null )
		{
			MonoBehaviourSingleton<BoardManager>.Instance.flash_tiles( asset_info.TileFlashType, board_position, splash_effect, asset_info.TileFlashDelay );
		}
		else if ( m_targets.Count == 0 )
		{
			MonoBehaviourSingleton<BoardManager>.Instance.flash_tiles( asset_info.TileFlashType, Position, splash_effect, asset_info.TileFlashDelay );
		}
	}

	/// <summary>
	/// The tower ability calls back here. Visuals wait until all launched projectiles are gone.
	/// With no targets the action completes at once.
	/// </summary>
	public void on_tower_ability_action_complete()
	{
		// Prevent spawn if we're currently sending projectiles.
		if ( LaunchedProjectiles != null && LaunchedProjectiles.Count > 0 )
			return;

		if ( m_targets == null || m_targets.Count == 0 )
		{
			complete();
		}
		else
		{
			spawn_visuals();
		}
	}

	/// <summary>
	/// What happens when we're resolving?
	/// </summary>
	public void resolve()
	{
		// Targets must be fixed before the tower ability or the visuals use them.
		get_target_tiles( ref m_targets );
		if ( TowerAbilityAction != null )
		{
			TowerAbilityAction.begin();
		}
		else
		{
			spawn_visuals();
		}

		if ( on_card_action_resolve_event != null )
		{
			on_card_action_resolve_event( this );
		}
	}

	/// <summary>
	/// Idempotent: the tower path and direct resolve may both reach here, but visuals spawn only
	/// once.
	/// </summary>
	public void spawn_visuals()
	{
		if ( !HasSpawnedVisuals )
		{
			if ( CardVisualManager == null )
			{
				// Falls back to the scene singleton unless a test injected a manager.
				CardVisualManager = MonoBehaviourSingleton<CardVisualsManager>.Instance;
			}
			CardVisualManager.spawn_visuals( this, m_targets );
		}
		HasSpawnedVisuals = true;
	}

	protected override void on_begin()
	{
		if ( CardReference == null )
			return;

		if ( on_card_play_begin_event != null )
		{
			on_card_play_begin_event( this );
		}
	}

	protected override void on_complete()
	{
		if ( on_card_action_complete_event != null )
		{
			on_card_action_complete_event( this );
		}
	}

	void setup_tower_ability_action( Battle battle )
	{
		// Only tower cards whose owner has a tower on the board get a tower ability step.
		if ( CardReference.CardType != CardType.Tower )
			return;
		var unit = battle.UnitManager.get_tower( OwnerType );
		if ( unit == null )
			return;
		TowerAbilityAction = new UnitActionTowerAbility( this, unit, Position );
	}
}
