using UnityEngine;

/// <summary>
/// アリーナの種類
/// </summary>
public enum ArenaType
{
    /// <summary>
    /// Invalid is 0, so an unset ArenaType reads as Invalid; real arenas start at 1.
    /// </summary>
    Invalid = 0,
    ArenaBackyardCottage = 1,       //裏庭の小さな家
    ArenaGraveyard = 2,             //墓地
    ArenaTundra = 3,                //凍った原野
    ArenaMungoRunes = 4,
    ArenaGoblinCity = 5,            //ゴブリンの街
    ArenaBoneWastes = 6,            //骨の荒野
    ArenaSwamp = 7,                 //沼地
    ArenaDesert = 8,                //砂漠
    ArenaLavaMountain = 9,          //溶岩山
    ArenaMarket = 10,                //市場
    ArenaRoyalGardens = 11,         //ロイヤルガーデン
    ArenaRoyalColiseum = 12,        //ロイヤルコロシアム

}
