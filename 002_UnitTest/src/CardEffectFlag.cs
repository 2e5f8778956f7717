/*
 * Effect with no data of its own; create sets its EffectType.
 */
using System.Collections;

public class CardEffectFlag : CardEffectBase
{
	public CardEffectFlag(IDictionary data) : base(data)
	{
	}
}
