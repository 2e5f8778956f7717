/// <summary>
/// Adds to the battle tutorial base a listener that calls show_tower_card at the start of every
/// battle round while listeners are attached.
/// </summary>
public abstract class TutorialBattlePuzzleBase : TutorialBattleBase
{	
	protected TutorialBattlePuzzleBase() {}

	protected override void add_listeners()
	{
		base.add_listeners();

		Battle.on_battle_round_begin_event += on_battle_round_begin_listener;
	}
	
	protected override void remove_listeners()
	{
		base.remove_listeners();

		Battle.on_battle_round_begin_event -= on_battle_round_begin_listener;
	}
	
	void on_battle_round_begin_listener(Battle battle)
	{
		show_tower_card();
	}
}
