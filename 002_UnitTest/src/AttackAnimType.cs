/*
 * Names the kinds of attack animation, numbered from zero starting at Normal.
 */
using UnityEngine;

/// <summary>
/// 攻撃アニメの種類
/// </summary>
public enum AttackAnimType
{
    Normal = 0,
    Critical,
    Enraged,
    Pierce,
    Shockwave,
    Siege,
}
