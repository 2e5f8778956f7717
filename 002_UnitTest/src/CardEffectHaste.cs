/*
 * Effect with no data of its own; create sets its EffectType.
 */
using System.Collections;

public class CardEffectHaste : CardEffectBase
{
	public CardEffectHaste(IDictionary data) : base(data)
	{
	}
}
