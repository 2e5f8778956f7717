using UnityEngine;

/// <summary>
/// ボードタイルのハイライト状態
/// </summary>
public enum BoardTileHighlightState {
	/// <summary>
	/// None is 0 and the default; MoveAttack is 3 and Buff is 4.
	/// </summary>
	None = 0,		//ハイライトしない
	
	Local,			//自分の支配範囲用
	Enemy,			//相手の支配範囲用

	MoveAttack,		//移動&攻撃 
	Buff,			//強化
};
