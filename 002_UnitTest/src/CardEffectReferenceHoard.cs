public class CardEffectReferenceHoard : CardEffectReferenceBase
{
  private CardEffectHoard m_effect_hoard;


  public CardEffectReferenceHoard(int level, CardEffectBase effect) : base(level) {}


  public CardEffectHoard EffectHoard
  {
    get
    {
      return 
        m_effect_hoard == null ?
        m_effect_hoard = CardEffectBase as CardEffectHoard : 
        m_effect_hoard;
    }
  }


  public override System.Collections.Generic.Dictionary<string, string> get_display_values_table()
  {
    System.Collections.Generic.Dictionary<string, string> dictionary = base.get_display_values_table();

    return dictionary;
  }
}
