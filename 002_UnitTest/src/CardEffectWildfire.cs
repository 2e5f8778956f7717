/*
 * A wildfire card effect whose data is read only by the base constructor.
 */
using System.Collections;
using System.Collections.Generic;


public class CardEffectWildfire : CardEffectBase 
{
  public CardEffectWildfire(IDictionary data) : base(data)
  {
    
  }
}
