using UnityEngine;

/// <summary>
/// 勝敗統計タイプ列挙型
/// </summary>
public enum BattleStatType
{
    /// <summary>
    /// Order differs from BattleResult: Win is 2 here but 1 there, so casting between them
    /// mismatches.
    /// </summary>
    Loss = 0,
    Tie,
    Win
}
