using UnityEngine;

/// <summary>
/// アクションの進行状態
/// </summary>
public enum BattleActionState {
	/// <summary>
	/// None is 0, so an unset action state reads as None.
	/// </summary>
	None = 0,		//設定されていない
	Queued,			//キューに投入中
	Active,			//実行中
	Complete,		//完了

	Ready = None,	// not queued yet
}
