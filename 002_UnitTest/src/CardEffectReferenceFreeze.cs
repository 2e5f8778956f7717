/// <summary>
/// Gives level-bound access to a freeze card effect; its display table is the base table with
/// nothing added.
/// </summary>
public class CardEffectReferenceFreeze : CardEffectReferenceBase
{
  private CardEffectFreeze m_effect_freeze;


  public CardEffectReferenceFreeze(int level, CardEffectBase effect) : base(level) {}


  public CardEffectFreeze EffectFreeze
  {
    get
    {
      // Caches the cast on first read. If the cast gives null, the field stays null and the cast
      // runs again on the next read.
      return 
        m_effect_freeze == null ?
        m_effect_freeze = CardEffectBase as CardEffectFreeze : 
        m_effect_freeze;
    }
  }


  public override System.Collections.Generic.Dictionary<string, string> get_display_values_table()
  {
    System.Collections.Generic.Dictionary<string, string> dictionary = base.get_display_values_table();

    return dictionary;
  }
}
