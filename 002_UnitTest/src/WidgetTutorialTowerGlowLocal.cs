/// <summary>
/// Declares nothing itself; all of its behaviour comes from ResourceBase.
/// </summary>
public class WidgetTutorialTowerGlowLocal : ResourceBase
{
    
}
