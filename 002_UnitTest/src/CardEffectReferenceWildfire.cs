/// <summary>
/// Gives level-bound access to a wildfire card effect; its display table is the base table with
/// nothing added.
/// </summary>
public class CardEffectReferenceWildfire : CardEffectReferenceBase
{
  private CardEffectWildfire m_effect_wildfire;


  public CardEffectReferenceWildfire(int level, CardEffectBase effect) : base(level) {}


  public CardEffectWildfire EffectWildfire
  {
    get
    {
      // Caches the cast on first read. If the cast gives null, the field stays null and the cast
      // runs again on the next read.
      return 
        m_effect_wildfire == null ?
        m_effect_wildfire = CardEffectBase as CardEffectWildfire : 
        m_effect_wildfire;
    }
  }


  public override System.Collections.Generic.Dictionary<string, string> get_display_values_table()
  {
    System.Collections.Generic.Dictionary<string, string> dictionary = base.get_display_values_table();

    return dictionary;
  }
}
