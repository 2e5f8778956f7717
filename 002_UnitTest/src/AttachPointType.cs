using UnityEngine;

/// <summary>
/// 着弾点。ユニットのAnimObject内に配置しておき紐付けて使う
/// </summary>
public enum AttachPointType {
    Invalid = -1,
	Head = 0,           //頭
    ProjectileSpawn,     //遠距離攻撃弾が発生する所
    Weapon = 2,         //武器の持ち手
    Impact = 3,         //主に攻撃弾が当たる所
    /// <summary>
    /// Implicit members follow the previous value: Hand_L is 4, Feet is 9, Option04 is 11.
    /// </summary>
    Hand_L,             //左手
    Hand_R,             //右手
    UnitBase,           //ユニットの基準位置
    Option01,
    Option02,
    Feet,               //足元
    Option03,
    Option04,
};
