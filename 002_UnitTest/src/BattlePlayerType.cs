using UnityEngine;

/// <summary>
/// 対戦者の種類
/// </summary>
public enum BattlePlayerType {
    /// <summary>
    /// Invalid is -1, so the default value 0 is Local, not Invalid.
    /// </summary>
    Invalid = -1,
	Local = 0,			//自分
	Enemy,				//相手

	Current = Local,	// the player this client plays
	Human = Local,		// the player, not the AI
};
