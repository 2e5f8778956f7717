using UnityEngine;

/// <summary>
/// バトル勝敗
/// </summary>
public enum BattleResult {
	/// <summary>
	/// The default value 0 is Lose, not Invalid; Invalid must be assigned explicitly.
	/// </summary>
	Invalid = -1,

	Lose = 0,		//敗北
	Win,			//勝利
	Tie,			//引き分け
};
