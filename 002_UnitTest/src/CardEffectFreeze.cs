/*
 * Effect with no data of its own; create sets its EffectType.
 */
using System.Collections;

public class CardEffectFreeze : CardEffectBase
{
	public CardEffectFreeze(IDictionary data) : base(data)
	{
	}
}
