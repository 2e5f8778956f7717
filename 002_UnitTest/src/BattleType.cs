using UnityEngine;

/// <summary>
/// バトルの種類
/// </summary>
public enum BattleType
{
    /// <summary>
    /// Values are explicit, so reordering members keeps their numbers; default 0 is Ranked.
    /// </summary>
    Invalid = -1,

    Ranked = 0,     // ランクマッチ
    Clan = 1,       // クランマッチ
    Friendly = 2,	// フレンド対戦
    Training = 3,	// トレーニング
    TrainingTutorial = 4,	// トレーニング（チュートリアル）
    Tutorial = 5,	// チュートリアルバトル

    // Other names: a matchmade battle is ranked, as is the unit tests' offline battle.
    Matchmaking = Ranked,
    Offline_Generic = Ranked,
}
