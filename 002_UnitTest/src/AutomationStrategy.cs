using UnityEngine;

/// <summary>
/// 自動化戦略
/// </summary>
public enum AutomationStrategy {
	/// <summary>
	/// Random is the only strategy and also the default value 0.
	/// </summary>
	Random = 0,		//ランダム

	Default = Random,
};
