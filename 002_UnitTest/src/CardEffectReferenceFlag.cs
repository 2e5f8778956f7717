/*
 * Level-bound view of a flag effect. It adds no values of its own to the display table.
 */
using System.Collections.Generic;


public class CardEffectReferenceFlag : CardEffectReferenceBase
{
	//--------------------------------------------------------------------------------
	// field

	private CardEffectFlag m_effect_flag;

	//--------------------------------------------------------------------------------
	// コンストラクタ

	public CardEffectReferenceFlag(int level, CardEffectBase effect) : base(level)
	{
	}

	//--------------------------------------------------------------------------------
	// property

	public CardEffectFlag EffectFlag
	{
		// Casts CardEffectBase once and caches the result when it is non-null. The result stays
		// null until create assigns the base.
		get
		{
			if (m_effect_flag == null)
			{
				m_effect_flag = CardEffectBase as CardEffectFlag;
			}

			return m_effect_flag;
		}
	}

	//--------------------------------------------------------------------------------
	// other methods

	public override Dictionary<string, string> get_display_values_table()
	{
		// Adds nothing, so the returned table is the base's empty dictionary.
		var values = base.get_display_values_table();
		return values;
	}
}
