/*
 * Plays the visuals of a card play and decides when that play is completed. A card with no
 * projectile and no effect is completed at once. Otherwise a coroutine launches projectiles,
 * spawns the play and target effects, paces the targets and waits out the effects' lifespans.
 * Without projectiles, the coroutine completes the play at its end. With projectiles, the
 * target-reached handler completes it when the last projectile arrives. The immediate path and the
 * handler also wait for any tower ability action to finish.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardVisualsManager : MonoBehaviourSingleton<CardVisualsManager>, ICardVisualManager
{
	public void spawn_visuals(CardActionPlay play_action, List<IntVector2> targets)
	{
		UnitActionTowerAbility tower_ability = play_action.TowerAbilityAction;
		CardAssetInfo asset_info = play_action.CardReference.AssetInfo;

		if (!asset_info.HasProjectile && !asset_info.HasVisualEffect)
		{
			// A tower ability that is still running leaves the play open; this path returns
			// without completing it.
			if (tower_ability == null || tower_ability.State == BattleActionState.Complete)
			{
				play_action.complete();
			}

			return;
		}

		StartCoroutine(spawn_visuals_coroutine(play_action, targets));
	}

	private void launch_projectile(CardActionPlay play_action, IntVector2 target)
	{
		WorldObjectProjectile projectile = null;

		if (play_action.CardReference.CardType == CardType.Tower)
		{
			projectile = launch_projectile_tower(play_action, target);
		}
		else
		{
			projectile = launch_projectile_spell(play_action, target);
		}

		if (projectile != null)
		{
			// Listed so the target-reached handler can tell when the last projectile has arrived;
			// a failed spawn is not listed.
			play_action.LaunchedProjectiles.Add(projectile);
		}
	}

	private WorldObjectProjectileSpell launch_projectile_spell(CardActionPlay play_action, IntVector2 target)
	{
		WorldObjectProjectileSpell projectile = MonoBehaviourSingleton<WorldObjectManager>.Instance.spawn_projectile<WorldObjectProjectileSpell>(play_action.CardReference.AssetInfo.Projectile);

		if (projectile == null)
		{
			return null;
		}

		projectile.launch(play_action.OwnerType, target, play_action);

		return projectile;
	}

	private WorldObjectProjectileUnit launch_projectile_tower(CardActionPlay play_action, IntVector2 target)
	{
		WorldObjectUnit tower = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_tower(play_action.OwnerType);

		if (tower == null)
		{
			return null;
		}

		WorldObjectProjectileUnit projectile = MonoBehaviourSingleton<WorldObjectManager>.Instance.spawn_projectile<WorldObjectProjectileUnit>(play_action.CardReference.AssetInfo.Projectile);

		if (projectile == null)
		{
			return null;
		}

		projectile.launch(tower, target, play_action);

		return projectile;
	}

	private float spawn_visual_effect(CardActionPlay play_action, ResourceID effect_id, IntVector2 board_position)
	{
		return spawn_visual_effect(play_action.OwnerType, effect_id, board_position);
	}

	public float spawn_visual_effect(BattlePlayerType owner_type, ResourceID effect_id, IntVector2 board_position)
	{
		Vector3 world_position = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(board_position, 0f);
		VisualEffectBase visual_effect = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(effect_id, world_position, 0f);

		if (visual_effect == null)
		{
			return 0f;
		}

		visual_effect.LocalScale = owner_type == BattlePlayerType.Enemy ? new Vector3(-1, 1, 1) : new Vector3(1, 1, 1);

		if (visual_effect.DarkenScreen)
		{
			MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen_at_board_position(visual_effect.LifeSpan, board_position);
		}

		// The lifespan is returned so the coroutine can wait for the effect to end; a failed spawn
		// counts as 0 seconds.
		return visual_effect.LifeSpan;
	}

	private void trigger_sub_events(CardActionPlay play_action, IntVector2 target, bool trigger_splash)
	{
		CardAssetInfo asset_info = play_action.CardReference.AssetInfo;

		// If there's a delay, wait till the delay is over to trigger the sub-events, otherwise trigger them immediately
		if (asset_info.TargetDelay > 0f)
		{
			GameHelper.wait_to_call(this, () =>
			{
				play_action.trigger_sub_events(target, trigger_splash);
			}, asset_info.TargetDelay, false);
		}
		else
		{
			play_action.trigger_sub_events(target, trigger_splash);
		}
	}

	private System.Collections.IEnumerator spawn_visuals_coroutine(CardActionPlay play_action, List<IntVector2> targets)
	{
		float remaining_time = 0f;
		CardAssetInfo asset_info = play_action.CardReference.AssetInfo;
		bool projectile_per_target = asset_info.ProjectilePerTarget;
		List<WorldObjectProjectile> projectiles = null;

		if (asset_info.HasProjectile)
		{
			projectiles = new List<WorldObjectProjectile>();
			// The list is shared with the play action before any launch, so the handler sees every
			// projectile added to it.
			play_action.LaunchedProjectiles = projectiles;

			if (!projectile_per_target)
			{
				launch_projectile(play_action, play_action.Position);
			}
		}

		if (asset_info.HasPlayEffect)
		{
			remaining_time += spawn_visual_effect(play_action, asset_info.PlayEffect, play_action.Position);
		}

		if (asset_info.SerialType == SerialType.Wildfire)
		{
			// Wildfire replaces the caller's targets with seven cells in the play row: columns 6
			// down to 0 for a non-enemy owner, 0 up to 6 for the enemy, each passed through the
			// board's inversion conversion.
			int row = play_action.Position.Row;

			targets.Clear();

			int start = play_action.OwnerType != BattlePlayerType.Enemy ? 6 : 0;
			int end = play_action.OwnerType != BattlePlayerType.Enemy ? -1 : 7;
			int direction = end > start ? 1 : -1;

			for (int i = start; i != end; i += direction)
			{
				targets.Add(new IntVector2(MonoBehaviourSingleton<BoardManager>.Instance.convert_board_index_for_inversion(i), row));
			}
		}

		float serial_delay = 0f;
		WaitForSeconds wait = null;

		if (targets.Count > 1 && asset_info.SerialDelay > 0f)
		{
			switch (asset_info.SerialType)
			{
				case SerialType.Delay:
				case SerialType.Wildfire:
				{
					serial_delay = asset_info.SerialDelay;
					break;
				}
				case SerialType.Duration:
				{
					// Duration spreads the whole delay across the targets, so 1 second over 4
					// targets waits 0.25 seconds between them; Delay and Wildfire wait the full
					// value at each step.
					serial_delay = asset_info.SerialDelay / targets.Count;
					break;
				}
			}

			if (serial_delay > 0f)
			{
				wait = new WaitForSeconds(serial_delay);
			}
		}

		bool trigger_splash = asset_info.SerialType != SerialType.Wildfire;

		while (targets.Count > 0)
		{
			IntVector2 target = targets.pop();

			if (asset_info.HasTargetEffect)
			{
				remaining_time += spawn_visual_effect(play_action, asset_info.TargetEffect, target);
			}

			// With one shared projectile, the loop only spawns target effects; sub-events come
			// from that projectile's arrival.
			if (!asset_info.HasProjectile)
			{
				trigger_sub_events(play_action, target, trigger_splash);
			}
			else if (projectile_per_target)
			{
				launch_projectile(play_action, target);
			}

			// No wait follows the last target, and waited time is taken off the pending effect
			// time, floored at zero.
			if (targets.Count > 0 && wait != null)
			{
				yield return wait;

				remaining_time -= serial_delay;
				remaining_time = Mathf.Max(remaining_time, 0f);
			}
		}

		if (remaining_time > 0f)
		{
			// For example, a 2-second play effect and three targets 0.5 seconds apart, with no
			// target effects, leave 1 second to wait here.
			yield return new WaitForSeconds(remaining_time);
		}

		if (play_action.State == BattleActionState.Active)
		{
			// If there are no projectiles, we didn't automatically complete the card play because of the length of the visual effect
			if (projectiles == null || projectiles.Count == 0)
			{
				play_action.complete();
			}
		}
	}

	private void on_projectile_target_reached_listener(WorldObjectProjectile projectile)
	{
		CardActionPlay play_action = projectile.BattleEvent as CardActionPlay;

		if (play_action == null)
		{
			return;
		}

		// Skips projectiles this play did not list or has already handled, so sub-events fire once
		// per projectile.
		if (!play_action.LaunchedProjectiles.Remove(projectile))
		{
			return;
		}

		trigger_sub_events(play_action, projectile.Target, true);

		if (play_action.LaunchedProjectiles.Count == 0)
		{
			if (play_action.TowerAbilityAction == null || play_action.TowerAbilityAction.State == BattleActionState.Complete)
			{
				play_action.complete();
			}
		}
	}

	// Monobehaviour

	void Awake()
	{
		MonoBehaviourSingleton<CardVisualsManager>.Instance = this;
		// The event is static and fires for every projectile, which is why the handler filters by
		// the projectile's battle event.
		WorldObjectProjectile.on_projectile_target_reached_event += on_projectile_target_reached_listener;
	}
}
