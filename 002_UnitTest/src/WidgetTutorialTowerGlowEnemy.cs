/// <summary>
/// Empty subclass; everything it does is inherited from ResourceBase.
/// </summary>
public class WidgetTutorialTowerGlowEnemy : ResourceBase
{
    
}
