/// <summary>
/// Attack action that hands visual spawning to the card play action that created it and notifies
/// that action once base completion has run.
/// </summary>
public class UnitActionTowerAbility : UnitActionAttack
{
  private CardActionPlay m_play_action;

  public UnitActionTowerAbility(CardActionPlay play_action, UnitBase unit, IntVector2 target) : base(unit, target, false)
  {
    m_play_action = play_action;
  }

  public void spawn_visuals()
  {
    m_play_action.spawn_visuals();
  }

  protected override void on_complete()
  {
    base.on_complete();

    m_play_action.on_tower_ability_action_complete();
  }
}
