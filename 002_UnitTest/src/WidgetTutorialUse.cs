/// <summary>
/// No members of its own; it relies entirely on ResourceBase.
/// </summary>
public class WidgetTutorialUse : ResourceBase
{
    
}
