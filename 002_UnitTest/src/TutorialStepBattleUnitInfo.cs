/// <summary>
/// Battle tutorial step that explains a unit's info; card overlays leave out their tooltips while
/// it shows.
/// </summary>
public class TutorialStepBattleUnitInfo : TutorialStepBattleBase
{
}
