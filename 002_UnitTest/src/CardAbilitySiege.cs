/*
 * Siege ability carrying only the fields parsed by CardAbilityBase.
 */
using System.Collections;

public class CardAbilitySiege : CardAbilityBase
{
	public CardAbilitySiege(IDictionary data) : base(data) {}
}
