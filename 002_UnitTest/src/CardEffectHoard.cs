/*
 * Effect with no data of its own; create sets its EffectType.
 */
using System.Collections;

public class CardEffectHoard : CardEffectBase
{
	public CardEffectHoard(IDictionary data) : base(data)
	{
	}
}
