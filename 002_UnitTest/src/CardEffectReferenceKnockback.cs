public class CardEffectReferenceKnockback : CardEffectReferenceBase
{
  private CardEffectKnockback m_effect_knockback;


  public CardEffectReferenceKnockback(int level, CardEffectBase effect) : base(level) {}


  public CardEffectKnockback EffectKnockback
  {
    get
    {
      return 
        m_effect_knockback == null ?
        m_effect_knockback = CardEffectBase as CardEffectKnockback : 
        m_effect_knockback;
    }
  }


  public override System.Collections.Generic.Dictionary<string, string> get_display_values_table()
  {
    System.Collections.Generic.Dictionary<string, string> dictionary = base.get_display_values_table();

    return dictionary;
  }
}
