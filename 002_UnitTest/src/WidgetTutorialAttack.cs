/// <summary>
/// Declares no members; everything it does comes from ResourceBase.
/// </summary>
public class WidgetTutorialAttack : ResourceBase
{
    
}
