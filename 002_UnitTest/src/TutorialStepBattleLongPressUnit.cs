/// <summary>
/// Battle tutorial step that asks for a long press on a unit; card overlays hide the unit info
/// while it shows, and its dismissal is tracked as a tutorial battle step.
/// </summary>
public class TutorialStepBattleLongPressUnit : TutorialStepBattleBase
{
}
