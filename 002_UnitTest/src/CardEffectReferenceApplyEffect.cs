/// <summary>
/// Level-bound view of an apply-effect. EffectApplyEffect casts the inherited CardEffectBase and
/// caches a non-null result. It gives null until create has assigned that base, or when the base is
/// a different effect type.
/// </summary>
public class CardEffectReferenceApplyEffect : CardEffectReferenceBase
{
	//--------------------------------------------------------------------------------
	// field

	private CardEffectApplyEffect m_effect_apply_effect;

	//--------------------------------------------------------------------------------

	public CardEffectReferenceApplyEffect(int level, CardEffectBase effect) : base(level)
	{
	}

	//--------------------------------------------------------------------------------
	// property

	public CardEffectApplyEffect EffectApplyEffect
	{
		get
		{
			if (m_effect_apply_effect == null)
			{
				m_effect_apply_effect = CardEffectBase as CardEffectApplyEffect;
			}

			return m_effect_apply_effect;
		}
	}
}
