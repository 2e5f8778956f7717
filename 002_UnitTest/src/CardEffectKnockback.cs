/*
 * Effect with no data of its own; create sets its EffectType.
 */
using System.Collections;

public class CardEffectKnockback : CardEffectBase
{
	public CardEffectKnockback(IDictionary data) : base(data)
	{
	}
}
