/// <summary>
/// Gives level-bound access to a haste card effect; its display table is the base table with
/// nothing added.
/// </summary>
public class CardEffectReferenceHaste : CardEffectReferenceBase
{
  private CardEffectHaste m_effect_haste;


  public CardEffectReferenceHaste(int level, CardEffectBase effect) : base(level) {}


  public CardEffectHaste EffectHaste
  {
    get
    {
      // Caches the cast on first read. If the cast gives null, the field stays null and the cast
      // runs again on the next read.
      return 
        m_effect_haste == null ?
        m_effect_haste = CardEffectBase as CardEffectHaste : 
        m_effect_haste;
    }
  }


  public override System.Collections.Generic.Dictionary<string, string> get_display_values_table()
  {
    System.Collections.Generic.Dictionary<string, string> dictionary = base.get_display_values_table();

    return dictionary;
  }
}
