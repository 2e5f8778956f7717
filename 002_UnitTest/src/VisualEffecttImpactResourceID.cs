using System;
using UnityEngine;

/// <summary>
/// Impact effect of a unit for one kind of hit, with a resource for each side.
/// </summary>
[Serializable]
public class VisualEffecttImpactResourceID : BattlePlayerResourceID {

	[SerializeField]
	private VisualEffectImpactType m_impact_type;

	public VisualEffectImpactType ImpactType {
		get {
			return m_impact_type;
		}
	}
}
