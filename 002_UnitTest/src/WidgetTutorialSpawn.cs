/// <summary>
/// Adds no members; all behaviour comes from its ResourceBase parent.
/// </summary>
public class WidgetTutorialSpawn : ResourceBase
{
    
}
