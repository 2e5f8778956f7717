/// <summary>
/// Has an empty body, so every member is inherited from ResourceBase.
/// </summary>
public class WidgetTutorialSelect : ResourceBase
{
    
}
