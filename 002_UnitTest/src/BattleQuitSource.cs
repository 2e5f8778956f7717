using UnityEngine;

/// <summary>
/// バトル離脱要因
/// </summary>
public enum BattleQuitSource
{
    // バトルが中断された
    BattleAborted,
    // バトルが終了した
    BattleEnded,
    // エラーが発生
    BattleError,
    // デバッグで切断
    DebugDisconnect,
    // 対戦相手が途中でキャンセルした
    OpponentCancelled,
    // サーバー側でキャンセルされた
    ServerCancelled,
    // チュートリアルスキップ
    TutorialSkip,

    // Names the in-game unit tests use for the sources above
    CancelledSelf = ServerCancelled,
    FailureConnection = BattleError,
}
