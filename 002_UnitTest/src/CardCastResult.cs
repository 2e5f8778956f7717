/// <summary>
/// Names the BattlePlayer.can_cast_card results that the hand checks against.
/// </summary>
public static class CardCastResult
{
    public const PlayerActionError CanPlay = PlayerActionError.None;
}
