using UnityEngine;

/// <summary>
/// バトルの状態
/// </summary>
public enum BattleState
{
	/// <summary>
	/// Default 0 is Connecting; later states take 1 to 9 in declared order.
	/// </summary>
	Invalid = -1,

	Connecting = 0,      // コネクト中
	Connected,      // コネクト済み

	Initialized,	// 初期化済み

	TurnIdle,		// ターン中、「行動を選択してない」状態 
	TurnBusy,		// ターン中、「行動中」の状態 

	TurnEnding,		// ターン終了中
	TurnOver,		// ターン終了

	BattleEnding,	// バトル終了中
	BattleOver,		// バトル終了後

	Quitting,		// 退去中

	// Other names of the states above: None to BattleEnded as the game uses them, the rest as the
	// in-game unit tests do.
	None = Invalid,
	Playing = Initialized,			// before the first turn (mulligan)
	Resolving = BattleEnding,
	BattleEnded = BattleEnding,
	Offline = Invalid,
	Initializing = Connected,
	Ready = Initialized,
	TurnActive = TurnIdle,
	ExecutingLocalActions = TurnBusy,
	WaitingForOpponent = TurnOver,
	Quit = Quitting,
};
