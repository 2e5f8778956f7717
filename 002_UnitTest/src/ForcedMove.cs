/// <summary>
/// The one move a battle tutorial script allows next: its type, and the card, unit and target
/// board position it must use where the type needs them.
/// </summary>
public class ForcedMove
{
    public CardReferenceBase Card { get; set; }

    public ForcedMoveType MoveType { get; set; }

    public IntVector2 Target { get; set; }

    public UnitBase Unit { get; set; }

    public ForcedMove()
    {
        reset();
    }

    /// <summary>
    /// Back to no move: Invalid, with no card, unit or target.
    /// </summary>
    public void reset()
    {
        MoveType = ForcedMoveType.Invalid;
        Card = null;
        Target = null;
        Unit = null;
    }
}
