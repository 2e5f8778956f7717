/*
 * Pairs two serialized resource ids, one for the local side and one for the enemy, and picks
 * between them by player type.
 */
using System;
using System.Diagnostics;
using UnityEngine;

[Serializable]
public class BattlePlayerResourceID {
	
	[SerializeField]
	private ResourceID m_resource_id_local;
	
	[SerializeField]
	private ResourceID m_resource_id_enemy;
	
	public ResourceID get_resource_id(BattlePlayerType player_type) {
		// Only Enemy selects the enemy id; every other value falls back to the local one.
		return player_type == BattlePlayerType.Enemy ? m_resource_id_enemy : m_resource_id_local;
	}

	[Conditional("UNITY_EDITOR")]
	public void editor_validate<T>(string directory, string property_path, UnityEngine.Object context_object = null) where T : UnityEngine.Component{
	}
}
