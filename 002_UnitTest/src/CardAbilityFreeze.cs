/*
 * Freeze ability with no data beyond the phase set by the base.
 */
using System.Collections;
using System.Collections.Generic;

public class CardAbilityFreeze : CardAbilityBase
{
	public CardAbilityFreeze(IDictionary data) : base(data)
	{
	}
} // CardAbilityFreeze
