/*
 * Shows a unit card's attack range, damage, HP and move range in labels whenever a card reference
 * is assigned.
 */
using UnityEngine;

public class WidgetCardUnit : WidgetCardExternalBase
{
	/***********\
	|* Inspector *|
	\***********/
	#region Inspector

	[SerializeField] UILabel m_label_attack_range;
	[SerializeField] UILabel m_label_damage;
	[SerializeField] UILabel m_label_hp;
	[SerializeField] UILabel m_label_move_range;	

	#endregion

	/**************\
	|* Properties *|
	\**************/
	#region Properties

	public CardReferenceUnit CardReferenceUnit
	{
		get; 
		private set;
	}	

	#endregion

	/*****************\
	|* Protected Methods *|
	\*****************/
	#region Protected Methods

	protected override void set_card_reference(CardReferenceBase card_reference)
	{
		base.set_card_reference(card_reference);
		// A reference that is not a unit card hides the widget and leaves the labels unchanged.
		CardReferenceUnit = CardReference as CardReferenceUnit;
		if (CardReferenceUnit== null)
		{
			NGUITools.SetActive(this, false);
			return;
		}
		m_label_attack_range.text = CardReferenceUnit.AttackRange.ToString();
		// The damage label shows AttackDamageAll.
		m_label_damage.text = CardReferenceUnit.AttackDamageAll.ToString();
		m_label_hp.text = CardReferenceUnit.HP.ToString();
		m_label_move_range.text = CardReferenceUnit.MoveRange.ToString();
	}

	#endregion
}
